/*
 * Base fixture for writer tests. Each test instance calls Store.Reset, clears the mail server's
 * received messages and opens the writer manager on one fixed site, and Dispose closes the
 * manager. Helpers build VistA wards, beds and patients, seed one facility with its settings,
 * modules and notifications into Store, and run each insert or update through its own entity
 * writer. Store, the mail server and Console.Out are shared statics, which is why the assembly
 * turns off test parallelization. SeedFacility must run before AssignWardsToDivision, because the
 * second reads Division.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using BMS.Facade.Data;
using BMS.ServicesWrapper;
using BMS.VistaWorker2.Writer;
using BMS.VistaWorker2.Writer.Implementation;
using InfoWorld.HL7.ITS;
using netDumbster.smtp;
using Xunit;
using VistA = BMS.VistaIntegration.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BMS.VistaWorker2.Writer.Tests
{
    /// <summary>
    /// Each test starts from an empty store with one site open, as a caller opens it, and a
    /// clean mail stand-in.
    /// </summary>
    public abstract class WriterTestBase : IDisposable
    {
        /// <summary>
        /// One server serves all tests, bound to the SmtpHost app setting on port 25. If that
        /// setting is missing or malformed, IPAddress.Parse throws and the type fails to
        /// initialize.
        /// </summary>
        protected static readonly SimpleSmtpServer Mail = netDumbster.smtp.Configuration.Configure()
            .WithAddress(IPAddress.Parse(ConfigurationManager.AppSettings["SmtpHost"])).WithPort(25).Build();

        /// <summary>
        /// A fixed UTC−5 offset with no daylight rules, so site-time conversions give the same
        /// result all year.
        /// </summary>
        protected static readonly TimeZoneInfo SiteZone = TimeZoneInfo.CreateCustomTimeZone("Site", TimeSpan.FromHours(-5), "Site", "Site");

        protected readonly VistA.VistASite Site = new VistA.VistASite { Id = "500", Code = "500", Name = "Test site", TimeZone = SiteZone };
        protected readonly IWriterManager Manager = new WriterManagerFactory().MakeWriter();
        /// <summary>
        /// The extension "500" matches Site.Id and the VistaSite code that SeedFacility gives the
        /// facility.
        /// </summary>
        protected readonly II SiteId = new II(Store.Domain, "500");
        protected Facility Facility;
        protected Division Division;

        protected WriterTestBase()
        {
            // Store.Reset runs before Open, so the manager is opened against the emptied store.
            Store.Reset();
            Mail.ClearReceivedEmail();
            Manager.Open(Site);
        }

        public void Dispose()
        {
            Manager.Close();
        }

        protected void Insert<T>(T entity)
        {
            // The writer is disposed after the call, so no writer is reused between calls.
            using (var writer = Manager.MakeEntityWriter<T>()) writer.Insert(entity);
        }

        protected bool Update<T>(T entity)
        {
            using (var writer = Manager.MakeEntityWriter<T>()) return writer.Update(entity);
        }

        /// <summary>What the writers log to the console while the action runs.</summary>
        protected static string CaptureLog(Action action)
        {
            // Restoring the console in finally means a throwing action leaves it restored. The
            // exception then propagates, and no log is returned.
            var original = Console.Out;
            var log = new System.IO.StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(original); }
            return log.ToString();
        }

        protected static CD Code(string code)
        {
            return new CD { code = code };
        }

        /// <summary>
        /// One facility of the site with one division, every module set to moduleFlag, mail
        /// senders, an EMS notification whose Dirty flags are given, and an event notification
        /// for each event.
        /// </summary>
        protected void SeedFacility(string moduleFlag = "Yes", string bedControllerDirty = "Yes", string emsDirty = "No", string eventFlag = "Yes", string autoRemoval = "Yes")
        {
            Facility = new Facility { Id = new II(Store.Domain, "FAC1"), VistaSite = new VistaSite { Id = SiteId, Code = "500" } };
            Division = new Division { Id = new II(Store.Domain, "DIV1"), Name = "MAIN DIVISION", Facility = Facility };
            Store.Facilities.Add(Facility);
            Store.Divisions.Add(Division);
            // Settings, modules and EMS notifications are all keyed by the facility extension
            // "FAC1".
            Store.Settings["FAC1"] = new FacilitySettings { MedicalCenterID = "500A", EMSMailSender = "ems@site.test", EventMailSender = "events@site.test", AutoRemovalWaitingList = Code(autoRemoval) };
            // All six module codes get the same CurrentlyInUse flag.
            Store.Modules["FAC1"] = new[] { "BED_CLN", "ADM_ORD", "DISCH_ORD", "TRSF_ORD", "ANTIC_DISCH", "DISCH_APP" }
                .Select(c => new Module { Code = c, CurrentlyInUse = Code(moduleFlag) }).ToList();
            Store.EMSNotifications["FAC1"] = new List<EMSNotification> { new EMSNotification {
                Location = "Main Division", BedControllerEmail = "controller@site.test", EMSEmail = "ems-team@site.test", VistaGroupMail = "group@site.test",
                BedControllerDirty = Code(bedControllerDirty), EMSDirty = Code(emsDirty), VistaGroupDirty = Code("No") } };
            // Each of the six event names is paired with the seeded division.
            foreach (var name in new[] { "ADM_ORDER", "DISCH_ORDER", "TRSF_ORDER", "ANTIC_DISCH_ORDER", "BED_SWITCH", "DISCH_APP" })
                Store.EventNotifications.Add(new KeyValuePair<Division, EventNotification>(Division, new EventNotification { Name = name, BedControllerNotification = Code(eventFlag), BedControllerEmailAddress = "controller@site.test" }));
        }

        /// <summary>Puts every stored ward in the seeded division, as the site's configuration does.</summary>
        protected void AssignWardsToDivision()
        {
            // Without SeedFacility, Division is null and each ward gets a list holding null.
            Store.Wards.ForEach(w => w.DivisionList = new List<Division> { Division });
        }

        protected static VistA.WardLocation Ward(string ien, string name = null)
        {
            // The name defaults from the IEN, so Ward("7") is named "WARD 7".
            return new VistA.WardLocation { IEN = ien, Name = name ?? "WARD " + ien, Specialty = new VistA.Specialty { IEN = "12", Name = "MEDICINE" }, SpecialtyId = "12" };
        }

        protected static VistA.RoomBed Bed(string ien, params VistA.WardLocation[] wards)
        {
            // Bed("3", w1, w2) lists both wards' IENs as able to assign it.
            return new VistA.RoomBed { IEN = ien, Name = "BED " + ien, WardsWhichCanAssign = wards.Select(w => w.IEN).ToList(), Wards = wards.ToList() };
        }

        protected static VistA.Patient Patient(string ien = "100")
        {
            // The SSN ends with the IEN, for example "000-11-100", which is what StoredPatient
            // matches on.
            return new VistA.Patient { IEN = ien, Name = "DOE,JOHN Q", Sex = VistA.Sex.M, SocialSecurityNumber = "000-11-" + ien };
        }

        protected Patient StoredPatient(VistA.Patient patient)
        {
            // Single throws when no stored patient, or more than one, has that SSN.
            return Store.Patients.Single(p => p.SSN.extension == patient.SocialSecurityNumber);
        }
    }
}
