// Stand-in for the bed-manager operations service's data contracts (BMS.DataContracts) and its fault detail.
using System;
using InfoWorld.HL7.ITS;

namespace BMS.DataContracts
{
    public class VistaIntegrationLog
    {
        public string File { get; set; }
        public string Ien { get; set; }
    }

    /// <summary>Fields every patient event carries.</summary>
    public abstract class PatientEvent
    {
        public II Id { get; set; }
        public string Ien { get; set; }
        public II PatientId { get; set; }
        public II EnteredById { get; set; }
        public II VistaSiteId { get; set; }
    }

    public class AdmissionEvent : PatientEvent
    {
        public DateTime EnteredDate { get; set; }
        public II BedId { get; set; }
        public II WardId { get; set; }
        public DateTime? AdmissionDate { get; set; }
        public CD MovementType { get; set; }
    }

    public class MovementEvent : PatientEvent
    {
        public DateTime EnteredDate { get; set; }
        public II BedId { get; set; }
        public II WardId { get; set; }
        public DateTime? MovementDate { get; set; }
        public CD MovementType { get; set; }
        public string AdmissionIen { get; set; }
        public II OldWardId { get; set; }
        public II OldBedId { get; set; }
    }

    public class DischargeEvent : PatientEvent
    {
        public DateTime EnteredDate { get; set; }
        public II BedId { get; set; }
        public II WardId { get; set; }
        public DateTime? DischargedDate { get; set; }
        public CD MovementType { get; set; }
        public string AdmissionIen { get; set; }
    }

    public class SpecialtyTransfer : PatientEvent
    {
        public DateTime? DateTime { get; set; }
        public CD TypeOfMovement { get; set; }
        public DateTime? EnteredDate { get; set; }
        public string AdmissionIen { get; set; }
    }

    public class ScheduledAdmission
    {
        public II Id { get; set; }
        public string IEN { get; set; }
        public string Diagnosis { get; set; }
        public DateTime? CanceledDate { get; set; }
        public II WardId { get; set; }
        public int LOSExpected { get; set; }
        public II PatientId { get; set; }
        public DateTime? ReservationDate { get; set; }
        public bool Surgery { get; set; }
        public CD Speciality { get; set; }
        public CD VistaDivision { get; set; }
        public II SchedulerId { get; set; }
        public II ProviderId { get; set; }
        public II VistaSiteId { get; set; }
    }

    public class BedCleaningOperation
    {
        public II Id { get; set; }
        public string EventIen { get; set; }
        public II BedId { get; set; }
        public II WardId { get; set; }
        public II DivisionId { get; set; }
        public II VistaSiteId { get; set; }
        public DateTime? LastEditDate { get; set; }
        public string LastEditedBy { get; set; }
        public CD ManualRequest { get; set; }
        public CD TypeOfClean { get; set; }
        public DateTime? RequestedDate { get; set; }
        public DateTime? VacatedDate { get; set; }
        public string EventType { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string CompletedBy { get; set; }
        public string EMSNotify { get; set; }
    }

    public class BedSwitch
    {
        public II WardId { get; set; }
        public II BedId { get; set; }
        public II OldBedId { get; set; }
    }

    public class WaitingListItem
    {
        public II Id { get; set; }
        public II PatientId { get; set; }
        public II FacilityId { get; set; }
        public II RequestedBedId { get; set; }
        public II VistaSiteId { get; set; }
        public bool IsInHouse { get; set; }
        public bool IsCommunityLivingCenter { get; set; }
        public bool IsEvacuationPatient { get; set; }
        public CD WaitingArea { get; set; }
        public string Problem { get; set; }
        public string TypeOfBedWard { get; set; }
        public DateTime? RequestedBedDate { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? RequestedDate { get; set; }
        public DateTime? RemovedDate { get; set; }
        public string LastEditBy { get; set; }
    }

    public class BedUnavailable
    {
        public II Id { get; set; }
        public II BedId { get; set; }
        public CD Reason { get; set; }
        public CD Type { get; set; }
        public bool IsUnavailableFromVistA { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? CanceledDate { get; set; }
    }
}

namespace BMS.FaultContracts
{
    /// <summary>Fault detail sent when a looked-up record does not exist.</summary>
    public class EntityNotFoundException
    {
    }
}
