// ReSharper disable CheckNamespace

using HospitalLocation = BMS.VistaIntegration.Data.HospitalLocation;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EIS
{
    /// <summary>
    /// Writes hospital locations (clinics and other places orders and appointments name).
    /// </summary>
    class HospitalLocationWriter : BaseEisWriter<HospitalLocation, Facade.Data.HospitalLocation>
    {
        /// <summary>
        /// Replaces the shared hospital-location cache, so lookups in this writer reload and see
        /// locations written earlier in the session.
        /// </summary>
        public override void InitCache()
        {
            this.Data.SetCacheForHospitalLocation();
        }

        /// <summary>
        /// Copies only IEN, name and the writer's site; nothing else of the VistA record is kept.
        /// </summary>
        protected override void TranslateFromVistaToBMS(HospitalLocation entity, Facade.Data.HospitalLocation bmsEntity)
        {
            bmsEntity.Ien = entity.IEN;
            bmsEntity.Name = entity.Name;
            bmsEntity.VistaSite = this.VistaSite;
        }

        /// <summary>
        /// Only the name is compared, so a record whose name is unchanged counts as equal.
        /// </summary>
        protected override bool AreFieldsEqual(HospitalLocation entity, Facade.Data.HospitalLocation bmsEntity)
        {
            return entity.Name == bmsEntity.Name;
        }

        /// <summary>
        /// Read from Data on every access, so after InitCache this returns the new cache.
        /// </summary>
        protected override IEntityDal<Facade.Data.HospitalLocation> Dal
        {
            get { return Data.HospitalLocationDal; }
        }
    }
}
