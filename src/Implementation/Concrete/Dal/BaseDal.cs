/*
 * Base for data-access classes that read and write a BMS entity T on behalf of a VistA entity. It
 * keeps the site given at construction, and subclasses supply Get, Add, Delete and Update.
 */
using BMS.Facade.Data;
using BMS.ServicesWrapper.EIS;
using System.ServiceModel;
using BMS.VistaWorker2.Writer.Exceptions;
using BMS.Facade;
using BMS.ServicesWrapper;
using BMS.ServicesWrapper.EVS;
using BMS.VistaIntegration.Data;
using HL7DataTypes = InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
    public abstract class BaseDal<T> : IEntityDal<T> where T : class
    {
        public VistaSite Site { get; private set; }

        /// <summary>
        /// Static, so every DAL shares them. The instance is fetched from the factory on each
        /// access.
        /// </summary>
        public static IEISWrapper EIS { get { return EISFactory.InstanceWindows; } }
        public static IEVSWrapper EVS { get { return EVSFactory.InstanceWindows; } }

        #region Implementation of IEntityDal<T>

        public abstract T Get(IEntity vistaEntity);
        public abstract void Add(IEntity vistaEntity, T entity);
        public abstract void Delete(IEntity vistaEntity, T entity);
        public abstract void Update(IEntity vistaEntity, T entity);

        public BaseDal(VistaSite site)
        {
            Site = site;
        }

        #endregion
    }
}
