// Stand-in for the VistA-side records of the larger program. Its reader fills them from a VistA site;
// the writer library only reads them.
using System;
using System.Collections.Generic;

namespace BMS.VistaIntegration.Data
{
    public interface IEntity
    {
        string IEN { get; }
    }

    public interface IConcept : IEntity
    {
        string Name { get; }
    }

    /// <summary>Base of the records: each is known by its IEN at its site.</summary>
    public abstract class Entity : IEntity
    {
        public string IEN { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1}", GetType().Name, IEN);
        }
    }

    public abstract class Concept : Entity, IConcept
    {
        public string Name { get; set; }
    }

    public class VistASite
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
    }

    public enum Sex { M, F }

    public class NewPerson : Concept { }

    public class HospitalLocation : Concept { }

    public class OrderableItem : Concept { }

    public class Specialty : Concept { }

    public class FacilityTreatingSpecialty : Concept { }

    public class FacilityMovementType : Concept { }

    public class MedicalCenterDivision : Concept { }

    public class Patient : Concept
    {
        public Sex? Sex { get; set; }
        public string SocialSecurityNumber { get; set; }
        public FacilityTreatingSpecialty TreatingSpecialty { get; set; }
        public string TreatingSpecialtyId { get; set; }
        public string AdmittingDiagnosis { get; set; }
        public decimal? ServiceConnectedPercentage { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public NewPerson AttendingPhysician { get; set; }
    }

    public class WardLocation : Concept
    {
        public Specialty Specialty { get; set; }
        public string SpecialtyId { get; set; }
        public bool IsCurrentlyOutOfService { get; set; }
    }

    public class RoomBed : Concept
    {
        /// <summary>IENs of the wards that can assign the bed; Wards holds those wards.</summary>
        public List<string> WardsWhichCanAssign { get; set; }
        public List<WardLocation> Wards { get; set; }
        public string BedHoldPatientIen { get; set; }
        public bool CurrentlyOutOfService { get; set; }
    }

    public class PatientMovement : Entity
    {
        public string TransactionTypeId { get; set; }
        public FacilityMovementType TypeOfMovement { get; set; }
        public WardLocation Ward { get; set; }
        public RoomBed Bed { get; set; }
        public Patient Patient { get; set; }
        public DateTime? EnteredOnDateTime { get; set; }
        public NewPerson EnteredBy { get; set; }
        public DateTime? DateTime { get; set; }
        public string CurrentAdmissionIen { get; set; }
    }

    public class ScheduledAdmission : Entity
    {
        public WardLocation Ward { get; set; }
        public string WardLocationId { get; set; }
        public FacilityTreatingSpecialty TreatingSpecialty { get; set; }
        public MedicalCenterDivision MedicalCenterDivision { get; set; }
        public string AdmittingDiagnosis { get; set; }
        public DateTime? DateTimeCancelled { get; set; }
        public int? LengthOfStayExpected { get; set; }
        public Patient Patient { get; set; }
        public DateTime? ReservationDateTime { get; set; }
        public string Surgery { get; set; }
        public NewPerson Scheduler { get; set; }
        public NewPerson Provider { get; set; }
    }

    public class Order : Entity
    {
        public HospitalLocation HospitalLocation { get; set; }
        public Patient Patient { get; set; }
    }

    public class OrderAction : Entity
    {
        /// <summary>The order type code the action was read as: ADM_ORDER, DISCH_ORDER, TRSF_ORDER or ANTIC_DISCH_ORDER.</summary>
        public string OrderType { get; set; }
        public string OrderId { get; set; }
        public Order Order { get; set; }
        public DateTime DateTimeOrdered { get; set; }
        public NewPerson SignedBy { get; set; }
        public DateTime? DateTimeSigned { get; set; }
        public DateTime? ReleaseDateTime { get; set; }
    }

    public class PatientAppointment : Entity
    {
        public string CurrentStatus { get; set; }
        public DateTime AppointmentDateTime { get; set; }
        public HospitalLocation HospitalLocation { get; set; }
        public Patient Patient { get; set; }
    }
}

namespace BMS.VistaIntegration.Data.WaitingList
{
    public class WaitingListItem : Entity
    {
        public ScheduledAdmission ScheduledAdmission { get; set; }
    }
}
