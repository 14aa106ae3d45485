using System.ServiceModel;
using BMS.DataContracts;
using BMS.FaultContracts;
using BMS.ServicesWrapper.BMService;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.WF
{
    /// <summary>
    /// Mails the bed controllers about a discharge appointment, with the bed and ward of the
    /// patient's current admission; logged under file "PA".
    /// </summary>
    class PatientAppointmentWriter : BaseWorkFlowWriter<PatientAppointment>
    {
        protected override bool SendEvent(PatientAppointment entity)
        {
            var patientId = MakePatient(entity.Patient);
            AdmissionEvent admission = null;
            try
            {
                admission = BMSFactory.BedManagerOperationsClientWindows.GetAdmissionEventForPatient(patientId, VistaSite.Id, null, null);
            }
            catch (FaultException<EntityNotFoundException>)
            {
            }
            UtilsInstance.SendMailNotification(entity, VistaSite.Id, VistATimeZone, "DISCH_APP", admission, patientId);
            return true;
        }

        protected override VistaIntegrationLog MakeLog(PatientAppointment entity)
        {
            return new VistaIntegrationLog { File = "PA", Ien = entity.IEN };
        }
    }
}
