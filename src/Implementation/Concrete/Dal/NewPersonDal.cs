/*
 * Reads and writes medical person records for one site through the EIS service wrapper, in the
 * same pattern as HospitalLocationDal.
 */
using BMS.Facade.Data;
using BMS.ServicesWrapper;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete.Dal;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
	public class NewPersonDal : BaseDal<Person>
	{
		public NewPersonDal(VistaSite site)
			: base(site)
		{
		}

        public override Person Get(IEntity vistaEntity)
		{
			// The lookup uses the VistA entity's IEN within the site Id.
			var newPerson = EIS.GetMedicalPerson(vistaEntity.IEN, Site.Id);
			return newPerson;
		}

		public override void Add(IEntity vistaEntity, Person entity)
		{
			// Inserts go through the EVS lock wrapper and pass the site Code rather than the Id.
			EIS_EVSLockWrapper.InsertMedicalPerson(entity, Site.Code);
		}

		public override void Delete(IEntity vistaEntity, Person entity)
		{
			EIS.DeleteMedicalPerson(entity.Id);
		}

		public override void Update(IEntity vistaEntity, Person entity)
		{
			EIS.UpdateMedicalPerson(entity);
		}
	}
}
