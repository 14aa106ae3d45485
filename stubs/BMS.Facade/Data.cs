// Stand-in for the bed-management facade's data types (BMS.Facade.Data) and its vocabulary names.
using System;
using System.Collections.Generic;
using InfoWorld.HL7.ITS;

namespace BMS.Facade.Data
{
    public class VistaSite
    {
        public II Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class Person
    {
        public II Id { get; set; }
        public string Ien { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public VistaSite VistaSite { get; set; }
    }

    public class HospitalLocation
    {
        public II Id { get; set; }
        public string Ien { get; set; }
        public string Name { get; set; }
        public VistaSite VistaSite { get; set; }
    }

    public class Patient
    {
        public II Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public CD Gender { get; set; }
        public II SSN { get; set; }
        public bool IsVistaValidated { get; set; }
        public CD TreatingSpecialty { get; set; }
        public string AdmittingDiagnosis { get; set; }
        public string ServiceConnectedPercentage { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public II AttendingPhysicianId { get; set; }
        public List<II> IENList { get; set; }
    }

    public class Facility
    {
        public II Id { get; set; }
        public VistaSite VistaSite { get; set; }
    }

    public class Division
    {
        public II Id { get; set; }
        public string Name { get; set; }
        public Facility Facility { get; set; }
    }

    public class Ward
    {
        public II Id { get; set; }
        public string Ien { get; set; }
        public string Name { get; set; }
        public CD Specialty { get; set; }
        public VistaSite VistaSite { get; set; }
        public bool IsCurrentlyOOS { get; set; }
        public List<Division> DivisionList { get; set; }
    }

    public class Bed
    {
        public II Id { get; set; }
        public string Ien { get; set; }
        public string Name { get; set; }
        public bool IsBedHold { get; set; }
        public VistaSite VistaSite { get; set; }
        public List<Ward> WardList { get; set; }
    }

    public class Module
    {
        public string Code { get; set; }
        public CD CurrentlyInUse { get; set; }
    }

    public class FacilitySettings
    {
        public string MedicalCenterID { get; set; }
        public string EMSMailSender { get; set; }
        public string EventMailSender { get; set; }
        public CD AutoRemovalWaitingList { get; set; }
    }

    public class EMSNotification
    {
        public string Location { get; set; }
        public string BedControllerEmail { get; set; }
        public string EMSEmail { get; set; }
        public string VistaGroupMail { get; set; }
        public CD BedControllerDirty { get; set; }
        public CD EMSDirty { get; set; }
        public CD VistaGroupDirty { get; set; }
        public CD BedControllerCleaned { get; set; }
        public CD EMSCleaned { get; set; }
        public CD VistaGroupCleaned { get; set; }
    }

    public class EventNotification
    {
        public string Name { get; set; }
        public CD BedControllerNotification { get; set; }
        public string BedControllerEmailAddress { get; set; }
    }

    public class Place
    {
        public II Id { get; set; }
        public string Name { get; set; }
    }

    public class BedUnavailable
    {
        public II Id { get; set; }
        public Place Bed { get; set; }
        public string CanceledBy { get; set; }
        public DateTime? CanceledDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreationDate { get; set; }
        public string EditedBy { get; set; }
        public DateTime? EditedDate { get; set; }
        public II Parent { get; set; }
        public Patient Patient { get; set; }
        public CD Reason { get; set; }
        public CD Type { get; set; }
        public bool OutOfServiceVistA { get; set; }
        public VistaSite VistaSite { get; set; }
        public List<Ward> WardList { get; set; }
    }

    public class WaitingListItem
    {
        public II Id { get; set; }
        public CD WaitingArea { get; set; }
        public Patient Patient { get; set; }
        public II PatientId { get; set; }
        public DateTime? RequestedBedDate { get; set; }
        public Bed RequestedBed { get; set; }
        public Facility Facility { get; set; }
        public string Problem { get; set; }
        public string TypeOfBedWard { get; set; }
        public VistaSite VistaSite { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? RequestedDate { get; set; }
        public DateTime? RemovedDate { get; set; }
        public string LastEditBy { get; set; }
    }
}

namespace BMS.Facade.Data.Util
{
    public enum Vocabulary
    {
        BM_ORDERABLE_ITEM,
        BM_MEDICAL_CENTER_DIVISION,
        BM_SPECIALTY,
        BM_FACILITY_TREATING_SPECIALTY,
        BM_FACILITY_MOVEMENT_TYPE,
        Encounter,
        PatientSex,
        WaitingAreaType,
        Position,
        OutOfServiceReason,
        ManualCleanRequest,
        BedTerminalCleanRequest
    }
}
