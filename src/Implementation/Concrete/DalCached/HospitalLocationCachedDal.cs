using System.Linq;
using BMS.Facade.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached
{
    /// <summary>
    /// Caches hospital locations for the current site, keyed by IEN.
    /// </summary>
    public class HospitalLocationCachedDal : BaseCachedDal<HospitalLocation>
    {
        public HospitalLocationCachedDal(IEntityDal<HospitalLocation> dal) : base(dal) { }
        protected override System.Collections.Generic.Dictionary<string, HospitalLocation> InitCache()
        {
            return EIS.GetHospitalLocations(Site.Id).ToDictionary(s => s.Ien, s => s);
        }
    }
}
