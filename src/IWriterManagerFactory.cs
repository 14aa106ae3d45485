/*
 * Factory contract whose MakeWriter call returns an IWriterManager.
 */
namespace BMS.VistaWorker2.Writer
{
	public interface IWriterManagerFactory
	{
		IWriterManager MakeWriter();
	}
}
