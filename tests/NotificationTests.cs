/*
 * Tests the mails that the writers and the manager's utils instance send, read back from the local
 * SMTP capture in Mail. SeedFacility sets the facility and its flags, and its arguments switch
 * modules, event notifications and the dirty-bed recipients on or off. Order and appointment mails
 * come from inserting VistA records. Bed-clean requests and bed switches are sent by calling the
 * utils instance directly. Each test checks the subject, sender, recipients and body lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BMS.DataContracts;
using BMS.ServicesWrapper;
using Xunit;
using VistA = BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Tests
{
    public class NotificationTests : WriterTestBase
    {
        /// <summary>
        /// xUnit makes a new class instance for every test, so each test gets its own ward and
        /// patient.
        /// </summary>
        private readonly VistA.WardLocation ward = Ward("1");
        private readonly VistA.Patient patient = Patient();

        private static string Body(netDumbster.smtp.SmtpMessage message)
        {
            // The body is trimmed so comparisons ignore surrounding whitespace and line breaks.
            return message.MessageParts[0].BodyData.Trim();
        }

        private static string To(netDumbster.smtp.SmtpMessage message)
        {
            return string.Join(",", message.ToAddresses.Select(a => a.Address));
        }

        /// <summary>Writes the ward and the given beds and puts the ward in the seeded division.</summary>
        private void WriteBeds(params string[] iens)
        {
            // Every bed goes into the same ward; the ward is assigned to the division only after
            // it has been written by the first bed.
            foreach (var ien in iens) Insert(Bed(ien, ward));
            AssignWardsToDivision();
        }

        private VistA.OrderAction Order(string orderType)
        {
            // The action IEN "55;1" differs from OrderId "55"; the mail body is expected to start
            // with "ORDER ID: 55".
            return new VistA.OrderAction
            {
                IEN = "55;1", OrderType = orderType, OrderId = "55", DateTimeOrdered = new DateTime(2026, 12, 2, 8, 30, 0),
                Order = new VistA.Order { Patient = patient, HospitalLocation = new VistA.HospitalLocation { Name = "3 WEST CLINIC" } },
                SignedBy = new VistA.NewPerson { Name = "HOUSE,GREGORY" }
            };
        }

        [Theory]
        [InlineData("ADM_ORDER", "NEW ADMISSION ORDER")]
        [InlineData("DISCH_ORDER", "NEW DISCHARGE ORDER")]
        [InlineData("TRSF_ORDER", "NEW TRANSFER ORDER")]
        [InlineData("ANTIC_DISCH_ORDER", "NEW ANTICIPATED DISCHARGE ORDER")]
        [InlineData("ADM_ORDER", "NEW ADMISSION ORDER", false)]
        public void OrderSendsOneMailToTheBedController(string orderType, string subject, bool withOrder = true)
        {
            SeedFacility();
            var action = Order(orderType);
            // The last data row drops the order, and the mail must still go, with an empty
            // Location line.
            if (!withOrder) action.Order = null;
            Insert(action);

            var message = Mail.ReceivedEmail.Single();
            Assert.Equal(subject, message.Subject);
            Assert.Equal("events@site.test", message.FromAddress.Address);
            Assert.Equal("controller@site.test", To(message));
            Assert.StartsWith("ORDER ID: 55", Body(message));
            Assert.Contains(withOrder ? "3 WEST CLINIC" : "Location:" + Environment.NewLine, Body(message));
            Assert.Contains("HOUSE,GREGORY", Body(message));
        }

        [Fact]
        public void OrderMailFollowsTheModuleOfItsTypeAndTheNotificationFlag()
        {
            SeedFacility();
            // Turning off the DISCH_ORD module stops discharge order mails only, so just the
            // admission order mail arrives.
            Store.Modules["FAC1"].Single(m => m.Code == "DISCH_ORD").CurrentlyInUse = Code("No");
            Insert(Order("DISCH_ORDER"));
            Insert(Order("ADM_ORDER"));
            Assert.Equal("NEW ADMISSION ORDER", Mail.ReceivedEmail.Single().Subject);

            // Starts over with an empty store and inbox and reopens the manager on the site before
            // seeding with the event flag off.
            Store.Reset();
            Mail.ClearReceivedEmail();
            Manager.Open(Site);
            SeedFacility(eventFlag: "No");
            Insert(Order("ADM_ORDER"));
            Assert.Empty(Mail.ReceivedEmail);
        }

        [Fact]
        public void DischargeAppointmentNamesTheAdmissionsBedAndWard()
        {
            SeedFacility();
            WriteBeds("10");
            Insert(patient);
            // The admission with IEN 1000 is added directly to the store so the appointment mail
            // can find the patient's bed and ward through it.
            Store.Admissions.Add(new AdmissionEvent { Ien = "1000", PatientId = StoredPatient(patient).Id, VistaSiteId = SiteId, BedId = Store.Beds.Single().Id, WardId = Store.Wards.Single().Id });

            Insert(new VistA.PatientAppointment { IEN = "9", CurrentStatus = "SCHEDULED", AppointmentDateTime = new DateTime(2026, 12, 3, 10, 0, 0), Patient = patient,
                HospitalLocation = new VistA.HospitalLocation { Name = "DISCHARGE CLINIC" } });

            var message = Mail.ReceivedEmail.Single();
            Assert.Equal("NEW DISCHARGE APPOINTMENT ORDER", message.Subject);
            // The appointment time of 3 December 2026 10:00 is expected as "12/03/26 10:00", i.e.
            // month/day/two-digit year and 24-hour time.
            Assert.Equal(new[] { "Status: SCHEDULED", "Appt Date: 12/03/26 10:00", "Clinic: DISCHARGE CLINIC", "Room Bed: BED 10", "Ward: WARD 1" },
                Body(message).Split(Environment.NewLine));
        }

        /// <summary>
        /// Yes/Yes mails both the controller and the EMS team, No/Yes only the team, and No/No
        /// sends nothing.
        /// </summary>
        [Theory]
        [InlineData("Yes", "Yes", "controller@site.test,ems-team@site.test")]
        [InlineData("No", "Yes", "ems-team@site.test")]
        [InlineData("No", "No", null)]
        public void BedCleanRequestIsStoredAndMailedToTheDirtyRecipients(string bedControllerDirty, string emsDirty, string recipients)
        {
            SeedFacility(bedControllerDirty: bedControllerDirty, emsDirty: emsDirty);
            WriteBeds("10");
            var bedId = Store.Beds.Single().Id;
            Manager.UtilsInstance.GenerateBedCleanRequest("1002", bedId, Store.Wards.Single().Id, SiteId, SiteZone, DateTime.UtcNow, DateTime.UtcNow, "DIS");

            var operation = Store.BedCleaningOperations.Single();
            // The request is stored as automatic (ManualRequest No) with TypeOfClean Yes, the
            // given event type, and the division the ward was assigned to.
            Assert.Equal(new[] { "No", "Yes", "DIS", "DIV1" }, new[] { operation.ManualRequest.code, operation.TypeOfClean.code, operation.EventType, operation.DivisionId.extension });
            Assert.True(Store.Same(bedId, operation.BedId));
            var message = Mail.ReceivedEmail.SingleOrDefault();
            Assert.Equal(recipients, message == null ? null : To(message));
            // EMSNotify is set to Yes only when a dirty-bed mail went out, and stays null
            // otherwise.
            Assert.Equal(recipients == null ? null : "Yes", operation.EMSNotify);
            if (message == null) return;
            Assert.Equal("Dirty bed", message.Subject);
            // Dirty-bed mails come from a different sender than order mails.
            Assert.Equal("ems@site.test", message.FromAddress.Address);
            Assert.StartsWith("RoomBed: BED 10" + Environment.NewLine + "Vista Ward: WARD 1", Body(message));
        }

        [Fact]
        public void BedCleanRequestIsNotMadeWhenTheFacilityDoesNotCleanBeds()
        {
            // With the cleaning module off, the request makes neither an operation nor a mail.
            SeedFacility(moduleFlag: "No");
            WriteBeds("10");
            Manager.UtilsInstance.GenerateBedCleanRequest("1002", Store.Beds.Single().Id, Store.Wards.Single().Id, SiteId, SiteZone, DateTime.UtcNow, DateTime.UtcNow, "TRA");
            Assert.Empty(Store.BedCleaningOperations);
            Assert.Empty(Mail.ReceivedEmail);
        }

        [Fact]
        public void BedSwitchMailNamesTheOldAndNewBedsAndTheWard()
        {
            SeedFacility();
            WriteBeds("10", "11");
            // Beds are kept in insert order, so Beds[0] is BED 10 and Beds[1] is BED 11.
            var bedSwitch = new BedSwitch { WardId = Store.Wards.Single().Id, OldBedId = Store.Beds[0].Id, BedId = Store.Beds[1].Id };
            // The BED_SWITCH type is expected to give the subject "BED SWITCH".
            Manager.UtilsInstance.SendMailNotification(bedSwitch, SiteId, SiteZone, "BED_SWITCH", null, null);

            var message = Mail.ReceivedEmail.Single();
            Assert.Equal("BED SWITCH", message.Subject);
            Assert.Equal(new[] { "Old Room Bed: BED 10", "New Room Bed: BED 11", "Ward: WARD 1" }, Body(message).Split(Environment.NewLine));
        }
    }
}
