// ReSharper disable CheckNamespace

using BMS.ServicesWrapper;
using BMS.Utils;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Exceptions;


namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    /// <summary>
    /// Keeps BMS entities of type B in step with VistA entities of type T through Dal: look up the
    /// stored entity, run LoadData, compare, then either translate onto it and update, or build a
    /// new B, translate and insert.
    /// </summary>
    public abstract class BaseEisWriter<T, B> : BaseEntityWriter<T> where T : class, IEntity where B : class, new()
    {
        protected abstract IEntityDal<B> Dal { get; }

        /// <summary>
        /// Writes the VistA values onto bmsEntity in place. It is used both for a fresh B in
        /// MakeNewEntity and for an already stored B in UpdateEntity.
        /// </summary>
        protected abstract void TranslateFromVistaToBMS(T entity, B bmsEntity);

        /// <summary>
        /// Returning true means nothing is written.
        /// </summary>
        protected abstract bool AreFieldsEqual(T entity, B bmsEntity);

        #region Write to database

        protected virtual B GetBmsEntity(T entity)
        {
            return this.Dal.Get(entity);
        }

        protected virtual void InsertBmsEntity(T vistaEntity, B bmsEntity)
        {
            Dal.Add(vistaEntity, bmsEntity);
        }

        protected virtual void UpdateBmsEntity(T vistaEntity, B bmsEntity)
        {
            Dal.Update(vistaEntity, bmsEntity);
        }

        protected virtual void DeleteBmsEntity(T vistaEntity, B bmsEntity)
        {
            Dal.Delete(vistaEntity, bmsEntity);
        }

        #endregion

        /// <summary>
        /// An insert is handled as an upsert: if the entity is already stored, it is compared and
        /// updated rather than added twice.
        /// </summary>
        protected override void OnInsert(T entity)
        {
            OnUpdate(entity);
        }

        /// <summary>
        /// Lets a caller that already holds the stored entity skip the Dal lookup. LoadData still
        /// runs first, so the comparison sees the loaded data.
        /// </summary>
        public bool UpdateOldEntity(T entity, B bmsEntity)
        {
            LoadData(entity);
            return UpdateEntity(entity, bmsEntity);
        }

        private bool UpdateEntity(T entity, B bmsEntity)
        {
            // The comparison has to come before the translation, because TranslateFromVistaToBMS
            // overwrites bmsEntity and the two would then always look equal.
            var areEqual = AreFieldsEqual(entity, bmsEntity);
            if (areEqual) return false;

            TranslateFromVistaToBMS(entity, bmsEntity);
            UpdateBmsEntity(entity, bmsEntity);
            Logger.LogFormat(BmsLogger.Level.Debug, "Update {0} with success", entity);
            return true;
        }

        /// <summary>
        /// Hook that does nothing by default. It runs after the lookup and before any compare or
        /// translate.
        /// </summary>
        protected virtual void LoadData(T entity) { }
        
        protected B MakeNewEntity(T entity)
        {
            var bmsEntity = new B();
            TranslateFromVistaToBMS(entity, bmsEntity);
            InsertBmsEntity(entity, bmsEntity);
            Logger.LogFormat(BmsLogger.Level.Debug, "Insert {0} with success", entity);
            return bmsEntity;
        }

        /// <summary>
        /// Returns the stored or newly inserted B in both cases, which is what
        /// InsertIfNullOrUpdateIfDirty hands back to nested writers. Whether an update was actually
        /// written is discarded here.
        /// </summary>
        public B InsertOrUpdate(T entity)
        {
            var bmsEntity = GetBmsEntity(entity);
            LoadData(entity);

            bool bmsEntityExists = bmsEntity != null;
            if (bmsEntityExists)
            {
                UpdateEntity(entity, bmsEntity);
            }
            else
            {
                bmsEntity = MakeNewEntity(entity);
            }
            return bmsEntity;
        }

        /// <summary>
        /// Returns false only when the entity already exists and AreFieldsEqual reports no change;
        /// an insert or a written update returns true.
        /// </summary>
        protected override bool OnUpdate(T entity)
        {
            var bmsEntity = GetBmsEntity(entity);
            LoadData(entity);

            bool bmsEntityExists = bmsEntity != null;
            if (bmsEntityExists)
            {
                return UpdateEntity(entity, bmsEntity);
            }
            MakeNewEntity(entity);
            return true;
        }

        /// <summary>
        /// A missing BMS entity is only logged at debug level, so deleting something never written
        /// is not an error.
        /// </summary>
        protected override void OnDelete(T entity)
        {
            var bmsEntity = GetBmsEntity(entity);

            if (bmsEntity != null)
            {
                DeleteBmsEntity(entity, bmsEntity);
                Logger.LogFormat(BmsLogger.Level.Debug, "Delete {0} with success", entity);
            }
            else
            {
                Logger.LogFormat(BmsLogger.Level.Debug, "{0} not found for delete ", entity);
            }
        }
    }
}
