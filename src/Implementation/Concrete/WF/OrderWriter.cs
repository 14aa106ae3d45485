using BMS.DataContracts;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.WF
{
    /// <summary>
    /// Mails the bed controllers about a new order, under the order type the action was read as;
    /// logged under file "OA" by the action's IEN.
    /// </summary>
    class OrderWriter : BaseWorkFlowWriter<OrderAction>
    {
        protected override bool SendEvent(OrderAction entity)
        {
            UtilsInstance.SendMailNotification(entity, VistaSite.Id, VistATimeZone, entity.OrderType, null, MakePatient(entity.Order != null ? entity.Order.Patient : null));
            return true;
        }

        protected override VistaIntegrationLog MakeLog(OrderAction entity)
        {
            return new VistaIntegrationLog { File = "OA", Ien = entity.IEN };
        }
    }
}
