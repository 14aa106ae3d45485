using System;
using System.Collections.Generic;
using BMS.ServicesWrapper.Security;
using BMS.Utils;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation
{
    /// <summary>
    /// Holds one open site and makes its writers from the types registered through Add.
    /// </summary>
    public class WriterManager : IWriterManager
    {
        private static readonly Dictionary<Type, Func<object>> writers = new Dictionary<Type, Func<object>>();

        private CommonData data;

        /// <summary>
        /// Registers writer T as the handler for site entity type V.
        /// </summary>
        public static void Add<T, V>() where T : BaseEntityWriter<V>, new()
        {
            writers[typeof(V)] = () => new T();
        }

        public VistASite Site { get; private set; }

        public Concrete.WF.Utils UtilsInstance { get; private set; }

        public void Open(VistASite site)
        {
            var domain = SecurityFactory.InstanceWindows.GetCurrentDomain();
            var vistaSite = new Facade.Data.VistaSite { Id = new II(domain, site.Id), Code = site.Code, Name = site.Name };
            data = new CommonData(vistaSite, site.TimeZone, new BmsLogger(site.Name), this);
            UtilsInstance = new Concrete.WF.Utils();
            Site = site;
        }

        public void Close()
        {
            data = null;
            UtilsInstance = null;
            Site = null;
        }

        public IEntityWriter<T> MakeEntityWriter<T>()
        {
            return MakeEntityWriter<T>(true);
        }

        /// <summary>
        /// Child writers made for related records pass false, so they read the caches the
        /// session already holds.
        /// </summary>
        public IEntityWriter<T> MakeEntityWriter<T>(bool initCache)
        {
            var writer = (BaseEntityWriter<T>)writers[typeof(T)]();
            writer.InitData(data, UtilsInstance);
            if (initCache) writer.InitCache();
            return writer;
        }
    }
}
