// ReSharper disable CheckNamespace

using System.Collections.Generic;
using System.Linq;
using BMS.Facade.Data;
using BMS.ServicesWrapper.EIS;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Exceptions;
using System;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EIS
{
    /// <summary>
    /// Writes VistA room beds as BMS beds. The ward list is resolved by upserting each ward through
    /// the registered ward writer, and bed unavailability is written by BedUnavailableWriter next
    /// to the bed itself. Fields carry results from one step to the next, so an operation relies on
    /// the base order: GetBmsEntity, then AreFieldsEqual, then translate and write.
    /// </summary>
    class RoomBedWriter : BaseEisWriter<RoomBed, Bed>
    {
        /// <summary>
        /// Both flags are set by AreFieldsEqual and read by UpdateBmsEntity, so only the changed
        /// part is written.
        /// </summary>
        private bool entityHasChanged;
        private bool bedUnavailableHasChanged;
        /// <summary>
        /// Set in GetBmsEntity. Read by TranslateFromVistaToBMS and by EqualWardsWhichCanAssign,
        /// which replaces it with a sorted copy.
        /// </summary>
        private List<Ward> entityWards;

        /// <summary>
        /// True when WardsWhichCanAssign is null or has no items.
        /// </summary>
        private bool EmptyWards(RoomBed bed)
        {
            if (bed.WardsWhichCanAssign != null && bed.WardsWhichCanAssign.Count > 0) return false;
            return true;
        }

        protected override Bed GetBmsEntity(RoomBed entity)
        {
            var bmsEntity = base.GetBmsEntity(entity);

            // Only a new bed without wards is rejected. The message "Bed <name> has no wards" is
            // one that BaseEntityWriter logs as information and swallows. An existing bed with no
            // wards goes on, so its ward list can be compared and cleared.
            if (EmptyWards(entity) && bmsEntity == null)
            {
                throw new WriterException(entity, String.Format("Bed {0} has no wards", entity.Name));
            }
            entityWards = GetWardsWhichCanAssign(entity);

            return bmsEntity;
        }

        /// <summary>
        /// A null WardsWhichCanAssign gives an empty list. Otherwise each item of entity.Wards is
        /// upserted through its writer and the stored BMS wards are returned, so the wards are
        /// written even when the bed itself turns out unchanged.
        /// </summary>
        private List<Ward> GetWardsWhichCanAssign(RoomBed entity)
        {
            if (entity.WardsWhichCanAssign == null) return new List<Ward>();
            var wards = entity.Wards
                .Select(ward => InsertIfNullOrUpdateIfDirty<WardLocation, Ward>(ward)).ToList();
            return wards;
        }


        #region Implementation of BaseEntityWriter<RoomBed>

        public override void InitCache()
        {
            this.Data.SetCacheForWard();
            this.Data.SetCacheForBed();
            this.Data.SetCacheForHospitalLocation();
            this.Data.SetCacheForSpecialty();
        }

        protected override void TranslateFromVistaToBMS(RoomBed entity, Bed bmsEntity)
        {
            bmsEntity.WardList = this.entityWards;
            bmsEntity.Ien = entity.IEN;
            bmsEntity.Name = entity.Name;
            bmsEntity.IsBedHold = GetIsBedHold(entity);
            bmsEntity.VistaSite = this.VistaSite;
        }

        /// <summary>
        /// Example: "" or "0" gives false, "1234" gives true.
        /// </summary>
        private static bool GetIsBedHold(RoomBed entity)
        {
            return ! string.IsNullOrEmpty(entity.BedHoldPatientIen) && entity.BedHoldPatientIen != "0";
        }

        /// <summary>
        /// Order-independent comparison by Id.extension, ignoring case. If exactly one side is
        /// empty the result is false; if both are empty it is true. Different counts give false.
        /// Otherwise both lists are sorted and compared pair by pair, e.g. {B,a} against {A,b} is
        /// equal.
        /// </summary>
        private bool EqualWardsWhichCanAssign(RoomBed entity, IList<Ward> wards)
        {
            var vistaWardsIsEmpty = entity.WardsWhichCanAssign == null ||
                                    entity.WardsWhichCanAssign.Count == 0;

            var bmsWardsIsEmpty = wards == null || wards.Count == 0;

            if (bmsWardsIsEmpty ^ vistaWardsIsEmpty) return false;

            if (vistaWardsIsEmpty) return true;

            if (entityWards.Count != wards.Count) return false;

            entityWards = entityWards.OrderBy(a => a.Id.extension).ToList();
            wards = wards.OrderBy(a => a.Id.extension).ToList();

            for (int i = 0; i < entityWards.Count; i++)
            {
                if (string.Compare(entityWards[i].Id.extension, wards[i].Id.extension, true) != 0) return false;
            }

            return true;
        }

        private bool GetEntityHasChanged(RoomBed entity, Bed bmsEntity)
        {
            return
                (entity.Name != bmsEntity.Name) ||
                (GetIsBedHold(entity) != bmsEntity.IsBedHold) ||
                (!EqualWardsWhichCanAssign(entity, bmsEntity.WardList));
        }

        /// <summary>
        /// Computes both change flags before answering, because UpdateBmsEntity needs them
        /// afterwards.
        /// </summary>
        protected override bool AreFieldsEqual(RoomBed entity, Bed bmsEntity)
        {
            var bedUnavailableWriter = new BedUnavailableWriter();
            entityHasChanged = GetEntityHasChanged(entity, bmsEntity);
            bedUnavailableHasChanged = bedUnavailableWriter.GetBedUnavailableHasChanged(Data, entity, bmsEntity);

            return !entityHasChanged && !bedUnavailableHasChanged;
        }

        /// <summary>
        /// A new bed always gets its unavailability written, after the bed exists.
        /// </summary>
        protected override void InsertBmsEntity(RoomBed vistaEntity, Bed bmsEntity)
        {
            base.InsertBmsEntity(vistaEntity, bmsEntity);

            var bedUnavailableWriter = new BedUnavailableWriter();
            bedUnavailableWriter.ChangeBedUnavailable(Data, vistaEntity, bmsEntity);
        }

        /// <summary>
        /// Only the parts flagged by AreFieldsEqual are written. When just the unavailability
        /// changed, the bed record itself is not updated.
        /// </summary>
        protected override void UpdateBmsEntity(RoomBed vistaEntity, Bed bmsEntity)
        {
            if(entityHasChanged)
            {
                base.UpdateBmsEntity(vistaEntity, bmsEntity);
            }

            if(bedUnavailableHasChanged)
            {
                var bedUnavailableWriter = new BedUnavailableWriter();
                bedUnavailableWriter.ChangeBedUnavailable(Data, vistaEntity, bmsEntity);
            }
        }

        protected override IEntityDal<Bed> Dal
        {
            get { return this.Data.BedDal; }
        }

        #endregion
    }
}
