// Stand-in for the databases behind the bed-management services: one in-memory store that every
// stand-in service reads and writes, so what one service writes another reads. The example and
// the tests seed it (facilities, divisions, modules, settings, notifications, codes) and read it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using InfoWorld.EVS.CTSMAPI;
using InfoWorld.HL7.ITS;
using DC = BMS.DataContracts;

namespace BMS.ServicesWrapper
{
    public static class Store
    {
        public static readonly object Lock = new object();

        // EIS
        public static readonly List<Facility> Facilities = new List<Facility>();
        public static readonly List<Division> Divisions = new List<Division>();
        public static readonly List<Person> People = new List<Person>();
        public static readonly List<Facade.Data.HospitalLocation> HospitalLocations = new List<Facade.Data.HospitalLocation>();
        public static readonly List<Patient> Patients = new List<Patient>();
        public static readonly List<Ward> Wards = new List<Ward>();
        public static readonly List<Bed> Beds = new List<Bed>();

        // EVS: codes by vocabulary name
        public static readonly Dictionary<string, List<CDWithProperties>> Codes = new Dictionary<string, List<CDWithProperties>>(StringComparer.InvariantCultureIgnoreCase);

        // Configuration, by facility id extension
        public static readonly Dictionary<string, FacilitySettings> Settings = new Dictionary<string, FacilitySettings>();
        public static readonly Dictionary<string, List<Module>> Modules = new Dictionary<string, List<Module>>();
        public static readonly Dictionary<string, List<EMSNotification>> EMSNotifications = new Dictionary<string, List<EMSNotification>>();
        public static readonly List<KeyValuePair<Division, EventNotification>> EventNotifications = new List<KeyValuePair<Division, EventNotification>>();

        // Bed-manager operations and workflow
        public static readonly List<KeyValuePair<string, DC.VistaIntegrationLog>> IntegrationLogs = new List<KeyValuePair<string, DC.VistaIntegrationLog>>();
        public static readonly List<DC.AdmissionEvent> Admissions = new List<DC.AdmissionEvent>();
        public static readonly List<DC.MovementEvent> Movements = new List<DC.MovementEvent>();
        public static readonly List<DC.SpecialtyTransfer> SpecialtyTransfers = new List<DC.SpecialtyTransfer>();
        public static readonly List<DC.DischargeEvent> Discharges = new List<DC.DischargeEvent>();
        public static readonly List<DC.ScheduledAdmission> ScheduledAdmissions = new List<DC.ScheduledAdmission>();
        public static readonly List<DC.BedCleaningOperation> BedCleaningOperations = new List<DC.BedCleaningOperation>();
        public static readonly List<DC.BedUnavailable> BedUnavailables = new List<DC.BedUnavailable>();
        public static readonly List<DC.WaitingListItem> WaitingListItems = new List<DC.WaitingListItem>();
        public static readonly Dictionary<Guid, List<string>> IconAssociations = new Dictionary<Guid, List<string>>();

        static Store()
        {
            Reset();
        }

        /// <summary>Empties every collection and puts back the national codes the services start with.</summary>
        public static void Reset()
        {
            lock (Lock)
            {
                foreach (var field in typeof(Store).GetFields().Select(f => f.GetValue(null)).OfType<System.Collections.IDictionary>()) field.Clear();
                foreach (var field in typeof(Store).GetFields().Select(f => f.GetValue(null)).OfType<System.Collections.IList>()) field.Clear();
                AddCodes(Vocabulary.PatientSex, "M", "F", "UNK");
                AddCodes(Vocabulary.Position, "OOS");
                AddCodes(Vocabulary.ManualCleanRequest, "Yes", "No");
                AddCodes(Vocabulary.BedTerminalCleanRequest, "Yes", "No");
                AddCodes(Vocabulary.WaitingAreaType, "NATIONAL_SCHEDULED_ADMISSIONS");
                AddCodes(Vocabulary.OutOfServiceReason, "NATIONAL_OUT_OF_SERVICE");
                Codes[Vocabulary.OutOfServiceReason.ToString()][0].Properties.Add(new ConceptProperty { PropertyName = new ST { text = "Type" }, PropertyValue = new ST { text = "OOS" } });
            }
        }

        private static void AddCodes(Vocabulary vocabulary, params string[] codes)
        {
            foreach (var code in codes)
                AddCode(new CDWithProperties { code = code, codeSystemName = vocabulary.ToString(), displayName = code });
        }

        public static void AddCode(CDWithProperties code)
        {
            lock (Lock)
            {
                if (!Codes.ContainsKey(code.codeSystemName)) Codes[code.codeSystemName] = new List<CDWithProperties>();
                Codes[code.codeSystemName].Add(code);
            }
        }

        /// <summary>The domain new ids are made in, as the security service names it.</summary>
        public static string Domain
        {
            get { return Environment.UserDomainName; }
        }

        /// <summary>A copy, as a service across the wire hands out.</summary>
        public static T Copy<T>(T entity)
        {
            return entity == null ? default(T) : JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(entity));
        }

        public static bool Same(II first, II second)
        {
            return first != null && second != null &&
                string.Equals(first.extension, second.extension, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(first.root, second.root, StringComparison.InvariantCultureIgnoreCase);
        }

        private static II IdOf(object entity)
        {
            return (II)entity.GetType().GetProperty("Id").GetValue(entity);
        }

        /// <summary>Gives the record a new id when it has none and stores a copy of it.</summary>
        public static II Insert<T>(List<T> list, T entity)
        {
            lock (Lock)
            {
                var id = IdOf(entity);
                if (id == null || id.extension == null)
                    entity.GetType().GetProperty("Id").SetValue(entity, new II(id == null ? Domain : id.root, Guid.NewGuid().ToString()));
                list.Add(Copy(entity));
                return Copy(IdOf(entity));
            }
        }

        public static void Update<T>(List<T> list, T entity)
        {
            lock (Lock)
            {
                var index = list.FindIndex(e => Same(IdOf(e), IdOf(entity)));
                if (index < 0) throw new InvalidOperationException("No record with this id to update.");
                list[index] = Copy(entity);
            }
        }

        public static void Delete<T>(List<T> list, II id)
        {
            lock (Lock) list.RemoveAll(e => Same(IdOf(e), id));
        }

        public static List<T> Find<T>(IEnumerable<T> list, Func<T, bool> match)
        {
            lock (Lock) return list.Where(match).Select(Copy).ToList();
        }

        public static T FindOne<T>(IEnumerable<T> list, Func<T, bool> match)
        {
            return Find(list, match).FirstOrDefault();
        }
    }
}
