/*
 * Reads and writes EIS beds for one site. Get searches the site's bed list by IEN, and the other
 * three methods hand the bed or its id straight to EIS.
 */
using System.Linq;
using BMS.Facade.Data;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
	public class BedDal : BaseDal<Bed>
	{
		public BedDal(VistaSite site)
			: base(site)
		{
		}

		public override Bed Get(IEntity vistaEntity)
		{
			// Gives null when no bed of this site has the IEN, and the first one when several do.
			return EIS.GetBedsByVista(Site.Id).FirstOrDefault(b => b.Ien == vistaEntity.IEN);
		}

		public override void Add(IEntity vistaEntity, Bed entity)
		{
			EIS.InsertBed(entity);
		}

		public override void Delete(IEntity vistaEntity, Bed entity)
		{
			EIS.DeleteBed(entity.Id);
		}

		public override void Update(IEntity vistaEntity, Bed entity)
		{
			EIS.UpdateBed(entity);
		}
	}
}
