/*
 * Tests the writers that turn VistA patient movements, scheduled admissions and waiting-list items
 * into bed-management events. Admit seeds the facility, writes a bed and ward into its division
 * and admits the patient, giving the later transfer, discharge and specialty-transfer tests an
 * admission with IEN 1000 to refer to. The tests check that local VistA times are stored as UTC,
 * that vacated beds get cleaning requests except for absences and ASIH moves, and that icons are
 * dropped. They also check which facility a waiting-list item goes to and that events already in
 * the integration log are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BMS.DataContracts;
using BMS.Facade.Data;
using BMS.ServicesWrapper;
using BMS.VistaWorker2.Writer.Exceptions;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using InfoWorld.HL7.ITS;
using Xunit;
using VistA = BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Tests
{
    public class WorkflowWriterTests : WriterTestBase
    {
        private readonly VistA.Patient patient = Patient();
        private readonly VistA.WardLocation ward = Ward("1");
        private VistA.RoomBed bed;

        /// <summary>
        /// The expected stored times of 14:00 mean the site zone is five hours behind UTC on this
        /// date: 09:00 local plus 5 hours.
        /// </summary>
        private static readonly DateTime LocalTime = new DateTime(2026, 12, 1, 9, 0, 0);

        /// <summary>
        /// The movement-type IEN joins the transaction type with the name's length, e.g. type "1"
        /// with "DIRECT" (6 letters) gives "16", stored as "500_16".
        /// </summary>
        private VistA.PatientMovement Movement(string ien, string type, string movementTypeName = "DIRECT", VistA.RoomBed toBed = null)
        {
            return new VistA.PatientMovement
            {
                IEN = ien, TransactionTypeId = type, Patient = patient, Ward = ward, Bed = toBed, DateTime = LocalTime, EnteredOnDateTime = LocalTime,
                CurrentAdmissionIen = "1000", EnteredBy = new VistA.NewPerson { IEN = "5", Name = "CLERK,ANN" },
                TypeOfMovement = new VistA.FacilityMovementType { IEN = type + movementTypeName.Length, Name = movementTypeName }
            };
        }

        /// <summary>Seeds the facility, writes the ward and bed into its division and admits the patient.</summary>
        private II Admit()
        {
            // The bed is written before the ward is assigned to a division, and the admission
            // movement then puts the patient into bed 10.
            SeedFacility();
            bed = Bed("10", ward);
            Insert(bed);
            AssignWardsToDivision();
            Insert(Movement("1000", "1", toBed: bed));
            // The patient record is written by the admission movement, so its id is read back from
            // the store.
            return StoredPatient(patient).Id;
        }

        /// <summary>
        /// Answers every lookup with the same fixed value, so a test can make each event look
        /// either already logged or new.
        /// </summary>
        private class LogChecker : IVistaIntegrationLogChecker
        {
            public bool Logged;

            public bool Exists(VistaIntegrationLog log, string vistaCode)
            {
                return Logged;
            }
        }

        [Theory]
        [InlineData("Yes", true)]
        [InlineData("No", false)]
        public void AdmissionIsStoredInUtcAndRemovesTheWaitingListItemWhenTheFacilityAllows(string autoRemoval, bool removed)
        {
            SeedFacility(autoRemoval: autoRemoval);
            // The patient is written first so the waiting-list item can point at its stored id;
            // the bed is written only through the movement.
            Insert(patient);
            Store.WaitingListItems.Add(new BMS.DataContracts.WaitingListItem { Id = new II(Store.Domain, "WL1"), PatientId = StoredPatient(patient).Id, FacilityId = Facility.Id });
            bed = Bed("10", ward);
            Insert(Movement("1000", "1", toBed: bed));

            var admission = Store.Admissions.Single();
            Assert.True(Store.Same(StoredPatient(patient).Id, admission.PatientId));
            Assert.True(Store.Same(Store.Wards.Single().Id, admission.WardId));
            Assert.True(Store.Same(Store.Beds.Single().Id, admission.BedId));
            Assert.True(Store.Same(Store.People.Single().Id, admission.EnteredById));
            Assert.Equal("500_16", admission.MovementType.code);
            Assert.Equal(new DateTime(2026, 12, 1, 14, 0, 0), admission.AdmissionDate);
            // With auto removal on, the item gets a RemovedDate and the editor "Bed_Control_Auto";
            // with it off, both stay empty.
            Assert.Equal(removed, Store.WaitingListItems.Single().RemovedDate != null);
            Assert.Equal(removed ? "Bed_Control_Auto" : null, Store.WaitingListItems.Single().LastEditBy);
        }

        [Theory]
        [InlineData("TRANSFER", 1)]
        [InlineData("AUTHORIZED ABSENCE < THAN 96 HOURS", 0)]
        [InlineData("FROM ASIH", 0)]
        public void TransferTakesTheOldBedFromTheAdmissionDropsIconsAndCleansTheVacatedBedUnlessAbsenceOrAsih(string movementTypeName, int cleanings)
        {
            var patientId = Admit();
            // Icons are keyed by the Guid in the patient id's extension, so that extension must
            // parse as a Guid.
            Store.IconAssociations[Guid.Parse(patientId.extension)] = new List<string> { "ISOLATION" };
            var newBed = Bed("11", ward);
            Insert(Movement("1001", "2", movementTypeName, newBed));

            var movement = Store.Movements.Single();
            var oldBed = Store.Beds.Single(b => b.Ien == "10");
            // The transfer's old bed comes from the admission's bed 10, and the admission then
            // moves to bed 11.
            Assert.True(Store.Same(oldBed.Id, movement.OldBedId));
            Assert.True(Store.Same(Store.Beds.Single(b => b.Ien == "11").Id, Store.Admissions.Single().BedId));
            Assert.Empty(Store.IconAssociations);
            // Only a plain transfer asks for one TRA cleaning of the vacated bed; an absence under
            // 96 hours or a move from ASIH asks for none.
            Assert.Equal(cleanings, Store.BedCleaningOperations.Count(o => o.EventType == "TRA" && Store.Same(oldBed.Id, o.BedId)));
        }

        [Theory]
        [InlineData("REGULAR", 1)]
        [InlineData("DISCHARGE WHILE ASIH", 0)]
        public void DischargeTakesTheAdmissionsBedAndCleansItUnlessWhileAsih(string movementTypeName, int cleanings)
        {
            var patientId = Admit();
            Store.IconAssociations[Guid.Parse(patientId.extension)] = new List<string> { "FALL RISK" };
            // The discharge movement carries no bed, so the discharged bed must come from
            // admission 1000.
            Insert(Movement("1002", "3", movementTypeName));

            var discharge = Store.Discharges.Single();
            Assert.Equal("1000", discharge.AdmissionIen);
            Assert.True(Store.Same(Store.Beds.Single().Id, discharge.BedId));
            Assert.Empty(Store.IconAssociations);
            Assert.Equal(cleanings, Store.BedCleaningOperations.Count(o => o.EventType == "DIS"));
        }

        [Fact]
        public void MovementTypesOutsideTheRangesSendNothingAndSpecialtyTransfersAreStored()
        {
            Admit();
            // Types "1.2", "4" and "x" must store nothing and report no change, while type "6" is
            // stored as a specialty transfer.
            Assert.False(Update(Movement("1003", "1.2")));
            Assert.False(Update(Movement("1004", "4")));
            Assert.False(Update(Movement("1005", "x")));
            Assert.True(Update(Movement("1006", "6", "SPECIALTY")));

            Assert.Single(Store.Admissions);
            Assert.Empty(Store.Movements);
            Assert.Empty(Store.Discharges);
            var transfer = Store.SpecialtyTransfers.Single();
            // The specialty transfer keeps the admission's IEN and the UTC time, 09:00 local as
            // 14:00.
            Assert.Equal(new DateTime(2026, 12, 1, 14, 0, 0), transfer.DateTime);
            Assert.Equal("1000", transfer.AdmissionIen);
        }

        [Fact]
        public void MovementWithoutItsAdmissionFailsNamingTheAdmission()
        {
            var movement = Movement("1001", "2");
            // Admission 999 was never written, so the writer must fail and name it in the inner
            // message.
            movement.CurrentAdmissionIen = "999";
            var error = Assert.Throws<WriterException>(() => Insert(movement));
            Assert.Contains("Associated admission with ien 999 was not found.", error.InnerException.Message);
            Assert.Empty(Store.Movements);
        }

        private VistA.ScheduledAdmission ScheduledAdmission(string surgery = "Y")
        {
            return new VistA.ScheduledAdmission
            {
                IEN = "77", Ward = ward, WardLocationId = "1", Patient = patient, LengthOfStayExpected = 4, Surgery = surgery, ReservationDateTime = LocalTime,
                TreatingSpecialty = new VistA.FacilityTreatingSpecialty { IEN = "7", Name = "CARDIOLOGY" },
                MedicalCenterDivision = new VistA.MedicalCenterDivision { IEN = "3", Name = "MAIN" }
            };
        }

        /// <summary>
        /// Only "Y" marks surgery; lower-case "no", "N" and null do not.
        /// </summary>
        [Theory]
        [InlineData("Y", true)]
        [InlineData("no", false)]
        [InlineData("N", false)]
        [InlineData(null, false)]
        public void ScheduledAdmissionIsStoredWithItsRecordsInsertedFirst(string surgery, bool isSurgery)
        {
            // Nothing is inserted first, so the ward, patient, specialty and division must all be
            // written along with the scheduled admission.
            Insert(ScheduledAdmission(surgery));
            var stored = Store.ScheduledAdmissions.Single();
            Assert.True(Store.Same(Store.Wards.Single().Id, stored.WardId));
            Assert.True(Store.Same(StoredPatient(patient).Id, stored.PatientId));
            Assert.Equal("500_7", stored.Speciality.code);
            Assert.Equal("500_3", stored.VistaDivision.code);
            // The division becomes code "500_3", and it is written once, not repeated.
            Assert.Single(Store.Codes["BM_MEDICAL_CENTER_DIVISION"]);
            Assert.Equal(4, stored.LOSExpected);
            Assert.Equal(isSurgery, stored.Surgery);
            Assert.Equal(new DateTime(2026, 12, 1, 14, 0, 0), stored.ReservationDate);
        }

        [Fact]
        public void WaitingListItemGoesToTheDivisionsFacilityElseTheWardsElseTheSitesFirst()
        {
            SeedFacility();
            var wardFacility = new Facility { Id = new II(Store.Domain, "FAC2"), VistaSite = Facility.VistaSite };
            var divisionFacility = new Facility { Id = new II(Store.Domain, "FAC3"), VistaSite = Facility.VistaSite };
            Store.Facilities.AddRange(new[] { wardFacility, divisionFacility });
            // The MedicalCenterID "500_3" matches the scheduled admission's division IEN 3 at site
            // 500, which makes FAC3 the first choice.
            Store.Settings["FAC3"] = new FacilitySettings { MedicalCenterID = "500_3" };
            Insert(ward);
            Store.Wards.Single().DivisionList = new List<Division> { new Division { Id = new II(Store.Domain, "DIV2"), Facility = wardFacility } };

            Insert(new VistA.WaitingList.WaitingListItem { IEN = "1", ScheduledAdmission = ScheduledAdmission() });
            var item = Store.WaitingListItems.Single();
            Assert.Equal("FAC3", item.FacilityId.extension);
            Assert.Equal("NATIONAL_SCHEDULED_ADMISSIONS", item.WaitingArea.code);
            // TypeOfBedWard takes the treating specialty's name when there is one and falls back
            // to the ward's name.
            Assert.Equal("CARDIOLOGY", item.TypeOfBedWard);
            Assert.True(Store.Same(StoredPatient(patient).Id, item.PatientId));

            Store.Settings.Remove("FAC3");
            var withoutSpecialty = ScheduledAdmission();
            withoutSpecialty.TreatingSpecialty = null;
            Insert(new VistA.WaitingList.WaitingListItem { IEN = "2", ScheduledAdmission = withoutSpecialty });
            // Without a matching division setting, the item goes to the facility of the ward's
            // first division.
            Assert.Equal("FAC2", Store.WaitingListItems[1].FacilityId.extension);
            Assert.Equal("WARD 1", Store.WaitingListItems[1].TypeOfBedWard);

            Store.Wards.Single().DivisionList = null;
            Insert(new VistA.WaitingList.WaitingListItem { IEN = "3", ScheduledAdmission = ScheduledAdmission() });
            // With no ward divisions, whether null or an empty list, the item falls back to the
            // site's first facility, FAC1.
            Assert.Equal("FAC1", Store.WaitingListItems[2].FacilityId.extension);

            Store.Wards.Single().DivisionList = new List<Division>();
            Insert(new VistA.WaitingList.WaitingListItem { IEN = "4", ScheduledAdmission = ScheduledAdmission() });
            Assert.Equal("FAC1", Store.WaitingListItems[3].FacilityId.extension);
        }

        [Fact]
        public void LoggedEventsAreSkippedAndSentOnesAreLogged()
        {
            var checker = new LogChecker();
            Admit();
            using (var writer = Manager.MakeEntityWriter<VistA.PatientMovement>())
            {
                writer.LogChecker = checker;
                // The checker says the event is not logged, so type 6 is sent and Update reports a
                // change.
                Assert.True(writer.Update(Movement("1006", "6")));
                checker.Logged = true;
                // Now the checker says the event is already logged, so the same kind of movement
                // is skipped.
                Assert.False(writer.Update(Movement("1007", "6")));
            }
            checker.Logged = false;
            using (var writer = Manager.MakeEntityWriter<VistA.ScheduledAdmission>())
            {
                writer.LogChecker = checker;
                writer.Insert(ScheduledAdmission());
            }
            using (var writer = Manager.MakeEntityWriter<VistA.WaitingList.WaitingListItem>())
            {
                writer.LogChecker = checker;
                writer.Insert(new VistA.WaitingList.WaitingListItem { IEN = "8", ScheduledAdmission = ScheduledAdmission() });
            }

            Assert.Single(Store.SpecialtyTransfers);
            // One log entry per sent event, keyed by site code, with the file codes PM, SA and WL
            // and the IEN; the skipped 1007 is absent.
            Assert.Equal(new[] { "500 PM 1006", "500 SA 77", "500 WL 8" }, Store.IntegrationLogs.Select(l => l.Key + " " + l.Value.File + " " + l.Value.Ien));
        }
    }
}
