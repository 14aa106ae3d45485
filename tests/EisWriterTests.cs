/*
 * Tests the entity writers that move VistA people, locations, wards, beds and patients into the
 * bed-management store. Each test writes VistA records through the shared Insert and Update
 * helpers and then inspects the in-memory Store. The tests check that an unchanged record is
 * reported as no change, that a renamed or reflagged record is, and that deletes remove the stored
 * row. Bed out-of-service flags are checked as BedUnavailable records, and a failure inside a
 * writer is checked as one wrapped and logged WriterException.
 */
using System;
using System.Linq;
using BMS.DataContracts;
using BMS.ServicesWrapper;
using BMS.VistaWorker2.Writer.Exceptions;
using InfoWorld.HL7.ITS;
using Xunit;
using VistA = BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Tests
{
    public class EisWriterTests : WriterTestBase
    {
        [Fact]
        public void NewPersonIsInsertedUpdatedOnlyWhenChangedAndDeleted()
        {
            var person = new VistA.NewPerson { IEN = "7", Name = "SMITH,ANNA B" };
            Insert(person);
            var stored = Store.People.Single();
            // "SMITH,ANNA B" is expected to split at the comma into the last name, then at the
            // space into first and middle names.
            Assert.Equal(new[] { "7", "SMITH", "ANNA", "B" }, new[] { stored.Ien, stored.LastName, stored.FirstName, stored.MiddleName });
            Assert.True(Store.Same(SiteId, stored.VistaSite.Id));
            // The store gives the new person an identifier on insert, so the extension must be
            // filled.
            Assert.NotNull(stored.Id.extension);

            // Writing the same record again must report no change; only the rename on the next
            // line makes Update return true.
            Assert.False(Update(person));
            person.Name = "JONES,ANNA B";
            Assert.True(Update(person));
            Assert.Equal("JONES", Store.People.Single().LastName);

            // Deletes go through a writer taken directly from the manager, disposed when the using
            // block ends.
            using (var writer = Manager.MakeEntityWriter<VistA.NewPerson>()) writer.Delete(person);
            Assert.Empty(Store.People);
        }

        [Fact]
        public void HospitalLocationIsInsertedUpdatedOnlyWhenChangedAndDeleted()
        {
            var location = new VistA.HospitalLocation { IEN = "44", Name = "CARDIOLOGY CLINIC" };
            Insert(location);
            Assert.Equal("CARDIOLOGY CLINIC", Store.HospitalLocations.Single().Name);
            Assert.False(Update(location));
            location.Name = "HEART CLINIC";
            Assert.True(Update(location));
            Assert.Equal("HEART CLINIC", Store.HospitalLocations.Single().Name);
            using (var writer = Manager.MakeEntityWriter<VistA.HospitalLocation>()) writer.Delete(location);
            Assert.Empty(Store.HospitalLocations);
        }

        [Fact]
        public void WardIsStoredWithItsGlobalSpecialtyAndUpdatedOnChange()
        {
            var ward = Ward("1", "3 WEST");
            Insert(ward);
            var stored = Store.Wards.Single();
            // Specialties carry the bare IEN "12" as their code, with no site prefix, and the
            // writer is expected to add the ward's specialty to the BM_SPECIALTY vocabulary with
            // its name.
            Assert.Equal("12", stored.Specialty.code);
            Assert.Equal("MEDICINE", Store.Codes["BM_SPECIALTY"].Single(c => c.code == "12").displayName);
            Assert.False(Update(ward));

            // The VistA out-of-service flag maps to IsCurrentlyOOS, and flipping it alone counts
            // as a change.
            ward.IsCurrentlyOutOfService = true;
            Assert.True(Update(ward));
            Assert.True(Store.Wards.Single().IsCurrentlyOOS);
            ward.Name = "4 WEST";
            Assert.True(Update(ward));
            Assert.Equal("4 WEST", Store.Wards.Single().Name);
        }

        [Fact]
        public void BedIsStoredWithItsWardsAndABedWithoutWardsIsOnlyLogged()
        {
            var bed = Bed("10", Ward("1"), Ward("2"));
            Insert(bed);
            // Only the bed was inserted, so both wards must have been written as part of writing
            // the bed.
            Assert.Equal(2, Store.Wards.Count);
            // Ward ids are compared after sorting by extension, so the test does not depend on the
            // order of the bed's WardList.
            Assert.Equal(Store.Wards.Select(w => w.Id.extension).OrderBy(e => e), Store.Beds.Single().WardList.Select(w => w.Id.extension).OrderBy(e => e));
            Assert.False(Update(bed));

            // A bed with no wards must not throw: it is left unstored and an Info line naming it
            // as "BED 11" is logged.
            var log = CaptureLog(() => Insert(Bed("11")));
            Assert.Single(Store.Beds);
            Assert.Contains("[Info] Bed BED 11 has no wards", log);
        }

        [Fact]
        public void BedUnavailableFollowsTheVistAOutOfServiceFlag()
        {
            var bed = Bed("10", Ward("1"));
            bed.CurrentlyOutOfService = true;
            Insert(bed);
            // A flagged bed yields exactly one BedUnavailable that points at the stored bed and
            // carries the national out-of-service reason and OOS type.
            var record = Store.BedUnavailables.Single();
            Assert.True(Store.Same(Store.Beds.Single().Id, record.BedId));
            Assert.Equal("NATIONAL_OUT_OF_SERVICE", record.Reason.code);
            Assert.Equal("OOS", record.Type.code);
            Assert.True(record.IsUnavailableFromVistA);
            Assert.False(Update(bed));

            bed.CurrentlyOutOfService = false;
            Assert.True(Update(bed));
            // Clearing the flag cancels the record by setting CanceledDate rather than removing
            // it, and a second write then finds nothing to change.
            Assert.NotNull(Store.BedUnavailables.Single().CanceledDate);
            Assert.False(Update(bed));

            // One entered by hand is taken over with the VistA reason when VistA flags the bed.
            Store.BedUnavailables.Add(new BedUnavailable { Id = new II(Store.Domain, "MANUAL"), BedId = Store.Beds.Single().Id, Reason = Code("CLEANING") });
            // A record added by hand changes nothing while VistA does not flag the bed.
            Assert.False(Update(bed));
            bed.CurrentlyOutOfService = true;
            Assert.True(Update(bed));
            var manual = Store.BedUnavailables.Single(b => b.Id.extension == "MANUAL");
            Assert.Equal("NATIONAL_OUT_OF_SERVICE", manual.Reason.code);
            Assert.True(manual.IsUnavailableFromVistA);
            // The count stays at two, the cancelled record and the taken-over manual one, so no
            // third record was made.
            Assert.Equal(2, Store.BedUnavailables.Count);
        }

        [Fact]
        public void PatientIsStoredWithNameGenderSpecialtyPhysicianAndSiteIen()
        {
            var patient = Patient();
            patient.TreatingSpecialty = new VistA.FacilityTreatingSpecialty { IEN = "7", Name = "GENERAL MEDICINE" };
            patient.TreatingSpecialtyId = "7";
            patient.AttendingPhysician = new VistA.NewPerson { IEN = "9", Name = "HOUSE,GREGORY" };
            Insert(patient);

            var stored = StoredPatient(patient);
            // The patient helper gives DOE,JOHN Q, sex M, IEN 100 at site 500; the treating
            // specialty is site-scoped, so IEN 7 becomes "500_7".
            Assert.Equal(new[] { "DOE", "JOHN", "Q", "M", patient.SocialSecurityNumber, "500_7" },
                new[] { stored.LastName, stored.FirstName, stored.MiddleName, stored.Gender.code, stored.SSN.extension, stored.TreatingSpecialty.code });
            // The attending physician is written as a person of its own and the patient points at
            // that person's stored id.
            Assert.True(Store.Same(Store.People.Single(p => p.Ien == "9").Id, stored.AttendingPhysicianId));
            // IENList holds one entry per site, here root "500" with the patient's IEN "100".
            Assert.Equal("500/100", string.Join(",", stored.IENList.Select(i => i.root + "/" + i.extension)));
            Assert.False(Update(patient));

            // "-100" keeps the physician already stored.
            patient.AttendingPhysician = new VistA.NewPerson { IEN = "-100" };
            // The diagnosis change is what makes this Update report a change; the placeholder
            // physician alone is not checked.
            patient.AdmittingDiagnosis = "CHEST PAIN";
            Assert.True(Update(patient));
            stored = StoredPatient(patient);
            Assert.True(Store.Same(Store.People.Single().Id, stored.AttendingPhysicianId));
            // Rewriting the patient must not add a second IENList entry for the same site.
            Assert.Single(stored.IENList);

            // A sex code the vocabulary lacks is stored as UNK.
            Store.Codes["PatientSex"].RemoveAll(c => c.code == "F");
            patient.Sex = VistA.Sex.F;
            // The result is not checked here; only the stored gender is.
            Update(patient);
            Assert.Equal("UNK", StoredPatient(patient).Gender.code);
        }

        [Fact]
        public void FailureInsideAWriterComesOutAsOneLoggedWriterException()
        {
            // With the PatientSex vocabulary empty even the UNK fallback cannot be found, so
            // writing the patient fails inside the writer.
            Store.Codes["PatientSex"].Clear();
            var patient = Patient();
            WriterException error = null;
            var log = CaptureLog(() => error = Assert.Throws<WriterException>(() => Insert(patient)));
            Assert.Same(patient, error.Entity);
            // The message names the entity through its ToString, which gives the type name and
            // IEN, "Patient 100".
            Assert.Contains("Patient 100", error.Message);
            Assert.IsType<InvalidOperationException>(error.InnerException);
            // Exactly one line of the captured log may carry the error, so the failure is logged
            // once, not at every level it passes through.
            Assert.Single(log.Split('\n'), line => line.Contains("[Error] Writer has occurred an exception on entity Patient 100"));
            // Nothing is stored for a patient whose write failed.
            Assert.Empty(Store.Patients);
        }
    }
}
