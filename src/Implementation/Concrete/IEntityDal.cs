/*
 * Site-bound data-access contract; every write takes both the VistA source entity and the stored
 * entity.
 */
using BMS.Facade.Data;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
	public interface IEntityDal<T>
	{
		VistaSite Site { get; }
		T Get(IEntity vistaEntity);
		void Add(IEntity vistaEntity, T entity);
		void Delete(IEntity vistaEntity, T entity);
		void Update(IEntity vistaEntity, T entity);
	}
}
