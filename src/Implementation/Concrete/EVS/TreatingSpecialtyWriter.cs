/*
 * Configures the EVS-backed writer for facility treating specialties with its code system,
 * vocabulary name and the shared treating-specialty DAL. Unlike the specialty writer, it passes
 * false to the base constructor.
 */
using BMS.Facade.Data;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EVS
{
	class TreatingSpecialtyWriter : BaseEvsWriter<FacilityTreatingSpecialty>
	{
		public TreatingSpecialtyWriter()
			: base(false)
		{

		}

		protected override string CodeSystem
		{
			get { return "2.12.24.44"; }
		}

		protected override string CodeSystemName
		{
			get { return Facade.Data.Util.Vocabulary.BM_FACILITY_TREATING_SPECIALTY.ToString(); }
		}

		protected override IEntityDal<CD> Dal
		{
			get { return Data.TreatingSpecialtyDal; }
		}

		public override void InitCache()
		{
			// Cache loading is left to the shared data object's treating-specialty setter.
			Data.SetCacheForTreatingSpecialty();
		}
	}
}
