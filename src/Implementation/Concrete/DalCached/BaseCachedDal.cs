/*
 * Wraps an IEntityDal with a lookup of entities keyed by Vista IEN. The lookup is built by the
 * subclass's InitCache on the first Get or Values call. Writes always go to the wrapped DAL first,
 * and then to the lookup only if it has already been loaded.
 */
using System.Collections.Generic;
using BMS.ServicesWrapper.EIS;
using BMS.ServicesWrapper.EVS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached
{
    using Vista = BMS.VistaIntegration.Data;
    using WF = BMS.Facade.Data;

    public abstract class BaseCachedDal<T>:IEntityDal<T> where T:class
    {
        /// <summary>
        /// Null until first read; once loaded, it must stay in step with Add and Delete.
        /// </summary>
        private Dictionary<string, T> cache;

        protected abstract Dictionary<string, T> InitCache();

        public IEntityDal<T> Dal { get; private set; }

        #region Constructors

        public BaseCachedDal(IEntityDal<T> dal)
        {
            Dal = dal;
        }   
        
        #endregion

        #region IEntityDal<T> Members

        public WF.VistaSite Site
        {
            get { return Dal.Site; }
        }

        public IEnumerable<T> Values
        {
            get 
            {
                if (cache == null)
                {
                    cache = InitCache();
                }
                return cache.Values; 
            }
        }

        /// <summary>
        /// Returns default(T), which is null for this class constraint, when the IEN is not cached;
        /// callers read that as "not stored yet".
        /// </summary>
        private T TryGet(string ien)
        {
            T result;
            cache.TryGetValue(ien, out result);
            return result;
        }

        public virtual T Get(Vista.IEntity entity)
        {
            if (cache == null)
            {
                cache = InitCache();
            }

            return TryGet(entity.IEN);
        }

        public void Add(Vista.IEntity vistaEntity, T entity)
        {
            Dal.Add(vistaEntity, entity);
            if (cache != null)
            {
                // Dictionary.Add throws if the IEN is already cached, so each IEN may be added
                // only once.
                cache.Add(vistaEntity.IEN, entity);
            }
        }

        public void Delete(Vista.IEntity vistaEntity, T entity)
        {
            Dal.Delete(vistaEntity, entity);
            if (cache != null)
            {
                // Dictionary.Remove returns false for a missing IEN rather than throwing.
                cache.Remove(vistaEntity.IEN);
            }
        }

        /// <summary>
        /// Updates do not touch the lookup; the cached entry for this IEN is left as it was.
        /// </summary>
        public void Update(Vista.IEntity vistaEntity, T entity)
        {
            Dal.Update(vistaEntity, entity);
        }
        #endregion
        
        public static IEISWrapper EIS { get { return EISFactory.InstanceWindows; } }
        public static IEVSWrapper EVS { get { return EVSFactory.InstanceWindows; } }
    }
}
