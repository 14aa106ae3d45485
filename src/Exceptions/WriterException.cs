/*
 * Exception thrown by the writers. It carries the entity that was being written when the failure
 * happened, and a protected constructor lets serialization rebuild it.
 */
using System;
using System.Runtime.Serialization;

namespace BMS.VistaWorker2.Writer.Exceptions
{
	[Serializable]
	public class WriterException : Exception
	{
		public object Entity { get; private set; }

		public WriterException(object entity, string message)
			: base(message)
		{
			this.Entity = entity;
		}

		public WriterException(object entity, string message, Exception innerException)
			: base(message, innerException)
		{
			this.Entity = entity;
		}

		protected WriterException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context) { }
	}
}
