/*
 * Converts a VistA scheduled admission into a BMS data contract and sends it to the Bed Manager
 * operations service. Ward, treating specialty and division are first resolved through the base
 * writer's insert-or-update helper. The result is then converted to UTC before it is sent. MakeLog
 * tags the integration log entry with file "SA" and the entity's IEN.
 */
using BMS.Facade.Data;
using BMS.Utils;
using BMS.DataContracts;
using BMS.ServicesWrapper.BMService;
using BMS.ServicesWrapper.WF;
using BMS.ServicesWrapper.Security;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.WF
{
    class ScheduledAdmissionWriter :
        BaseWorkFlowWriter<VistaIntegration.Data.ScheduledAdmission>
    {
        /// <summary>
        /// Resolves the related entities first so their ids can be placed on the contract. A null
        /// ward leaves WardId null.
        /// </summary>
        private DataContracts.ScheduledAdmission Translate(VistaIntegration.Data.ScheduledAdmission entity)
        {
            var ward           = InsertIfNullOrUpdateIfDirty<WardLocation, Ward>(entity.Ward);
            var specialty      = InsertIfNullOrUpdateIfDirty<FacilityTreatingSpecialty, InfoWorld.HL7.ITS.CD>(entity.TreatingSpecialty);
            var division       = InsertIfNullOrUpdateIfDirty<MedicalCenterDivision, InfoWorld.HL7.ITS.CD>(entity.MedicalCenterDivision);
            var domain         = SecurityFactory.InstanceWindows.GetCurrentDomain();
            var result         = new DataContracts.ScheduledAdmission
                {
                    Id                   = new InfoWorld.HL7.ITS.II(domain,null),
                    Diagnosis            = entity.AdmittingDiagnosis,
                    CanceledDate         = entity.DateTimeCancelled,
                    WardId               = ward == null ? null : ward.Id,
                    IEN                  = entity.IEN,
                    LOSExpected          = entity.LengthOfStayExpected ?? 0,
                    PatientId            = MakePatient(entity.Patient),
                    ReservationDate      = entity.ReservationDateTime,
                    Surgery              = entity.Surgery != null && !entity.Surgery.ToUpper().Equals("N") && !entity.Surgery.ToUpper().Equals("NO"),
                    Speciality           = specialty,
                    VistaDivision        = division,
                    SchedulerId          = MakePerson(entity.Scheduler),
                    ProviderId           = MakePerson(entity.Provider),
                    VistaSiteId          = VistaSite == null ? null : VistaSite.Id
                };
            
            // Runs on the finished contract, after every date field has been copied from the
            // entity.
            ConvertToUtc(result);
            return result;
        }

        /// <summary>
        /// Always returns true. A failing service call surfaces as an exception instead. The log
        /// line dereferences entity.Patient.
        /// </summary>
        protected override bool SendEvent(VistaIntegration.Data.ScheduledAdmission entity)
        {
            var data = Translate(entity);
            BMSFactory.BedManagerOperationsClientWindows.CreateScheduledAdmission(data);
            Logger.LogFormat(BmsLogger.Level.INFORMATION, "Create scheduled admission for patient {0} with succes", entity.Patient.Name);
            return true;
        }

        protected override DataContracts.VistaIntegrationLog MakeLog(VistaIntegration.Data.ScheduledAdmission entity)
        {
            return new DataContracts.VistaIntegrationLog
                       {
                           File = "SA",
                           Ien = entity.IEN
                       };
        }
    }
}
