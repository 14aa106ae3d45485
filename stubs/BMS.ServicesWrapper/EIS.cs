// Stand-in for the EIS (enterprise information) service wrapper: people, hospital locations,
// patients, wards, beds, facilities and divisions, kept in the in-memory Store.
using System.Collections.Generic;
using System.Linq;
using BMS.Facade.Data;
using InfoWorld.HL7.ITS;

namespace BMS.ServicesWrapper.EIS
{
    public interface IEISWrapper
    {
        List<Ward> GetWardsByVistaSiteId(II vistaSiteId);
        List<Bed> GetBedsByVista(II vistaSiteId);
        Ward GetWard(II wardId);
        List<Ward> GetWards(List<II> wardIds);
        Bed GetBed(II bedId, II vistaSiteId);
        void InsertWard(Ward ward);
        void UpdateWard(Ward ward);
        void DeleteWard(II wardId);
        void InsertBed(Bed bed);
        void UpdateBed(Bed bed);
        void DeleteBed(II bedId);
        Person GetMedicalPerson(string ien, II vistaSiteId);
        void UpdateMedicalPerson(Person person);
        void DeleteMedicalPerson(II personId);
        HospitalLocation GetHospitalLocation(string ien, II vistaSiteId);
        List<HospitalLocation> GetHospitalLocations(II vistaSiteId);
        void UpdateHospitalLocation(HospitalLocation hospitalLocation);
        void DeleteHospitalLocation(II hospitalLocationId);
        Patient GetPatientBySsn(II ssn, II vistaSiteId);
        Patient GetPatientById(II patientId, II vistaSiteId);
        void UpdatePatient(Patient patient);
        void DeletePatient(II patientId);
        List<Facility> GetFacilities(II vistaSiteId);
        Facility GetFacility(II facilityId);
        List<Facility> GetFacilityIdsForWard(II wardId);
        List<Division> GetDivisions(II facilityId);
        List<Division> GetDivisionsForBed(II bedId, II vistaSiteId);
    }

    public static class EISFactory
    {
        private static readonly IEISWrapper instance = new EISWrapper();

        public static IEISWrapper InstanceWindows { get { return instance; } }
        public static IEISWrapper InstanceFromWCF { get { return instance; } }
    }

    internal class EISWrapper : IEISWrapper
    {
        public List<Ward> GetWardsByVistaSiteId(II vistaSiteId) { return Store.Find(Store.Wards, w => Store.Same(w.VistaSite.Id, vistaSiteId)); }

        public List<Bed> GetBedsByVista(II vistaSiteId) { return Store.Find(Store.Beds, b => Store.Same(b.VistaSite.Id, vistaSiteId)); }

        public Ward GetWard(II wardId) { return Store.FindOne(Store.Wards, w => Store.Same(w.Id, wardId)); }

        public List<Ward> GetWards(List<II> wardIds) { return Store.Find(Store.Wards, w => wardIds.Any(id => Store.Same(w.Id, id))); }

        public Bed GetBed(II bedId, II vistaSiteId) { return Store.FindOne(Store.Beds, b => Store.Same(b.Id, bedId) && Store.Same(b.VistaSite.Id, vistaSiteId)); }

        public void InsertWard(Ward ward) { Store.Insert(Store.Wards, ward); }

        public void UpdateWard(Ward ward) { Store.Update(Store.Wards, ward); }

        public void DeleteWard(II wardId) { Store.Delete(Store.Wards, wardId); }

        public void InsertBed(Bed bed) { Store.Insert(Store.Beds, bed); }

        public void UpdateBed(Bed bed) { Store.Update(Store.Beds, bed); }

        public void DeleteBed(II bedId) { Store.Delete(Store.Beds, bedId); }

        public Person GetMedicalPerson(string ien, II vistaSiteId) { return Store.FindOne(Store.People, p => p.Ien == ien && Store.Same(p.VistaSite.Id, vistaSiteId)); }

        public void UpdateMedicalPerson(Person person) { Store.Update(Store.People, person); }

        public void DeleteMedicalPerson(II personId) { Store.Delete(Store.People, personId); }

        public HospitalLocation GetHospitalLocation(string ien, II vistaSiteId) { return GetHospitalLocations(vistaSiteId).FirstOrDefault(h => h.Ien == ien); }

        public List<HospitalLocation> GetHospitalLocations(II vistaSiteId) { return Store.Find(Store.HospitalLocations, h => Store.Same(h.VistaSite.Id, vistaSiteId)); }

        public void UpdateHospitalLocation(HospitalLocation hospitalLocation) { Store.Update(Store.HospitalLocations, hospitalLocation); }

        public void DeleteHospitalLocation(II hospitalLocationId) { Store.Delete(Store.HospitalLocations, hospitalLocationId); }

        public Patient GetPatientBySsn(II ssn, II vistaSiteId) { return Store.FindOne(Store.Patients, p => p.SSN != null && p.SSN.extension == ssn.extension); }

        public Patient GetPatientById(II patientId, II vistaSiteId) { return Store.FindOne(Store.Patients, p => Store.Same(p.Id, patientId)); }

        public void UpdatePatient(Patient patient) { Store.Update(Store.Patients, patient); }

        public void DeletePatient(II patientId) { Store.Delete(Store.Patients, patientId); }

        public List<Facility> GetFacilities(II vistaSiteId) { return Store.Find(Store.Facilities, f => Store.Same(f.VistaSite.Id, vistaSiteId)); }

        public Facility GetFacility(II facilityId) { return Store.FindOne(Store.Facilities, f => Store.Same(f.Id, facilityId)); }

        public List<Facility> GetFacilityIdsForWard(II wardId)
        {
            var ward = GetWard(wardId);
            return ward == null || ward.DivisionList == null ? null : ward.DivisionList.Select(d => d.Facility).ToList();
        }

        public List<Division> GetDivisions(II facilityId) { return Store.Find(Store.Divisions, d => Store.Same(d.Facility.Id, facilityId)); }

        /// <summary>The divisions of the wards the bed belongs to, each once.</summary>
        public List<Division> GetDivisionsForBed(II bedId, II vistaSiteId)
        {
            var bed = GetBed(bedId, vistaSiteId);
            if (bed == null || bed.WardList == null) return new List<Division>();
            var divisions = GetWards(bed.WardList.Select(w => w.Id).ToList()).Where(w => w.DivisionList != null).SelectMany(w => w.DivisionList);
            return divisions.GroupBy(d => d.Id.extension).Select(g => g.First()).ToList();
        }
    }
}
