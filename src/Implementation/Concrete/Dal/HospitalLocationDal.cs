/*
 * Maps the four data-access operations for hospital locations onto the EIS service wrapper, scoped
 * to one site.
 */
using BMS.Utils;
using BMS.Facade.Data;
using BMS.VistaIntegration.Data;
using BMS.ServicesWrapper;
using InfoWorld.HL7.ITS;
using BMS.Facade.Data.Util;
using HospitalLocation = BMS.Facade.Data.HospitalLocation;
using BMS.VistaWorker2.Writer.Implementation.Concrete.Dal;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
	public class HospitalLocationDal : BaseDal<HospitalLocation>
	{
		public HospitalLocationDal(VistaSite site)
			: base(site)
		{
		}

		public override void Add(IEntity vistaEntity, HospitalLocation entity)
		{
			// Inserts go through the EVS lock wrapper and pass the site Code, while Get looks
			// locations up by the site Id.
			EIS_EVSLockWrapper.InsertHospitalLocation(entity, this.Site.Code);
		}

		public override void Delete(IEntity vistaEntity, HospitalLocation entity)
		{
			// Deletion needs only the stored entity's Id; the site plays no part.
			EIS.DeleteHospitalLocation(entity.Id);
		}

		public override void Update(IEntity vistaEntity, HospitalLocation entity)
		{
			EIS.UpdateHospitalLocation(entity);
		}

		public override HospitalLocation Get(IEntity vistaEntity)
		{
			return EIS.GetHospitalLocation(vistaEntity.IEN, this.Site.Id);
		}
	}
}
