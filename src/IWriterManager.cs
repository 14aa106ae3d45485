using BMS.VistaWorker2.Writer.Implementation.Concrete.WF;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer
{
	/// <summary>
	/// One manager holds one site at a time. Close may be called even when nothing is open.
	/// </summary>
	public interface IWriterManager
	{
		VistASite Site { get; }
		Implementation.Concrete.WF.Utils UtilsInstance { get; }

		/// <summary>
		/// Opens a session with he VISTA that match the passed site. It will also 
		/// connect to Vista-Data-integration database
		/// </summary>
		void Open(VistASite site);

		/// <summary>
		/// Close any existing session or connection with any system.
		/// Method will do nothing if there is no open connection.
		/// </summary>
		void Close();

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityWriter&lt;T&gt;"/> class.
		/// </summary>
		/// <returns>An initialized isntance of <see cref="IEntityWriter&lt;T&gt;"/></returns>
		IEntityWriter<T> MakeEntityWriter<T>();
	}
}
