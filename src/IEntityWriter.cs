/*
 * Disposable writer for one entity type: insert, update, delete, and a log checker.
 */
using System;

namespace BMS.VistaWorker2.Writer
{
	public interface IEntityWriter<T> : IDisposable
	{
		void Insert(T entity);
		bool Update(T entity);
		void Delete(T entity);
		Implementation.Concrete.IVistaIntegrationLogChecker LogChecker { get; set; }
	}
}
