/*
 * Builds the ward cache by loading every ward for the current VistA site from EIS and keying each
 * one by its Ien.
 */
using System.Collections.Generic;
using System.Linq;
using BMS.Facade.Data;
using BMS.Utils;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached
{
    public class WardCachedDal : BaseCachedDal<BMS.Facade.Data.Ward>
    {
        public WardCachedDal(IEntityDal<BMS.Facade.Data.Ward> dal) : base(dal) { }
        protected override System.Collections.Generic.Dictionary<string, BMS.Facade.Data.Ward> InitCache()
        {
            // ToDictionary throws if two wards share an Ien, so the cache is never built in that
            // case.
            return EIS.GetWardsByVistaSiteId(Site.Id).ToDictionary(s => s.Ien, s => s);
        }
    }
}
