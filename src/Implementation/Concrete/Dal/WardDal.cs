/*
 * Reads and writes EIS wards for one site. Get searches the site's ward list by IEN, and the other
 * three methods hand the ward or its id straight to EIS.
 */
using System.Linq;
using BMS.Facade.Data;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
	public class WardDal : BaseDal<Ward>
	{
		public WardDal(VistaSite site)
			: base(site)
		{
		}

		public override Ward Get(IEntity vistaEntity)
		{
			// Gives null when no ward of this site has the IEN, and the first one when several do.
			return EIS.GetWardsByVistaSiteId(Site.Id).FirstOrDefault(w => w.Ien == vistaEntity.IEN);
		}

		public override void Add(IEntity vistaEntity, Ward entity)
		{
			EIS.InsertWard(entity);
		}

		public override void Delete(IEntity vistaEntity, Ward entity)
		{
			EIS.DeleteWard(entity.Id);
		}

		public override void Update(IEntity vistaEntity, Ward entity)
		{
			EIS.UpdateWard(entity);
		}
	}
}
