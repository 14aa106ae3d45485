/*
 * Maps a Vista record to a workflow event and uses an integration log so that the same record is
 * not sent twice. Inserts and updates both go through DoSendEvent, and deletes are refused. When a
 * LogChecker is set, the subclass's MakeLog builds the record's log entry, and an existing entry
 * sends the record to the AlreadyProcessed hook instead of SendEvent. The log is saved only after
 * a successful send, so a failed send can be tried again later.
 */
using BMS.DataContracts;
using BMS.ServicesWrapper.BMService;
using BMS.Utils;
using Vista = BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    public abstract class BaseWorkFlowWriter<T> : BaseEntityWriter<T>
    {
        public override void InitCache()
        {
        }

        protected override void OnInsert(T entity)
        {
            // The send result is ignored on insert; only OnUpdate reports it back.
            DoSendEvent(entity);
        }

        protected override void OnDelete(T entity)
        {
            throw new System.InvalidOperationException();
        }

        protected override bool OnUpdate(T entity)
        {
            return DoSendEvent(entity);
        }

        protected virtual bool AlreadyProcessed(T entity)
        {
            return false;
        }

        private bool DoSendEvent(T entity)
        {
            // Without a log checker there is no de-duplication, and every call sends the event.
            if (LogChecker == null)
            {
                return SendEvent(entity);
            }

            VistaIntegrationLog log = MakeLog(entity);
            bool alreadyProcessed = IsAlreadyProcessed(log);
            if (alreadyProcessed)
            {
                // Subclasses decide what an update returns for a duplicate; the default false
                // reports that nothing was written.
                bool result = AlreadyProcessed(entity);
                Logger.LogFormat(BmsLogger.Level.INFO, "ADT item was already processed: Vista={0} Type={1} Ien={2}", VistaSite.Code, log.File, log.Ien);
                log = null;
                return result;
            }

            bool sendOk = SendEvent(entity);
            // Saving the log only on success means a false result or an exception leaves no entry,
            // so the next pass sends the record again.
            if (sendOk)
            {
                SaveVistaIntegration(log);
            }
            log = null;
            return sendOk;
        }

        private bool IsAlreadyProcessed(VistaIntegrationLog log)
        {
            return LogChecker.Exists(log, VistaSite.Code);
        }
        
        private void SaveVistaIntegration(VistaIntegrationLog log)
        {
            BMSFactory.BedManagerOperationsClientWindows.SaveVistaIntegrationLog(log, VistaSite.Code);
        }

        protected abstract bool SendEvent(T entity);

        protected abstract VistaIntegrationLog MakeLog(T entity);

        protected Facade.Data.Patient MakeWfPatient(Vista.Patient entity)
        {
            return InsertIfNullOrUpdateIfDirty<Vista.Patient, Facade.Data.Patient>(entity);
        }

        protected Facade.Data.Person MakeWfPerson(Vista.NewPerson entity)
        {
            return InsertIfNullOrUpdateIfDirty<Vista.NewPerson, Facade.Data.Person>(entity);
        }

        protected InfoWorld.HL7.ITS.II MakePatient(Vista.Patient entity)
        {
            // A patient with no social security number resolves to null without any lookup or
            // insert.
            if (entity == null || string.IsNullOrEmpty(entity.SocialSecurityNumber)) return null;
            var wfPatient = MakeWfPatient(entity);
    
            return wfPatient != null ? wfPatient.Id : null;
        }

        protected InfoWorld.HL7.ITS.II MakePerson(Vista.NewPerson entity)
        {
            if (entity == null) return null;
            Facade.Data.Person wfPerson = MakeWfPerson(entity);
            return wfPerson != null ? wfPerson.Id : null;
        }
    }
}
