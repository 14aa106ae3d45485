/*
 * Turns Vista waiting list entries for scheduled admissions into BMS waiting list items through
 * the workflow service. It runs as a BaseWorkFlowWriter, so duplicate entries are screened out by
 * the integration log built in MakeLog before SendEvent runs. SendEvent resolves the ward, the
 * treating specialty and the medical center division. It then chooses a facility, fills in the
 * item and creates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BMS.DataContracts;
using BMS.Facade;
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using BMS.ServicesWrapper.BMService;
using BMS.ServicesWrapper.EVS;
using BMS.ServicesWrapper.Security;
using BMS.ServicesWrapper.WF;
using BMS.Utils;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.WaitingList
{
    using Vista = BMS.VistaIntegration.Data;
    using WF = BMS.Facade.Data;

    class WaitingListItemWriter : BaseWorkFlowWriter<Vista.WaitingList.WaitingListItem>
    {
        /// <summary>
        /// Facility choice runs in order: first the site facility whose settings' MedicalCenterID
        /// matches the division code, ignoring case; then the first facility of the ward; then the
        /// site's first facility, which is null if the site has none.
        /// </summary>
        private WF.Facility GetFacility(Vista.ScheduledAdmission scheduledAdmission, WF.Ward ward, CD vistaMedicalDivision)
        {
            if (vistaMedicalDivision != null && !string.IsNullOrEmpty(vistaMedicalDivision.code))
            {
                List<WF.Facility> facilities = EIS.GetFacilities(VistaSite.Id).ToList();
                FacilitySettings result = null;

                foreach (WF.Facility facility in facilities)
                {
                    // Settings are fetched once per facility until a match is found.
                    result = FacadeManager.ConfigurationInterface.GetFacilitySettings(facility.Id);
                    if (result != null && !string.IsNullOrEmpty(result.MedicalCenterID) && result.MedicalCenterID.Equals(vistaMedicalDivision.code, StringComparison.InvariantCultureIgnoreCase)) return facility;
                }
            }

            if (ward != null)
            {
                var wardFacilities = EIS.GetFacilityIdsForWard(ward.Id);
                if (wardFacilities != null && wardFacilities.Count > 0) return wardFacilities.FirstOrDefault();
            }

            return EIS.GetFacilities(VistaSite.Id).FirstOrDefault();
        }

        protected override bool SendEvent(Vista.WaitingList.WaitingListItem entity)
        {
            Vista.ScheduledAdmission scheduledAdmission = entity.ScheduledAdmission;

            WF.Ward ward = InsertIfNullOrUpdateIfDirty<Vista.WardLocation, WF.Ward>(scheduledAdmission.Ward);
            CD specialty = InsertIfNullOrUpdateIfDirty<Vista.FacilityTreatingSpecialty, CD>(scheduledAdmission.TreatingSpecialty);
            CD medicalCenterDivision = InsertIfNullOrUpdateIfDirty<Vista.MedicalCenterDivision, CD>(scheduledAdmission.MedicalCenterDivision);
            var waitingListItem = new WF.WaitingListItem();
            IList<CD> vistaCodes = EVS.GetCodes(new CodeFilterParameters { VocabularyDomain = Vocabulary.WaitingAreaType.ToString(), MaxSelectedCodes = int.MaxValue });
            // Null if the WaitingAreaType vocabulary has no "NATIONAL_SCHEDULED_ADMISSIONS" code.
            waitingListItem.WaitingArea = vistaCodes.FirstOrDefault(cd => cd.code == "NATIONAL_SCHEDULED_ADMISSIONS");

            string domain = SecurityFactory.InstanceWindows.GetCurrentDomain();
            // The id carries the current security domain as its root and a null extension.
            waitingListItem.Id = new II(domain, null);
            waitingListItem.Patient = MakeWfPatient(scheduledAdmission.Patient);
            waitingListItem.RequestedBedDate = scheduledAdmission.ReservationDateTime;
            waitingListItem.Facility = GetFacility(scheduledAdmission, ward, medicalCenterDivision);
            waitingListItem.Problem = scheduledAdmission.AdmittingDiagnosis;
            if (scheduledAdmission.WardLocationId != null) waitingListItem.TypeOfBedWard = ward.Name;
            // When both a ward and a specialty are present, the specialty's display name
            // overwrites the ward name.
            if (specialty != null) waitingListItem.TypeOfBedWard = specialty.displayName;

            waitingListItem.VistaSite = VistaSite;
            // The creation and request dates are set after this conversion and are already in UTC.
            ConvertToUtc(waitingListItem);
            waitingListItem.CreationDate = DateTime.UtcNow;
            waitingListItem.RequestedDate = DateTime.UtcNow;
            WFFactory.WaitingListFlowClientWindows.CreateWaitingListItem(waitingListItem);

            Logger.LogFormat(BmsLogger.Level.INFO, "Create Waiting List Item for patient {0}, {1} {2} with succes", waitingListItem.Patient.LastName,waitingListItem.Patient.FirstName,waitingListItem.Patient.MiddleName);
            // Success is always reported once creation returns; a failing call throws before this
            // point, so the base class saves no log for the entry.
            return true;
        }

        protected override VistaIntegrationLog MakeLog(Vista.WaitingList.WaitingListItem entity)
        {
            return VistaIntegrationLogFactory.MakeWaitingListLog(entity);
        }
    }
}
