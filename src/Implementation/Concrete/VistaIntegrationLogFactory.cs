/*
 * Builds the integration log entry for a waiting-list item: file "WL" and the item's IEN, the same
 * shape the workflow writers use with their own file codes.
 */
using BMS.DataContracts;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    public static class VistaIntegrationLogFactory
    {
        public static VistaIntegrationLog MakeWaitingListLog(VistaIntegration.Data.WaitingList.WaitingListItem item)
        {
            return new VistaIntegrationLog { File = "WL", Ien = item.IEN };
        }
    }
}
