// Stand-in for the workflow service clients (waiting list, bed unavailable), the security service
// and the lock wrapper around EIS and EVS writes, all over the in-memory Store.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using InfoWorld.EVS.CTSMAPI;
using InfoWorld.HL7.ITS;
using DC = BMS.DataContracts;

namespace BMS.ServicesWrapper.WF
{
    public static class WFFactory
    {
        private static readonly WaitingListFlowClient waitingList = new WaitingListFlowClient();
        private static readonly BedUnavailableWorkflowClient bedUnavailable = new BedUnavailableWorkflowClient();

        public static WaitingListFlowClient WaitingListFlowClientWindows { get { return waitingList; } }
        public static WaitingListFlowClient WaitingListFlowClientFromWCF { get { return waitingList; } }
        public static BedUnavailableWorkflowClient BedUnavailableWorkflowClientWindows { get { return bedUnavailable; } }
    }

    public class WaitingListFlowClient
    {
        public void CreateWaitingListItem(WaitingListItem item)
        {
            item.Id = Store.Insert(Store.WaitingListItems, new DC.WaitingListItem
            {
                Id = item.Id,
                PatientId = item.Patient != null ? item.Patient.Id : item.PatientId,
                FacilityId = item.Facility != null ? item.Facility.Id : null,
                RequestedBedId = item.RequestedBed != null ? item.RequestedBed.Id : null,
                VistaSiteId = item.VistaSite != null ? item.VistaSite.Id : null,
                WaitingArea = item.WaitingArea,
                Problem = item.Problem,
                TypeOfBedWard = item.TypeOfBedWard,
                RequestedBedDate = item.RequestedBedDate,
                CreationDate = item.CreationDate,
                RequestedDate = item.RequestedDate
            });
        }

        public void RemoveFromWaitingList(WaitingListItem item)
        {
            lock (Store.Lock)
            {
                var stored = Store.WaitingListItems.First(w => Store.Same(w.Id, item.Id));
                stored.RemovedDate = item.RemovedDate;
                stored.LastEditBy = item.LastEditBy;
            }
        }
    }

    public class BedUnavailableWorkflowClient
    {
        private static DC.BedUnavailable Fill(DC.BedUnavailable stored, BedUnavailable bedUnavailable)
        {
            stored.Id = bedUnavailable.Id;
            stored.BedId = bedUnavailable.Bed.Id;
            stored.Reason = bedUnavailable.Reason;
            stored.Type = bedUnavailable.Type;
            stored.IsUnavailableFromVistA = bedUnavailable.OutOfServiceVistA;
            stored.CreationDate = bedUnavailable.CreationDate;
            stored.CanceledDate = bedUnavailable.CanceledDate;
            return stored;
        }

        public void CreateBedUnavailable(BedUnavailable bedUnavailable)
        {
            bedUnavailable.Id = Store.Insert(Store.BedUnavailables, Fill(new DC.BedUnavailable(), bedUnavailable));
        }

        public void UpdateBedUnavailable(BedUnavailable bedUnavailable)
        {
            Store.Update(Store.BedUnavailables, Fill(new DC.BedUnavailable(), bedUnavailable));
        }

        public void CancelBedUnavailable(BedUnavailable bedUnavailable)
        {
            if (bedUnavailable.CanceledDate == null) bedUnavailable.CanceledDate = DateTime.UtcNow;
            UpdateBedUnavailable(bedUnavailable);
        }
    }
}

namespace BMS.ServicesWrapper.Security
{
    public static class SecurityFactory
    {
        private static readonly SecurityClient instance = new SecurityClient();

        public static SecurityClient InstanceWindows { get { return instance; } }
    }

    public class SecurityClient
    {
        /// <summary>The Windows domain of the account the program runs under.</summary>
        public string GetCurrentDomain()
        {
            return Store.Domain;
        }
    }
}

namespace BMS.ServicesWrapper
{
    /// <summary>Serialises the EIS and EVS inserts and updates of one VistA site.</summary>
    public static class EIS_EVSLockWrapper
    {
        private static readonly ConcurrentDictionary<string, object> locks = new ConcurrentDictionary<string, object>();

        private static void Locked(string vistaCode, Action write)
        {
            lock (locks.GetOrAdd(vistaCode, code => new object())) write();
        }

        public static void InsertMedicalPerson(Person person, string vistaCode) { Locked(vistaCode, () => Store.Insert(Store.People, person)); }

        public static void InsertHospitalLocation(HospitalLocation hospitalLocation, string vistaCode) { Locked(vistaCode, () => Store.Insert(Store.HospitalLocations, hospitalLocation)); }

        public static void InsertPatient(Patient patient, string vistaCode) { Locked(vistaCode, () => Store.Insert(Store.Patients, patient)); }

        private static void InsertConcept(Vocabulary vocabulary, CD concept, string vistaCode)
        {
            Locked(vistaCode, () =>
            {
                Store.AddCode(new CDWithProperties { code = concept.code, codeSystem = concept.codeSystem, codeSystemName = vocabulary.ToString(), displayName = concept.displayName });
            });
        }

        private static void UpdateConcept(Vocabulary vocabulary, CD concept, string vistaCode)
        {
            Locked(vistaCode, () =>
            {
                lock (Store.Lock)
                {
                    var stored = Store.Codes[vocabulary.ToString()].First(c => c.code == concept.code);
                    stored.codeSystem = concept.codeSystem;
                    stored.displayName = concept.displayName;
                }
            });
        }

        public static void InsertMedicalCenterDivision(CD concept, string vistaCode) { InsertConcept(Vocabulary.BM_MEDICAL_CENTER_DIVISION, concept, vistaCode); }
        public static void UpdateMedicalCenterDivision(CD concept, string vistaCode) { UpdateConcept(Vocabulary.BM_MEDICAL_CENTER_DIVISION, concept, vistaCode); }
        public static void InsertOrderableItem(CD concept, string vistaCode) { InsertConcept(Vocabulary.BM_ORDERABLE_ITEM, concept, vistaCode); }
        public static void UpdateOrderableItem(CD concept, string vistaCode) { UpdateConcept(Vocabulary.BM_ORDERABLE_ITEM, concept, vistaCode); }
        public static void InsertSpecialty(CD concept, string vistaCode) { InsertConcept(Vocabulary.BM_SPECIALTY, concept, vistaCode); }
        public static void UpdateSpecialty(CD concept, string vistaCode) { UpdateConcept(Vocabulary.BM_SPECIALTY, concept, vistaCode); }
        public static void InsertTreatingSpecialty(CD concept, string vistaCode) { InsertConcept(Vocabulary.BM_FACILITY_TREATING_SPECIALTY, concept, vistaCode); }
        public static void UpdateTreatingSpecialty(CD concept, string vistaCode) { UpdateConcept(Vocabulary.BM_FACILITY_TREATING_SPECIALTY, concept, vistaCode); }
        public static void InsertFacilityMovementType(CD concept, string vistaCode) { InsertConcept(Vocabulary.BM_FACILITY_MOVEMENT_TYPE, concept, vistaCode); }
        public static void UpdateFacilityMovementType(CD concept, string vistaCode) { UpdateConcept(Vocabulary.BM_FACILITY_MOVEMENT_TYPE, concept, vistaCode); }
    }
}
