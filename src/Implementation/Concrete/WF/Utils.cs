/*
 * Turns VistA events into workflow side effects: it creates bed-cleaning operations and emails
 * staff about them, removes patients from the waiting list automatically, and emails event notices
 * for orders, bed switches and discharge appointments. Per-instance caches hold facilities per
 * VistA site and modules, divisions and settings per facility. FillVistaData fills these caches,
 * and both GenerateBedCleanRequest and SendMailNotification call it first so their later lookups
 * can read from memory. Module "CurrentlyInUse" codes of "No" take facilities out of
 * consideration, and notification settings choose the recipients. Recipients are joined with
 * commas and mailed through SendMail, using the SmtpHost app setting on port 25.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using BMS.DataContracts;
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using BMS.Facade.Translators;
using BMS.ServicesWrapper.BMService;
using BMS.ServicesWrapper.EIS;
using BMS.ServicesWrapper.EVS;
using BMS.ServicesWrapper.WF;
using BMS.Facade;
using BMS.FaultContracts;
using BMS.Utils;
using BMS.VistaIntegration.Data;
using InfoWorld.HL7.ITS;
using InfoWorld.Tracing;
using System.Configuration;
using Module = BMS.Facade.Data.Module;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.WF
{
    /// <summary>
    /// Instance members share the four caches below; the static waiting-list members use no cached
    /// state and call the services directly.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Keyed by the VistA site id extension. Nothing in this class removes or refreshes an
        /// entry, so data stays as first loaded for the life of the instance.
        /// </summary>
        private ConcurrentDictionary<string, List<Facility>> facilitiesByVista = new ConcurrentDictionary<string, List<Facility>>();
        /// <summary>
        /// Keyed by facility id extension alone, so a facility reached from two VistA sites is
        /// loaded once, using the root of whichever site came first.
        /// </summary>
        private ConcurrentDictionary<string, List<Module>> modulesByFacility = new ConcurrentDictionary<string, List<Module>>();
        /// <summary>
        /// Keyed by facility id extension; read by SendMailNotification to collect candidate
        /// divisions.
        /// </summary>
        private ConcurrentDictionary<string, List<Division>> divisionsByFacility = new ConcurrentDictionary<string, List<Division>>();
        /// <summary>
        /// Keyed by facility id extension; supplies the EMS and event mail sender addresses, and a
        /// facility with no entry gets no mail.
        /// </summary>
        private ConcurrentDictionary<string, FacilitySettings> settingsByFacility = new ConcurrentDictionary<string, FacilitySettings>();
        /// <summary>
        /// Guards the check-then-add sequences in FillVistaData, which is the only place in this
        /// class that adds to the caches.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Loads the facilities for a VistA site, then each facility's modules, divisions and
        /// settings, but only for keys not already cached. The lock keeps two threads from fetching
        /// the same key; the concurrent caches let other calls read while entries are added.
        /// </summary>
        internal void FillVistaData(II vistaId)
        {
            lock (_lock)
            {
                // Under the lock the key cannot appear between ContainsKey and TryAdd, so the add
                // always succeeds and its result can be ignored.
                if (!facilitiesByVista.ContainsKey(vistaId.extension))
                    facilitiesByVista.TryAdd(vistaId.extension, EISFactory.InstanceFromWCF.GetFacilities(vistaId).ToList());

                // The indexer finds the key here, because it either existed already or was added
                // just above.
                foreach (var f in facilitiesByVista[vistaId.extension])
                {
                    // Modules are fetched with the site root plus the facility id; the
                    // per-facility keys mean an already cached facility makes no service calls.
                    if (!this.modulesByFacility.ContainsKey(f.Id.extension))
                        this.modulesByFacility.TryAdd(f.Id.extension, FacadeManager.ConfigurationInterface.GetModules(vistaId.root, f.Id).ToList());

                    if (!this.divisionsByFacility.ContainsKey(f.Id.extension))
                        this.divisionsByFacility.TryAdd(f.Id.extension, EISFactory.InstanceFromWCF.GetDivisions(f.Id).ToList());

                    if (!this.settingsByFacility.ContainsKey(f.Id.extension))
                        this.settingsByFacility.TryAdd(f.Id.extension, FacadeManager.ConfigurationInterface.GetFacilitySettings(f.Id));
                }
            }
        }

        /// <summary>
        /// Finds the divisions that own the bed and drops those whose facility has the BED_CLN
        /// module marked not in use. It then creates a cleaning operation and emails each
        /// facility's matching EMS notification recipients. If any mail was sent, it marks the
        /// operation for EMS notification and saves it again.
        /// </summary>
        public void GenerateBedCleanRequest(string ien, II bedId, II wardId, II vistaSiteId, TimeZoneInfo vistaTimeZone, DateTime requestDate, DateTime vacatedDate, string eventType)
        {
            DateTime methodStart = DateTime.UtcNow;
            // Entry and exit tracing wrap the body; the exit trace in finally also runs on the
            // early return further down.
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), methodStart);
            }

            // Any exception is traced and swallowed by the catch below, so the caller gets no sign
            // that creation or mailing failed.
            try
            {
                // Fills the module and settings caches that the BED_CLN check and the sender
                // lookup below depend on.
                FillVistaData(vistaSiteId);
                var divisions = EISFactory.InstanceFromWCF.GetDivisionsForBed(bedId, vistaSiteId).ToList();
                List<Facility> facilities = new List<Facility>();
                if (divisions != null)
                {
                    // Builds one Facility per division, carrying only the Id; Distinct relies on
                    // Facility's own equality to merge repeats.
                    facilities = divisions.Select(division => new Facility() { Id = division.Facility.Id }).Distinct().ToList();
                }

                if (facilities != null && facilities.Count > 0)
                {
                    var modules = new List<Module>();
                    foreach (var f in facilities)
                    {
                        // A facility with no cached modules keeps all its divisions, because only
                        // an explicit "No" removes them.
                        if (this.modulesByFacility.ContainsKey(f.Id.extension))
                        {
                            modules = this.modulesByFacility[f.Id.extension];
                            // Example: divisions A1 and A2 belong to facility A and B1 to facility
                            // B; if A's BED_CLN module is "No", only B1 is left. Facility A stays
                            // in the facilities list, but its notifications can no longer match a
                            // division.
                            if (modules.Where(a => a.Code.Equals("BED_CLN", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().CurrentlyInUse.code.Equals("No", StringComparison.InvariantCultureIgnoreCase))
                                divisions.RemoveAll(a => a.Facility.Id.extension.Equals(f.Id.extension, StringComparison.InvariantCultureIgnoreCase));
                        }
                    }
                }

                // When every division was removed, no cleaning operation is created and no mail is
                // sent.
                if (divisions != null && divisions.Count > 0)
                {
                    // Both vocabularies are read in full so the entries below can be picked by
                    // display name: "No" for manual request and "Yes" for type of clean.
                    var manReqCode = EVSFactory.InstanceFromWCF.GetCodes(new ServicesWrapper.EVS.CodeFilterParameters()
                    {
                        MaxSelectedCodes = int.MaxValue,
                        VocabularyDomain = Vocabulary.ManualCleanRequest.ToString()
                    }).ToList();
                    var typeCleanCode = EVSFactory.InstanceFromWCF.GetCodes(new ServicesWrapper.EVS.CodeFilterParameters()
                    {
                        MaxSelectedCodes = int.MaxValue,
                        VocabularyDomain = Vocabulary.BedTerminalCleanRequest.ToString()
                    }).ToList();
                    var ward = EISFactory.InstanceWindows.GetWard(wardId);
                    Division division = null;
                    // The operation's division is the ward's first listed division, or null when
                    // the ward is missing or has none.
                    if (ward != null && ward.DivisionList != null && ward.DivisionList.Count > 0)
                    {
                        division = ward.DivisionList[0];
                    }

                    // The Id carries only the bed root with no extension; the id returned by the
                    // create call replaces it. CompletedDate is not set in this initializer, and
                    // the branches below on CompletedDate choose between the dirty and the cleaned
                    // flags and text.
                    var request = new BedCleaningOperation()
                    {
                        Id = new II(bedId.root, null),
                        EventIen = ien,
                        BedId = bedId,
                        LastEditDate = DateTime.UtcNow,
                        LastEditedBy = null,
                        ManualRequest = manReqCode.Where(a => a.displayName == "No").FirstOrDefault(),
                        RequestedDate = requestDate,
                        TypeOfClean = typeCleanCode.Where(a => a.displayName == "Yes").FirstOrDefault(),
                        WardId = wardId,
                        DivisionId = division != null ? division.Id : null,
                        VistaSiteId = vistaSiteId,
                        VacatedDate = vacatedDate,
                        EventType = eventType
                    };

                    // The returned id is kept on the request, so the later
                    // UpdateBedCleaningOperation call refers to the created record.
                    request.Id = BMSFactory.BedManagerOperationsClientFromWCF.CreateBedCleaningOperation(request);
                    // When the returned extension is "-2", nothing further happens: no mail and no
                    // update.
                    if (!request.Id.extension.Equals("-2"))
                    {
                        // Returns before loading the bed when no facility was derived from the
                        // divisions.
                        if (facilities == null || facilities.Count == 0)
                            return;

                        // The bed and its wards are loaded once and reused for every facility's
                        // message.
                        var bed = EISFactory.InstanceFromWCF.GetBed(bedId, vistaSiteId);
                        IList<Ward> wards = null;
                        if (bed.WardList != null && bed.WardList.Count > 0)
                        {
                            wards = EISFactory.InstanceFromWCF.GetWards(bed.WardList.Select(wrd => wrd.Id).ToList());
                        }

                        // Counts messages sent across all facilities; a single sent message is
                        // enough to trigger the update at the end.
                        int emsNotificationCount = 0;
                        List<EMSNotification> notifications = null;
                        foreach (var f in facilities)
                        {
                            // Facilities without cached settings are skipped, since the sender
                            // address comes from those settings.
                            if (this.settingsByFacility.ContainsKey(f.Id.extension))
                            {
                                notifications = FacadeManager.ConfigurationInterface.GetEMSNotifications(f.Id.root, f.Id);
                                string emsSender = this.settingsByFacility[f.Id.extension].EMSMailSender;
                                // Recipients are collected per facility, so each facility sends at
                                // most one message.
                                string emailAddress = string.Empty;
                                foreach (var notification in notifications)
                                {
                                    // A notification applies when its Location equals the name of
                                    // a remaining division, ignoring case.
                                    if (divisions.Where(a => a.Name.Equals(notification.Location, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                                    {
                                        // Example: with BedControllerDirty and EMSDirty both
                                        // "Yes", the list grows from X to "X,Y". Repeated
                                        // addresses across notifications are not merged.
                                        if (!request.CompletedDate.HasValue)
                                        {
                                            if (notification.BedControllerDirty.code == "Yes")
                                                emailAddress += (string.IsNullOrEmpty(emailAddress) ? "" : ",") + notification.BedControllerEmail;

                                            if (notification.EMSDirty.code == "Yes")
                                                emailAddress += (string.IsNullOrEmpty(emailAddress) ? "" : ",") + notification.EMSEmail;

                                            if (notification.VistaGroupDirty.code == "Yes")
                                                emailAddress += (string.IsNullOrEmpty(emailAddress) ? "" : ",") + notification.VistaGroupMail;
                                        }
                                        else
                                        {
                                            if (notification.BedControllerCleaned.code == "Yes")
                                                emailAddress += (string.IsNullOrEmpty(emailAddress) ? "" : ",") + notification.BedControllerEmail;

                                            if (notification.EMSCleaned.code == "Yes")
                                                emailAddress += (string.IsNullOrEmpty(emailAddress) ? "" : ",") + notification.EMSEmail;

                                            if (notification.VistaGroupCleaned.code == "Yes")
                                                emailAddress += (string.IsNullOrEmpty(emailAddress) ? "" : ",") + notification.VistaGroupMail;
                                        }
                                    }
                                }

                                // Mail is sent only when there is at least one recipient and a
                                // sender.
                                if (!string.IsNullOrWhiteSpace(emailAddress) && !string.IsNullOrWhiteSpace(emsSender))
                                {
                                    var emailSubject = request.CompletedDate != null ? "Bed cleaned" : "Dirty bed";
                                    // Placeholder {4} appears only in the cleaned variant; the
                                    // dirty variant ignores the extra argument, so its lines are
                                    // RoomBed, Vista Ward, Date/time and Isolation.
                                    var messageFormat = "RoomBed: {0}" + Environment.NewLine +
                                        "Vista Ward: {1}" + Environment.NewLine +
                                        (request.CompletedDate != null ? "Cleaned by: {4}" + Environment.NewLine : string.Empty) +
                                        "Date/time: {2}" + Environment.NewLine + "Isolation: {3}";
                                    string isolation = "No";

                                    BMS.DataContracts.BedUnavailable unavailableBed = null;
                                    // A failed unavailable-bed lookup is swallowed, so Isolation
                                    // then reads "No".
                                    try
                                    {
                                        unavailableBed = BMSFactory.BedManagerOperationsClientFromWCF.GetBedUnavailable(null, bedId);
                                    }
                                    catch { }

                                    // Isolation is "Yes" when the reason code contains
                                    // "ISOLATION", matched case-sensitively.
                                    if (unavailableBed != null && unavailableBed.Reason.code.Contains("ISOLATION"))
                                    {
                                        isolation = "Yes";
                                    }

                                    // Ward names are joined with "; ". The requested date is
                                    // re-tagged as Unspecified so ConvertTimeFromUtc treats it as
                                    // UTC and does not throw on a Local kind; a null date falls
                                    // back to now. "hh" is the 12-hour field.
                                    var messageBody = string.Format(messageFormat,
                                        bed.Name,
                                        wards != null && wards.Count > 0 ? String.Join("; ", wards.Select(w => w.Name)) : String.Empty,
                                        TimeZoneInfo.ConvertTimeFromUtc(((request.RequestedDate == null) ? DateTime.UtcNow : DateTime.SpecifyKind(request.RequestedDate.Value, DateTimeKind.Unspecified)), vistaTimeZone).ToString("MM/dd/yy hh:mm"),
                                        isolation,
                                        request.CompletedBy
                                        );

                                    // Sent through the SmtpHost app setting on port 25, the
                                    // standard SMTP port.
                                    SendMail.Execute(emsSender, emailAddress, emailSubject, messageBody, ConfigurationManager.AppSettings["SmtpHost"], 25, null);
                                    emsNotificationCount++;
                                }
                            }
                        }

                        notifications = null;
                        // EMSNotify becomes "Yes" for a dirty bed and null for a cleaned one, and
                        // the update saves it under the id returned by the create call.
                        if (emsNotificationCount > 0)
                        {
                            request.EMSNotify = request.CompletedDate != null ? null : "Yes";
                            BMSFactory.BedManagerOperationsClientFromWCF.UpdateBedCleaningOperation(request);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Traces the exception instead of rethrowing it; this is where every failure in
                // the method ends.
                Tracer.TraceException(e);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, methodStart);
                }
            }
        }

        /// <summary>
        /// Removes the patient from the waiting list when their item is not in-house, not Community
        /// Living Center and not evacuation, and their facility has auto-removal turned on. Only
        /// the waiting-list lookup is guarded, so other failures reach the caller.
        /// </summary>
        public static void AutoRemoveWaitingListItem(II patientId)
        {
            DateTime methodStart = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), methodStart);
            }

            try
            {
                BMS.DataContracts.WaitingListItem waitingListedItem = null;
                // The patient record supplies the extension used to find the item, and it is
                // attached again to the removal contract below.
                var patient = EISFactory.InstanceWindows.GetPatientById(patientId, null);
                // A failing waiting-list lookup is treated as having no item, and the method then
                // does nothing.
                try
                {
                    waitingListedItem = BMSFactory.BedManagerOperationsClientFromWCF.GetWaitingListItem(null, patient.Id.extension);
                }
                catch { }

                if (waitingListedItem != null && !waitingListedItem.IsInHouse && !waitingListedItem.IsCommunityLivingCenter && !waitingListedItem.IsEvacuationPatient)
                {
                    if (GetAutoRemovalOption(waitingListedItem.FacilityId))
                    {
                        Facility facility = null;
                        Bed requestedBed = null;
                        // The facility and requested bed are optional; the translator receives
                        // null when the item lacks the matching id.
                        if (waitingListedItem.FacilityId != null)
                        {
                            facility = EISFactory.InstanceWindows.GetFacility(waitingListedItem.FacilityId);
                        }

                        if (waitingListedItem.RequestedBedId != null)
                        {
                            requestedBed = EISFactory.InstanceWindows.GetBed(waitingListedItem.RequestedBedId, waitingListedItem.VistaSiteId);
                        }

                        // The translated contract is stamped with the patient, the current UTC
                        // time as removal date, and "Bed_Control_Auto" as editor before removal.
                        var facadeWaitingListed = BMOperationsTranslator.ToFacadeContract(waitingListedItem, facility, patient, requestedBed);
                        facadeWaitingListed.Patient = patient;
                        facadeWaitingListed.PatientId = patient.Id;
                        facadeWaitingListed.RemovedDate = DateTime.UtcNow;
                        facadeWaitingListed.LastEditBy = "Bed_Control_Auto";
                        WFFactory.WaitingListFlowClientFromWCF.RemoveFromWaitingList(facadeWaitingListed);
                    }
                }
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, methodStart);
                }
            }
        }

        /// <summary>
        /// Returns true only when the facility's AutoRemovalWaitingList code is exactly "Yes"
        /// (case-sensitive); a null setting gives false.
        /// </summary>
        private static bool GetAutoRemovalOption(II facilityId)
        {
            DateTime methodStart = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), methodStart);
            }

            try
            {
                bool result = false;
                var facilitySettings = FacadeManager.ConfigurationInterface.GetFacilitySettings(facilityId);
                if (facilitySettings.AutoRemovalWaitingList != null && facilitySettings.AutoRemovalWaitingList.code == "Yes")
                {
                    result = true;
                }

                return result;
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, methodStart);
                }
            }
        }

        /// <summary>
        /// Emails event notices for orders, bed switches and discharge appointments. It narrows the
        /// site's facilities by module flag, then narrows their divisions to those of the relevant
        /// ward. Each remaining division whose first notification for the order type enables bed
        /// controller mail gets its own message. Only a missing admission fault is caught; any
        /// other exception reaches the caller.
        /// </summary>
        public void SendMailNotification(Object request, II vistaSiteId, TimeZoneInfo vistaTimeZone, string orderType, AdmissionEvent currentAdmission, II patientId)
        {
            try
            {
                // Fills the caches so the site's facility list can be read directly by indexer.
                FillVistaData(vistaSiteId);
                var facilities = facilitiesByVista[vistaSiteId.extension];
                facilities = GetFacilitiesWithFlags(orderType, vistaSiteId.root, facilities);

                if (facilities == null || facilities.Count == 0)
                    return;

                AdmissionEvent admission = null;
                II admissionWardOrBedId = null;

                TimeZoneInfo timeZoneInfo;
                // Falls back to the server's local zone when no VistA zone is given; this zone is
                // passed on to the message builder.
                if (vistaTimeZone != null)
                    timeZoneInfo = vistaTimeZone;
                else
                    timeZoneInfo = TimeZoneInfo.Local;

                // For an order other than admission, the patient's admission at the order time,
                // converted to UTC, supplies the ward. A not-found fault leaves both null, so no
                // ward filter is applied.
                if ((request is OrderAction && !orderType.Equals("ADM_ORDER")))
                {
                    try
                    {
                        admission = BMSFactory.BedManagerOperationsClientWindows.GetAdmissionEventForPatient(patientId, vistaSiteId, null, TimeZoneInfo.ConvertTimeToUtc((request as OrderAction).DateTimeOrdered));
                        admissionWardOrBedId = admission.WardId;
                    }
                    catch (FaultException<EntityNotFoundException>)
                    { }
                }
                else if (request is BMS.DataContracts.BedSwitch)
                {
                    admissionWardOrBedId = (request as BMS.DataContracts.BedSwitch).WardId;
                }
                else if (request is PatientAppointment && currentAdmission != null)
                {
                    admissionWardOrBedId = currentAdmission.WardId;
                }

                // An admission found here is used for the message body when the caller passed
                // none.
                if (currentAdmission == null)
                {
                    currentAdmission = admission;
                }

                // Collects the cached divisions of every facility that survived the module-flag
                // filter.
                var divisions = new List<Division>();
                facilities.ForEach(f =>
                {
                    if (divisionsByFacility.ContainsKey(f.Id.extension))
                        divisions.AddRange(divisionsByFacility[f.Id.extension]);
                });

                // Example: the facilities hold divisions D1, D2 and D3 and the ward lists only D2,
                // so only D2 remains. A ward with no divisions ends the method without mail.
                if (admissionWardOrBedId != null)
                {
                    var ward = EISFactory.InstanceWindows.GetWard(admissionWardOrBedId);
                    if (ward.DivisionList == null || ward.DivisionList.Count == 0)
                        return;

                    divisions.RemoveAll(a => ward.DivisionList.Where(b => b.Id != null && !string.IsNullOrEmpty(b.Id.extension) && b.Id.extension.Equals(a.Id.extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null);
                }

                if (divisions == null || divisions.Count == 0)
                    return;

                IList<EventNotification> notifications = null;
                foreach (var d in divisions)
                {
                    // Divisions whose facility has no cached settings are skipped, since the
                    // sender comes from those settings.
                    if (settingsByFacility.ContainsKey(d.Facility.Id.extension))
                    {
                        notifications = FacadeManager.ConfigurationInterface.GetEventNotification(d.Name, vistaSiteId.root, d.Facility.Id);
                        string sender = settingsByFacility[d.Facility.Id.extension].EventMailSender;
                        string emailAddress = string.Empty;

                        // Only the first notification whose name equals the order type
                        // (case-sensitive) counts. The loop breaks whether or not it enables mail,
                        // so each division yields at most one address.
                        foreach (var notification in notifications)
                        {
                            if (notification.Name.Equals(orderType))
                            {
                                if (notification.BedControllerNotification.code != "Yes") { break; } emailAddress += (string.IsNullOrEmpty(emailAddress) ? "" : ",") + notification.BedControllerEmailAddress; break;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(emailAddress) && !string.IsNullOrWhiteSpace(sender))
                        {
                            string emailSubject;
                            // Each division with a match sends its own message, so a ward that
                            // belongs to two such divisions produces two emails with the same
                            // body.
                            string messageBody = GetMailMessageBody(request, orderType, vistaSiteId, timeZoneInfo, currentAdmission, out emailSubject);
                            SendMail.Execute(sender, emailAddress, emailSubject, messageBody, ConfigurationManager.AppSettings["SmtpHost"], 25, null);
                        }
                    }
                }

                notifications = null;
            }
            finally
            {
                request = null;
                currentAdmission = null;
            }
        }

        /// <summary>
        /// Maps the order type to a module code and removes facilities whose module with that code
        /// has CurrentlyInUse "No". Types outside the switch, such as BED_SWITCH, leave the list
        /// untouched. Facilities with no cached modules are kept.
        /// </summary>
        private List<Facility> GetFacilitiesWithFlags(string orderType, string domainId, List<Facility> facilities)
        {
            List<Module> modules = new List<Module>();
            {
                List<Facility> excludedFacilities = new List<Facility>();
                string flagCode = null;
                // Example: TRSF_ORDER maps to TRSF_ORD, and ANTIC_DISCH_ORDER maps to ANTIC_DISCH.
                switch (orderType)
                {
                    case "ADM_ORDER":
                        flagCode = "ADM_ORD";
                        break;
                    case "DISCH_ORDER":
                        flagCode = "DISCH_ORD";
                        break;
                    case "TRSF_ORDER":
                        flagCode = "TRSF_ORD";
                        break;
                    case "ANTIC_DISCH_ORDER":
                        flagCode = "ANTIC_DISCH";
                        break;
                    case "DISCH_APP":
                        flagCode = "DISCH_APP";
                        break;
                }

                if (!string.IsNullOrEmpty(flagCode))
                {
                    foreach (var f in facilities)
                    {
                        if (this.modulesByFacility.ContainsKey(f.Id.extension))
                        {
                            modules = this.modulesByFacility[f.Id.extension];

                            if (modules.Where(a => a.Code.Equals(flagCode, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().CurrentlyInUse.code.Equals("No", StringComparison.InvariantCultureIgnoreCase))
                                excludedFacilities.Add(f);
                        }
                    }
                }

                // Exclusion compares id extensions ordinally and builds a new list; when nothing
                // is excluded, the same list instance that was passed in is returned.
                if (excludedFacilities != null && excludedFacilities.Count > 0)
                    return facilities.Where(a => !excludedFacilities.Select(b => b.Id.extension).Contains(a.Id.extension)).ToList();
            }

            return facilities;
        }

        /// <summary>
        /// Builds the subject and body for the given type. A type not matched by the switch gives
        /// an empty subject and an empty body.
        /// </summary>
        private static string GetMailMessageBody(Object request, string orderType, II vistaSiteId, TimeZoneInfo timeZoneInfo, AdmissionEvent admission, out string subject)
        {
            DateTime methodStart = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), methodStart);
            }

            try
            {
                var messageBody = string.Empty;
                var returnString = string.Empty;
                subject = string.Empty;

                OrderAction orderAction = null;
                // The four order cases share their arguments: a missing location or signer prints
                // empty, and a null signed or released time prints the current UTC time. Order
                // times are printed as stored.
                switch (orderType)
                {
                    case "ADM_ORDER":
                        orderAction = request as OrderAction;
                        subject = "NEW ADMISSION ORDER";
                        messageBody = "ORDER ID: {0}" + Environment.NewLine +
                                      "Location:{1}" + Environment.NewLine +
                                      "Date Ordered:{2}" + Environment.NewLine +
                                      "Signed:{3}" + Environment.NewLine +
                                      "Date Signed:{4}" + Environment.NewLine +
                                      "Date Released:{5}";

                        returnString = string.Format(messageBody,
                        orderAction.OrderId,
                        (orderAction.Order != null && orderAction.Order.HospitalLocation != null) ? orderAction.Order.HospitalLocation.Name : string.Empty,
                        orderAction.DateTimeOrdered.ToString("MM/dd/yy hh:mm"),
                        orderAction.SignedBy != null ? orderAction.SignedBy.Name : string.Empty,
                        (orderAction.DateTimeSigned == null ? DateTime.UtcNow : orderAction.DateTimeSigned.Value).ToString("MM/dd/yy hh:mm"),
                        (orderAction.ReleaseDateTime == null ? DateTime.UtcNow : orderAction.ReleaseDateTime.Value).ToString("MM/dd/yy hh:mm")
                        );
                        break;
                    case "DISCH_ORDER":
                        orderAction = request as OrderAction;
                        subject = "NEW DISCHARGE ORDER";
                        messageBody = "ORDER ID: {0}" + Environment.NewLine +
                                      "Location: {1}" + Environment.NewLine +
                                      "DT Ordered: {2}" + Environment.NewLine +
                                      "Signed: {3}" + Environment.NewLine +
                                      "DT Signed: {4}" + Environment.NewLine +
                                      "DT Released: {5}";
                        returnString = string.Format(messageBody,
                            orderAction.OrderId,
                            (orderAction.Order != null && orderAction.Order.HospitalLocation != null) ? orderAction.Order.HospitalLocation.Name : string.Empty,
                            orderAction.DateTimeOrdered.ToString("MM/dd/yy hh:mm"),
                            orderAction.SignedBy != null ? orderAction.SignedBy.Name : string.Empty,
                            (orderAction.DateTimeSigned == null ? DateTime.UtcNow : orderAction.DateTimeSigned.Value).ToString("MM/dd/yy hh:mm"),
                            (orderAction.ReleaseDateTime == null ? DateTime.UtcNow : orderAction.ReleaseDateTime.Value).ToString("MM/dd/yy hh:mm")
                            );
                        break;
                    case "TRSF_ORDER":
                        orderAction = request as OrderAction;
                        subject = "NEW TRANSFER ORDER";
                        messageBody = "ORDER ID: {0}" + Environment.NewLine +
                                      "Location: {1}" + Environment.NewLine +
                                      "DT Ordered: {2}" + Environment.NewLine +
                                      "Signed: {3}" + Environment.NewLine +
                                      "DT Signed: {4}" + Environment.NewLine +
                                      "DT Released: {5}";
                        returnString = string.Format(messageBody, orderAction.OrderId,
                        (orderAction.Order != null && orderAction.Order.HospitalLocation != null) ? orderAction.Order.HospitalLocation.Name : string.Empty,
                        orderAction.DateTimeOrdered.ToString("MM/dd/yy hh:mm"),
                        orderAction.SignedBy != null ? orderAction.SignedBy.Name : string.Empty,
                        (orderAction.DateTimeSigned == null ? DateTime.UtcNow : orderAction.DateTimeSigned.Value).ToString("MM/dd/yy hh:mm"),
                        (orderAction.ReleaseDateTime == null ? DateTime.UtcNow : orderAction.ReleaseDateTime.Value).ToString("MM/dd/yy hh:mm")
                        );
                        break;
                    case "ANTIC_DISCH_ORDER":
                        orderAction = request as OrderAction;
                        subject = "NEW ANTICIPATED DISCHARGE ORDER";
                        // The placeholders are reordered here, so the location name ({1}) prints
                        // last under the "Ward" label.
                        messageBody = "ORDER ID: {0}" + Environment.NewLine +
                                      "DT Ordered: {2}" + Environment.NewLine +
                                      "Signed: {3}" + Environment.NewLine +
                                      "DT Signed: {4}" + Environment.NewLine +
                                      "DT Released: {5}" + Environment.NewLine +
                                      "Ward: {1}";
                        returnString = string.Format(messageBody,
                            orderAction.OrderId,
                            (orderAction.Order != null && orderAction.Order.HospitalLocation != null) ? orderAction.Order.HospitalLocation.Name : string.Empty,
                            orderAction.DateTimeOrdered.ToString("MM/dd/yy hh:mm"),
                            orderAction.SignedBy != null ? orderAction.SignedBy.Name : string.Empty,
                        (orderAction.DateTimeSigned == null ? DateTime.UtcNow : orderAction.DateTimeSigned.Value).ToString("MM/dd/yy hh:mm"),
                        (orderAction.ReleaseDateTime == null ? DateTime.UtcNow : orderAction.ReleaseDateTime.Value).ToString("MM/dd/yy hh:mm")
                            );
                        break;
                    case "BED_SWITCH":
                        var bedSwitch = request as BMS.DataContracts.BedSwitch;
                        subject = "BED SWITCH";
                        // {2} is the old bed, so the old bed name prints first, then the new bed,
                        // then the ward.
                        messageBody = "Old Room Bed: {2}" + Environment.NewLine + "New Room Bed: {0}" + Environment.NewLine + "Ward: {1}";
                        var bed = EISFactory.InstanceWindows.GetBed(bedSwitch.BedId, vistaSiteId);
                        var oldBed = EISFactory.InstanceWindows.GetBed(bedSwitch.OldBedId, vistaSiteId);
                        var ward = EISFactory.InstanceWindows.GetWard(bedSwitch.WardId);
                        returnString = string.Format(messageBody,
                            bed != null ? bed.Name : string.Empty,
                            ward != null ? ward.Name : string.Empty,
                            oldBed != null ? oldBed.Name : string.Empty
                        );
                        break;
                    // Bed and ward come from the admission; with no admission both print empty.
                    case "DISCH_APP":
                        var patientAppointment = request as PatientAppointment;
                        subject = "NEW DISCHARGE APPOINTMENT ORDER";
                        messageBody = "Status: {0}" + Environment.NewLine +
                                      "Appt Date: {1}" + Environment.NewLine +
                                      "Clinic: {2}" + Environment.NewLine +
                                      "Room Bed: {3}" + Environment.NewLine +
                                      "Ward: {4}";

                        Bed currentBed = null;
                        Ward currentWard = null;
                        // Only the admission's bed and ward are looked up; the appointment itself
                        // supplies status, date and clinic.
                        if (admission != null)
                        {
                            currentBed = EISFactory.InstanceWindows.GetBed(admission.BedId, vistaSiteId);
                            currentWard = EISFactory.InstanceWindows.GetWard(admission.WardId);
                        }

                        returnString = string.Format(messageBody,
                            patientAppointment.CurrentStatus,
                            patientAppointment.AppointmentDateTime.ToString("MM/dd/yy hh:mm"),
                            patientAppointment.HospitalLocation != null ? patientAppointment.HospitalLocation.Name : string.Empty,
                            currentBed != null ? currentBed.Name : string.Empty,
                            currentWard != null ? currentWard.Name : string.Empty
                            );
                        break;
                }

                // Holds the formatted text of the matched case.
                return returnString;
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, methodStart);
                }
            }
        }
    }
}
