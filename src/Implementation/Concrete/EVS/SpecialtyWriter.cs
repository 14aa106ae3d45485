/*
 * Configures the EVS-backed writer for VistA specialties. It names the code system and vocabulary,
 * points at the shared specialty DAL, and passes true to the base constructor.
 */
using BMS.VistaIntegration.Data;
using BMS.Facade.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using InfoWorld.HL7.ITS;
using BMS.Facade.Data.Util;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EVS
{
	class SpecialtyWriter : BaseEvsWriter<VistaIntegration.Data.Specialty>
	{
		public SpecialtyWriter()
			: base(true)
		{

		}

		protected override string CodeSystem
		{
			get { return "2.12.24.39"; }
		}

		protected override string CodeSystemName
		{
			get { return Vocabulary.BM_SPECIALTY.ToString(); }
		}

		protected override IEntityDal<CD> Dal
		{
			get { return Data.SpecialtyDal; }
		}

		public override void InitCache()
		{
			// Cache setup is delegated to the shared data object.
			Data.SetCacheForSpecialty();
		}
	}
}
