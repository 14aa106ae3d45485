namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    partial class BaseEvsWriter<T>
    {
        /// <summary>
        /// The concept's own IEN, before any site prefix.
        /// </summary>
        protected string GetIen(T concept)
        {
            return concept.IEN;
        }
    }
}
