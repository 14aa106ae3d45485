// ReSharper disable CheckNamespace

using BMS.Facade.Data;
using BMS.VistaIntegration.Data;
using HL7DataTypes = InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EIS
{
    /// <summary>
    /// Writes VistA ward locations as BMS wards. The ward's specialty is upserted through its own
    /// writer during translation, so the ward refers to the stored coded specialty.
    /// </summary>
    class WardLocationWriter : BaseEisWriter<WardLocation, Ward>
    {
        #region Implementation of BaseEntityWriter<WardLocation>

        public override void InitCache()
        {
            this.Data.SetCacheForWard();
            this.Data.SetCacheForSpecialty();
        }

        protected override void TranslateFromVistaToBMS(WardLocation entity, Ward bmsEntity)
        {
            bmsEntity.Ien = entity.IEN;
            bmsEntity.Name = entity.Name;
            bmsEntity.Specialty = InsertIfNullOrUpdateIfDirty<Specialty, HL7DataTypes.CD>(entity.Specialty);
            bmsEntity.VistaSite = this.VistaSite;
            bmsEntity.IsCurrentlyOOS = entity.IsCurrentlyOutOfService;
        }

        /// <summary>
        /// SpecialtyId is compared with the stored specialty's code; a ward without a specialty
        /// compares against null.
        /// </summary>
        protected override bool AreFieldsEqual(WardLocation entity, Ward bmsEntity)
        {
            return entity.Name == bmsEntity.Name &&
                   entity.SpecialtyId == GetIen(bmsEntity.Specialty) &&
                   entity.IsCurrentlyOutOfService == bmsEntity.IsCurrentlyOOS;
        }

        /// <summary>
        /// Null-safe, so a ward without a specialty does not throw during comparison.
        /// </summary>
        private static string GetIen(HL7DataTypes.CD specialty)
        {
            if (specialty == null) return null;
            return specialty.code;
        }

        protected override IEntityDal<Ward> Dal
        {
            get
            {
                return Data.WardDal;
            }
        }

        #endregion
    }
}
