/*
 * EVS writer for orderable items. Each concept is stamped with a fixed code system string and the
 * BM_ORDERABLE_ITEM vocabulary name, which is the name GlobalEvsDal uses to route its inserts and
 * updates. The default constructor leaves global false, so codes are site-qualified, and the DAL
 * comes from the shared Data.
 */
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using BMS.VistaIntegration.Data;
using ITS = InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EVS
{
    class OrderableItemWriter : BaseEvsWriter<OrderableItem>
    {
        protected override string CodeSystem
        {
            get { return "2.12.24.38"; }
        }

        protected override string CodeSystemName
        {
            get { return Vocabulary.BM_ORDERABLE_ITEM.ToString(); }
        }

        protected override IEntityDal<ITS.CD> Dal
        {
            get { return Data.OrderableItemDal;}
        }

        /// <summary>
        /// Only the orderable item cache is needed, because these concepts refer to no other
        /// entities.
        /// </summary>
        public override void InitCache()
        {
            Data.SetCacheForOrderableItem();
        }
    }
}
