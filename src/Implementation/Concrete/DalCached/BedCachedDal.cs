/*
 * Cached bed access that preloads every bed of the site, keyed by IEN.
 */
using System.Collections.Generic;
using BMS.Facade.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached
{
	public class BedCachedDal : BaseCachedDal<Bed>
	{
		public BedCachedDal(IEntityDal<Bed> dal)
			: base(dal)
		{
		}

		protected override Dictionary<string, Bed> InitCache()
		{
			var result = new Dictionary<string, Bed>();
			var beds = EIS.GetBedsByVista(Site.Id);
			// If the service returns null, the cache starts empty.
			if (beds != null)
			{
				foreach (var bed in beds)
				{
					// A repeated IEN overwrites the earlier bed.
					result[bed.Ien] = bed;
				}
			}
			return result;
		}
	}
}
