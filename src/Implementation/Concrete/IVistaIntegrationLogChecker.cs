/*
 * Checks whether an integration log exists for a VistA site code.
 */
using BMS.DataContracts;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
	public interface IVistaIntegrationLogChecker
	{
		bool Exists(VistaIntegrationLog log, string vistaCode);
	}
}
