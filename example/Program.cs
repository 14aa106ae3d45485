// The caller's part: seed the stand-in services, open a site, write a ward, a bed, a patient, an
// admission and a discharge, then print what the services hold and the mails the stand-in received.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using BMS.Facade.Data;
using BMS.ServicesWrapper;
using BMS.VistaWorker2.Writer.Implementation;
using InfoWorld.HL7.ITS;
using VistA = BMS.VistaIntegration.Data;

// A local netDumbster SMTP server listens on the IP address from the SmtpHost app setting, port
// 25, and `using var` stops it when the program ends. IPAddress.Parse throws if the setting is
// missing or not an address, so nothing else runs.
using var mail = netDumbster.smtp.Configuration.Configure()
    .WithAddress(IPAddress.Parse(ConfigurationManager.AppSettings["SmtpHost"])).WithPort(25).Build();

// The custom zone is a fixed offset of minus five hours with no daylight rule, so converting
// through it is always the same shift: 09:00 site time is 14:00 UTC.
var site = new VistA.VistASite { Id = "500", Code = "500", Name = "Example VAMC", TimeZone = TimeZoneInfo.CreateCustomTimeZone("Site", TimeSpan.FromHours(-5), "Site", "Site") };
var yes = new CD { code = "Yes" };
// The facility's VistaSite carries the site's id "500" as its extension, the same value
// WriterManager.Open uses for the VistaSite it builds for the writers.
var facility = new Facility { Id = new II(Store.Domain, "FAC1"), VistaSite = new VistaSite { Id = new II(Store.Domain, site.Id), Code = site.Code } };
var division = new Division { Id = new II(Store.Domain, "DIV1"), Name = "Main Division", Facility = facility };
Store.Facilities.Add(facility);
Store.Divisions.Add(division);
// Settings, modules and notifications are keyed by "FAC1", the facility id's extension, because
// the configuration lookups search by facilityId.extension.
Store.Settings["FAC1"] = new FacilitySettings { EMSMailSender = "ems@example.test", EventMailSender = "events@example.test", AutoRemovalWaitingList = yes };
Store.Modules["FAC1"] = new List<Module> { new Module { Code = "BED_CLN", CurrentlyInUse = yes } };
// Location equals the division's Name, and of the three dirty-bed flags only EMSDirty is "Yes".
Store.EMSNotifications["FAC1"] = new List<EMSNotification> { new EMSNotification { Location = "Main Division", EMSEmail = "housekeeping@example.test",
    EMSDirty = yes, BedControllerDirty = new CD { code = "No" }, VistaGroupDirty = new CD { code = "No" } } };

var manager = new WriterManagerFactory().MakeWriter();
// Open must come before any writer is made, since it builds the CommonData and Utils that
// MakeEntityWriter hands to each writer.
manager.Open(site);
// The parameterless MakeEntityWriter passes initCache true, so each call gets a new writer with
// freshly reloaded caches. The using block disposes the writer after its single insert.
void Write<T>(T entity) { using (var writer = manager.MakeEntityWriter<T>()) writer.Insert(entity); }

var ward = new VistA.WardLocation { IEN = "1", Name = "3 WEST", Specialty = new VistA.Specialty { IEN = "12", Name = "MEDICINE" }, SpecialtyId = "12" };
Write(ward);
// This runs after the ward write so the ward exists; Single throws unless the services hold
// exactly one ward.
Store.Wards.Single().DivisionList = new List<Division> { division };   // the site's configuration puts the ward in the division
// WardsWhichCanAssign names the ward by its IEN "1", and Wards holds the same ward object.
var bed = new VistA.RoomBed { IEN = "10", Name = "301-A", WardsWhichCanAssign = new List<string> { "1" }, Wards = new List<VistA.WardLocation> { ward } };
Write(bed);
// The name is in "LAST,FIRST MIDDLE" form; the output below prints the split parts.
var patient = new VistA.Patient { IEN = "100", Name = "DOE,JOHN Q", Sex = VistA.Sex.M, SocialSecurityNumber = "000112222" };
Write(patient);
Write(new VistA.PatientMovement { IEN = "1000", TransactionTypeId = "1", Patient = patient, Ward = ward, Bed = bed, DateTime = new DateTime(2026, 12, 1, 9, 0, 0),
    TypeOfMovement = new VistA.FacilityMovementType { IEN = "1", Name = "DIRECT" } });
// CurrentAdmissionIen "1000" points back to the IEN of the movement written just above.
Write(new VistA.PatientMovement { IEN = "1001", TransactionTypeId = "3", Patient = patient, CurrentAdmissionIen = "1000", DateTime = new DateTime(2026, 12, 5, 14, 30, 0),
    TypeOfMovement = new VistA.FacilityMovementType { IEN = "16", Name = "REGULAR" } });
// Close drops the session data, Utils and site; a writer made after this would get null data.
manager.Close();

Console.WriteLine();
Console.WriteLine("EIS wards:     " + string.Join("; ", Store.Wards.Select(w => $"{w.Name} (IEN {w.Ien}, specialty {w.Specialty.displayName})")));
Console.WriteLine("EIS beds:      " + string.Join("; ", Store.Beds.Select(b => $"{b.Name} (IEN {b.Ien}, wards {string.Join(",", b.WardList.Select(w => w.Name))})")));
Console.WriteLine("EIS patients:  " + string.Join("; ", Store.Patients.Select(p => $"{p.LastName}, {p.FirstName} {p.MiddleName} (SSN {p.SSN.extension}, gender {p.Gender.code})")));
// Single throws if no bed, or more than one, matches the admission's BedId.
Console.WriteLine("Admissions:    " + string.Join("; ", Store.Admissions.Select(a => $"IEN {a.Ien} on {a.AdmissionDate:u} (UTC), bed {Store.Beds.Single(b => Store.Same(b.Id, a.BedId)).Name}")));
Console.WriteLine("Discharges:    " + string.Join("; ", Store.Discharges.Select(d => $"IEN {d.Ien} of admission {d.AdmissionIen} on {d.DischargedDate:u} (UTC)")));
// As above, Single throws unless exactly one bed matches the operation's BedId.
Console.WriteLine("Bed cleaning:  " + string.Join("; ", Store.BedCleaningOperations.Select(o => $"{o.EventType} for bed {Store.Beds.Single(b => Store.Same(b.Id, o.BedId)).Name}, EMS notified: {o.EMSNotify}")));
// Only the first message part's body is printed, trimmed, with each of its lines indented by two
// spaces.
foreach (var message in mail.ReceivedEmail)
    Console.WriteLine($"Mail from {message.FromAddress} to {string.Join(",", message.ToAddresses.Select(a => a.ToString()))}: {message.Subject}{Environment.NewLine}  {message.MessageParts[0].BodyData.Trim().Replace(Environment.NewLine, Environment.NewLine + "  ")}");
