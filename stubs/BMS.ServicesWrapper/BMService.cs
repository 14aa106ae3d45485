// Stand-in for the bed-manager operations service client: patient events, scheduled admissions,
// bed-cleaning operations, bed-unavailable and waiting-list reads, and the integration log, kept in
// the in-memory Store.
using System;
using System.Linq;
using System.ServiceModel;
using BMS.DataContracts;
using BMS.FaultContracts;
using InfoWorld.HL7.ITS;

namespace BMS.ServicesWrapper.BMService
{
    public static class BMSFactory
    {
        private static readonly BedManagerOperationsClient client = new BedManagerOperationsClient();

        public static BedManagerOperationsClient BedManagerOperationsClientWindows { get { return client; } }
        public static BedManagerOperationsClient BedManagerOperationsClientFromWCF { get { return client; } }
    }

    public class BedManagerOperationsClient
    {
        private static FaultException<EntityNotFoundException> NotFound(string what)
        {
            return new FaultException<EntityNotFoundException>(new EntityNotFoundException(), what + " not found.");
        }

        public void SaveVistaIntegrationLog(VistaIntegrationLog log, string vistaCode)
        {
            lock (Store.Lock) Store.IntegrationLogs.Add(new System.Collections.Generic.KeyValuePair<string, VistaIntegrationLog>(vistaCode, Store.Copy(log)));
        }

        public void CreateAdmissionEvent(AdmissionEvent admission) { Store.Insert(Store.Admissions, admission); }

        /// <summary>Stores the movement and moves its admission to the movement's ward and bed.</summary>
        public II CreateMovementEvent(MovementEvent movement)
        {
            lock (Store.Lock)
            {
                var admission = Store.Admissions.FirstOrDefault(a => a.Ien == movement.AdmissionIen && Store.Same(a.VistaSiteId, movement.VistaSiteId));
                if (admission != null)
                {
                    admission.WardId = Store.Copy(movement.WardId);
                    admission.BedId = Store.Copy(movement.BedId);
                }
                return Store.Insert(Store.Movements, movement);
            }
        }

        public void CreateSpecialtyTransfer(SpecialtyTransfer specialtyTransfer) { Store.Insert(Store.SpecialtyTransfers, specialtyTransfer); }

        public void CreateDischargeEvent(DischargeEvent discharge) { Store.Insert(Store.Discharges, discharge); }

        public void CreateScheduledAdmission(ScheduledAdmission scheduledAdmission) { Store.Insert(Store.ScheduledAdmissions, scheduledAdmission); }

        /// <summary>
        /// The site's admission with the given IEN; without one, the patient's latest admission not
        /// yet discharged, admitted at or before the given UTC date when there is one.
        /// </summary>
        public AdmissionEvent GetAdmissionEventForPatient(II patientId, II vistaSiteId, string admissionIen, DateTime? date)
        {
            var admission = Store.Find(Store.Admissions, a => Store.Same(a.VistaSiteId, vistaSiteId) && (admissionIen != null ? a.Ien == admissionIen :
                    Store.Same(a.PatientId, patientId) && (date == null || a.AdmissionDate <= date) && !Store.Discharges.Any(d => d.AdmissionIen == a.Ien && Store.Same(d.VistaSiteId, a.VistaSiteId))))
                .OrderBy(a => a.AdmissionDate).LastOrDefault();
            if (admission == null) throw NotFound("Admission");
            return admission;
        }

        public void DeleteIconAssociation(Guid patientId)
        {
            lock (Store.Lock) Store.IconAssociations.Remove(patientId);
        }

        /// <summary>The bed's current (not cancelled) unavailable record.</summary>
        public BedUnavailable GetBedUnavailable(II id, II bedId)
        {
            var bedUnavailable = Store.FindOne(Store.BedUnavailables, b => b.CanceledDate == null && Store.Same(b.BedId, bedId) && (id == null || Store.Same(b.Id, id)));
            if (bedUnavailable == null) throw NotFound("Bed unavailable");
            return bedUnavailable;
        }

        public II CreateBedCleaningOperation(BedCleaningOperation operation) { return Store.Insert(Store.BedCleaningOperations, operation); }

        public void UpdateBedCleaningOperation(BedCleaningOperation operation) { Store.Update(Store.BedCleaningOperations, operation); }

        /// <summary>The patient's waiting-list item not yet removed, or null.</summary>
        public WaitingListItem GetWaitingListItem(II id, string patientIdExtension)
        {
            return Store.FindOne(Store.WaitingListItems, w => w.RemovedDate == null && w.PatientId != null && w.PatientId.extension == patientIdExtension && (id == null || Store.Same(w.Id, id)));
        }
    }
}
