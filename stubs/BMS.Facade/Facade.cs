// Stand-in for the bed-management facade: the configuration interface (facility settings, modules,
// notifications, read from the in-memory Store) and the operations translator.
using System.Collections.Generic;
using System.Linq;
using BMS.Facade.Data;
using BMS.ServicesWrapper;
using InfoWorld.HL7.ITS;
using DC = BMS.DataContracts;

namespace BMS.Facade
{
    public static class FacadeManager
    {
        private static readonly ConfigurationOperations configuration = new ConfigurationOperations();

        public static ConfigurationOperations ConfigurationInterface { get { return configuration; } }
    }

    public class ConfigurationOperations
    {
        private static List<T> ForFacility<T>(Dictionary<string, List<T>> byFacility, II facilityId)
        {
            lock (Store.Lock) return byFacility.TryGetValue(facilityId.extension, out var list) ? Store.Copy(list) : new List<T>();
        }

        public FacilitySettings GetFacilitySettings(II facilityId)
        {
            lock (Store.Lock) return Store.Settings.TryGetValue(facilityId.extension, out var settings) ? Store.Copy(settings) : null;
        }

        public List<Module> GetModules(string domain, II facilityId) { return ForFacility(Store.Modules, facilityId); }

        public List<EMSNotification> GetEMSNotifications(string domain, II facilityId) { return ForFacility(Store.EMSNotifications, facilityId); }

        /// <summary>The event notifications set for the named division of the facility.</summary>
        public List<EventNotification> GetEventNotification(string divisionName, string domain, II facilityId)
        {
            return Store.Find(Store.EventNotifications, n => n.Key.Name == divisionName && Store.Same(n.Key.Facility.Id, facilityId)).Select(n => n.Value).ToList();
        }
    }
}

namespace BMS.Facade.Translators
{
    public static class BMOperationsTranslator
    {
        public static BedUnavailable ToFacadeContract(DC.BedUnavailable bedUnavailable)
        {
            if (bedUnavailable == null) return null;
            return new BedUnavailable
            {
                Id = bedUnavailable.Id,
                Bed = new Place { Id = bedUnavailable.BedId },
                Reason = bedUnavailable.Reason,
                Type = bedUnavailable.Type,
                OutOfServiceVistA = bedUnavailable.IsUnavailableFromVistA,
                CreationDate = bedUnavailable.CreationDate,
                CanceledDate = bedUnavailable.CanceledDate
            };
        }

        public static WaitingListItem ToFacadeContract(DC.WaitingListItem item, Facility facility, Patient patient, Bed requestedBed)
        {
            return new WaitingListItem
            {
                Id = item.Id,
                Facility = facility,
                Patient = patient,
                PatientId = item.PatientId,
                RequestedBed = requestedBed,
                WaitingArea = item.WaitingArea,
                Problem = item.Problem,
                TypeOfBedWard = item.TypeOfBedWard,
                RequestedBedDate = item.RequestedBedDate,
                CreationDate = item.CreationDate,
                RequestedDate = item.RequestedDate,
                RemovedDate = item.RemovedDate,
                LastEditBy = item.LastEditBy
            };
        }
    }
}
