/*
 * Holds one open site's context for its writers. WriterManager.Open builds a CommonData from the
 * site, its time zone and a logger named after the site, and passes it to each writer through
 * InitData. The constructor makes the person, patient and bed-unavailable DALs once, then calls
 * every SetCacheFor method, so each cached DAL property is set from the start. A writer's
 * InitCache calls its SetCacheFor method again to swap in a new cached DAL, so later reads see
 * data written earlier in the session. Child writers made with initCache false keep the DAL
 * already in place.
 */
using System;
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using BMS.Utils;
using BMS.VistaWorker2.Writer.Implementation.Concrete.Dal;
using BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    /// <summary>
    /// What the writers of one open site share: the site, its logger and time zone, the manager
    /// that makes child writers, and the data access objects. Each SetCacheFor method puts a fresh
    /// cached DAL in place, which loads on its first read.
    /// </summary>
    public class CommonData
    {
        /// <summary>
        /// The logger and the owning manager come from WriterManager.Open. The manager is kept so
        /// writers can make child writers that share this same data.
        /// </summary>
        public CommonData(VistaSite site, TimeZoneInfo timeZone, BmsLogger logger, WriterManager writerManager)
        {
            Site = site;
            TimeZone = timeZone;
            Logger = logger;
            WriterManager = writerManager;
            // These three are not wrapped in a cache and are set only here, so they stay the same
            // object for the whole session.
            NewPersonDal = new NewPersonDal(site);
            PatientDal = new PatientDal(site);
            BedUnavailableDal = new BedUnavailableDal();
            SetCacheForHospitalLocation();
            SetCacheForWard();
            SetCacheForBed();
            SetCacheForSpecialty();
            SetCacheForTreatingSpecialty();
            SetCacheForTypeOfMovement();
            SetCacheForMedicalCenterDivision();
            SetCacheForOrderableItem();
        }

        /// <summary>
        /// All setters are private, so site, zone, logger and manager are fixed once the
        /// constructor has run.
        /// </summary>
        public VistaSite Site { get; private set; }
        public TimeZoneInfo TimeZone { get; private set; }
        public BmsLogger Logger { get; private set; }
        public WriterManager WriterManager { get; private set; }

        /// <summary>
        /// Only the SetCacheFor methods below reassign the cached DAL properties. A writer that
        /// reads a property on each access gets whichever cache was put in place most recently.
        /// </summary>
        public IEntityDal<Person> NewPersonDal { get; private set; }
        public IEntityDal<Patient> PatientDal { get; private set; }
        public BedUnavailableDal BedUnavailableDal { get; private set; }
        public IEntityDal<HospitalLocation> HospitalLocationDal { get; private set; }
        public IEntityDal<Ward> WardDal { get; private set; }
        public IEntityDal<Bed> BedDal { get; private set; }
        public IEntityDal<CD> SpecialtyDal { get; private set; }
        public IEntityDal<CD> TreatingSpecialtyDal { get; private set; }
        public IEntityDal<CD> TypeOfMovementDal { get; private set; }
        public IEntityDal<CD> MedicalCenterDivisionDal { get; private set; }
        public IEntityDal<CD> OrderableItemDal { get; private set; }

        public void SetCacheForHospitalLocation()
        {
            HospitalLocationDal = new HospitalLocationCachedDal(new HospitalLocationDal(Site));
        }

        public void SetCacheForWard()
        {
            WardDal = new WardCachedDal(new WardDal(Site));
        }

        public void SetCacheForBed()
        {
            BedDal = new BedCachedDal(new BedDal(Site));
        }

        public void SetCacheForSpecialty()
        {
            // Unlike the four vocabularies below, specialty goes through GlobalEvsCachedDal rather
            // than SiteEvsCachedDal. SiteEvsCachedDal keeps only codes prefixed with this site's
            // code.
            SpecialtyDal = new GlobalEvsCachedDal(new GlobalEvsDal(Site, Vocabulary.BM_SPECIALTY.ToString()));
        }

        public void SetCacheForTreatingSpecialty()
        {
            // Each site vocabulary reads through a GlobalEvsDal and differs only in the vocabulary
            // name, the enum member's name from ToString. SiteEvsCachedDal takes its
            // CodeSystemName from that DAL.
            TreatingSpecialtyDal = new SiteEvsCachedDal(new GlobalEvsDal(Site, Vocabulary.BM_FACILITY_TREATING_SPECIALTY.ToString()));
        }

        public void SetCacheForTypeOfMovement()
        {
            TypeOfMovementDal = new SiteEvsCachedDal(new GlobalEvsDal(Site, Vocabulary.BM_FACILITY_MOVEMENT_TYPE.ToString()));
        }

        public void SetCacheForMedicalCenterDivision()
        {
            MedicalCenterDivisionDal = new SiteEvsCachedDal(new GlobalEvsDal(Site, Vocabulary.BM_MEDICAL_CENTER_DIVISION.ToString()));
        }

        public void SetCacheForOrderableItem()
        {
            OrderableItemDal = new SiteEvsCachedDal(new GlobalEvsDal(Site, Vocabulary.BM_ORDERABLE_ITEM.ToString()));
        }
    }
}
