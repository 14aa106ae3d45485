// ReSharper disable CheckNamespace

using System;
using BMS.Facade;
using BMS.Facade.Data;
using BMS.ServicesWrapper;
using BMS.ServicesWrapper.EIS;
using BMS.ServicesWrapper.EVS;
using BMS.Utils;
using BMS.VistaWorker2.Writer.Exceptions;
using BMS.VistaIntegration.Data;
using System.ServiceModel;
using InfoWorld.HL7;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    /// <summary>
    /// Base for every writer. The public Insert, Update and Delete wrap the abstract OnInsert,
    /// OnUpdate and OnDelete with shared exception handling. InitData must be called before any of
    /// them, because VistaSite, Logger and VistATimeZone all read from Data.
    /// </summary>
    public abstract class BaseEntityWriter<T> : IEntityWriter<T>, IDisposable
    {
        public VistaSite VistaSite
        {
            get { return this.Data.Site; }
        }

        public BmsLogger Logger
        {
            get { return this.Data.Logger; }
        }

        public TimeZoneInfo VistATimeZone
        {
            get { return this.Data.TimeZone; }
        }

        /// <summary>
        /// Set only by InitData. Until then it is null, and every property that reads it throws.
        /// </summary>
        protected CommonData Data { get; private set; }
        protected WF.Utils UtilsInstance { get; set; }

        public virtual void InitData(CommonData data, WF.Utils utilsInstance)
        {
            this.Data = data;
            this.UtilsInstance = utilsInstance;
        }

        public abstract void InitCache();

        /// <summary>
        /// Upserts a related entity through its own registered writer and returns the BMS result. A
        /// null entity returns null before any writer is made. The registered writer for E must be
        /// a BaseEisWriter with this exact B, otherwise an InvalidOperationException is thrown. The
        /// helper writer is disposed as soon as the call finishes.
        /// </summary>
        public B InsertIfNullOrUpdateIfDirty<E, B>(E entity) where B : class, new()
            where E : class, IEntity
        {
            if (entity == null) return null;
            var writer = this.Data.WriterManager.MakeEntityWriter<E>(false);
            var baseEisWriter = writer as BaseEisWriter<E, B>;
            if (baseEisWriter == null) throw new InvalidOperationException();
            using (baseEisWriter)
            {
                return baseEisWriter.InsertOrUpdate(entity);
            }
        }

        protected static IEISWrapper EIS
        {
            get { return EISFactory.InstanceWindows; }
        }

        protected static IEVSWrapper EVS
        {
            get { return EVSFactory.InstanceWindows; }
        }

        #region new handling

        /// <summary>
        /// Adds detail text only for a generic FaultException&lt;&gt; whose detail type's namespace
        /// starts with InfoWorld.EIS or InfoWorld.EVS. In that case the detail's properties are
        /// dumped by reflection. A plain FaultException or any other exception yields null.
        /// </summary>
        private string GetOtherDetails(Exception e)
        {
            var faultException = e as FaultException;
            if (faultException == null) return null;

            var type = e.GetType();

            if (!type.IsGenericType) return null;
            if (type.GetGenericTypeDefinition() != typeof(FaultException<>)) return null;

            var faultInfo = WriterUtilities.GetDetail(faultException);

            var faultType = faultInfo.GetType();

            if (faultType.Namespace.StartsWith("InfoWorld.EIS") ||
                faultType.Namespace.StartsWith("InfoWorld.EVS"))
            {
                return faultInfo.ObjectToStringUsingPropertyReflection(true);
            }

            return null;
        }

        /// <summary>
        /// A WriterException is logged and returns normally, so the caller's catch decides whether
        /// to rethrow. A message starting "bed" and ending "has no wards" (compared in lower case,
        /// e.g. "Bed 4A has no wards") is logged only as information. Any other exception is
        /// wrapped with the entity and fault details, logged, and thrown in place of the original.
        /// </summary>
        private void OnException(T entity, Exception e)
        {
            var writerException = e as WriterException;
            if (writerException != null)
            {
                if (writerException.Message.ToLower().StartsWith("bed") &&
                    writerException.Message.ToLower().EndsWith("has no wards"))
                {
                    Logger.LogInformation(writerException.Message);
                    return;
                }
                LogException(writerException);
                return;
            }

            Tracer.TraceMessage(VistaSite.Name + " BaseEntityWriter OnException");
            Tracer.TraceException(e);

            var otherDetails = GetOtherDetails(e);

            var message = string.Format("Writer has occurred an exception on entity {0}.", entity);
            if (!string.IsNullOrEmpty(otherDetails)) message += "\nDetails:" + otherDetails;
            writerException = new WriterException(entity, message, e);
            LogException(writerException);
            throw (writerException);
        }

        /// <summary>
        /// Writer-raised exceptions without an inner cause are warnings. Wrapped ones always carry
        /// the original as inner and are logged as errors, together with its text.
        /// </summary>
        private void LogException(WriterException e)
        {
            if (e.InnerException == null)
                Logger.LogWarning(e.Message);
            else
                Logger.LogFormat(BmsLogger.Level.Error, "{0}\n{1}", e.Message, e.InnerException);
        }

        #endregion

        #region IEntityWriter

        /// <summary>
        /// Only a WriterException reaches the check below, since OnException throws for everything
        /// else. Of those, the no-wards case is swallowed and any other is rethrown.
        /// </summary>
        public void Insert(T entity)
        {
            try
            {
                OnInsert(entity);
            }
            catch (Exception e)
            {
                OnException(entity, e);

                if (e.Message.ToLower().StartsWith("bed") && e.Message.ToLower().EndsWith("has no wards"))
                    return;
                throw;
            }
        }

        /// <summary>
        /// Same flow as Insert, but the swallowed no-wards case reports false, meaning nothing was
        /// written.
        /// </summary>
        public bool Update(T entity)
        {
            try
            {
                return OnUpdate(entity);
            }
            catch (Exception e)
            {
                OnException(entity, e);
                if (e.Message.ToLower().StartsWith("bed") && e.Message.ToLower().EndsWith("has no wards"))
                    return false;
                throw;
            }
        }

        /// <summary>
        /// Unlike Insert and Update, there is no no-wards exemption, so every failure is rethrown.
        /// </summary>
        public void Delete(T entity)
        {
            try
            {
                OnDelete(entity);
            }
            catch (Exception e)
            {
                OnException(entity, e);
                throw;
            }
        }

        #endregion

        protected abstract void OnInsert(T entity);
        protected abstract bool OnUpdate(T entity);
        protected abstract void OnDelete(T entity);

        /// <summary>
        /// Converts the object's dates with the site's VistA time zone.
        /// </summary>
        protected void ConvertToUtc<E>(E entity) where E : class
        {
            TimeZoneUtil.ConvertObjectDates(entity, false, VistATimeZone);
        }

        /// <summary>
        /// Does nothing by default. Helper writers made in InsertIfNullOrUpdateIfDirty are still
        /// disposed through it.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public virtual IVistaIntegrationLogChecker LogChecker { get; set; }
    }
}
