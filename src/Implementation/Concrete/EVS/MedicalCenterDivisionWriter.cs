using BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EVS
{
    using Vista = BMS.VistaIntegration.Data;
    using WF = BMS.Facade.Data;

    /// <summary>
    /// Keeps medical center divisions in the BM_MEDICAL_CENTER_DIVISION vocabulary under the fixed code system
    /// below, which is used to look them up.
    /// </summary>
    class MedicalCenterDivisionWriter:BaseEvsWriter<Vista.MedicalCenterDivision>
    {
        #region Constructors
        public MedicalCenterDivisionWriter():base(false)
        {
        }
        #endregion
     
        #region Override Properties
        protected override string CodeSystem
        {
            get { return "2.12.24.47"; }
        }

        protected override string CodeSystemName
        {
            get { return Facade.Data.Util.Vocabulary.BM_MEDICAL_CENTER_DIVISION.ToString(); }
        }

        protected override IEntityDal<CD> Dal
        {
            get { return Data.MedicalCenterDivisionDal; }
        }
        #endregion

        #region Public Methods
        public override void InitCache()
        {
            // The division cache is filled before any writes, so GetFacility can resolve divisions
            // without a round trip each time.
            Data.SetCacheForMedicalCenterDivision();
        }
        #endregion
    }
}
