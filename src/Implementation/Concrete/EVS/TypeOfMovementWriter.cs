/*
 * Configures the EVS-backed writer for facility movement types with its code system, vocabulary
 * name and the shared movement-type DAL, passing false to the base constructor.
 */
using BMS.Facade.Data;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EVS
{
	class TypeOfMovementWriter : BaseEvsWriter<FacilityMovementType>
	{
		public TypeOfMovementWriter()
			: base(false)
		{

		}

		protected override string CodeSystem
		{
			get { return "2.12.24.43"; }
		}

		protected override string CodeSystemName
		{
			get { return Facade.Data.Util.Vocabulary.BM_FACILITY_MOVEMENT_TYPE.ToString(); }
		}

		protected override IEntityDal<CD> Dal
		{
			get { return Data.TypeOfMovementDal; }
		}

		public override void InitCache()
		{
			// Cache loading is delegated to the shared data object.
			Data.SetCacheForTypeOfMovement();
		}
	}
}
