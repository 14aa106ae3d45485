using System.ServiceModel;
using BMS.DataContracts;
using BMS.FaultContracts;
using BMS.ServicesWrapper.BMService;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
	/// <summary>
	/// Reads a bed's current unavailable record as the operations service holds it.
	/// </summary>
	public class BedUnavailableDal
	{
		public BedUnavailable Get(II bedId)
		{
			try
			{
				return BMSFactory.BedManagerOperationsClientWindows.GetBedUnavailable(null, bedId);
			}
			catch (FaultException<EntityNotFoundException>)
			{
				return null;
			}
		}
	}
}
