/*
 * Maps a VistA concept onto an HL7 CD coded value. The code comes from the entity's IEN and is
 * prefixed with the site code unless the writer is global. The code system values come from the
 * subclass, and the display name comes from the concept name. Only the display name is compared,
 * so a concept whose name is unchanged is never rewritten. Inserts, updates and deletes go
 * straight to the Dal of the base writer.
 */
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using BMS.VistaIntegration.Data;
using HL7 = InfoWorld.HL7;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    abstract partial class BaseEvsWriter<T> : BaseEisWriter<T, InfoWorld.HL7.ITS.CD> where T : class, IConcept
    {
        private readonly bool global;

        protected abstract string CodeSystem { get; }
        protected abstract string CodeSystemName { get; }

        /// <summary>
        /// With the default false, every code is qualified by the site code through MakeCDCode,
        /// which keeps the same IEN from different sites apart.
        /// </summary>
        protected BaseEvsWriter(bool global = false)
        {
            this.global = global;
        }

        protected string GetName(T concept)
        {
            return concept.Name;
        }
        
        protected override void TranslateFromVistaToBMS(T entity, HL7.ITS.CD concept)
        {
            // The IEN is stored first and then, for non-global writers, replaced by its
            // site-qualified form.
            concept.code = GetIen(entity);

            if(!global)
            {
                concept.code = WriterUtilities.MakeCDCode(VistaSite.Code, concept.code);
            }

            concept.codeSystem = CodeSystem;
            concept.codeSystemName = CodeSystemName;
            concept.displayName = GetName(entity);
        }

        protected override void InsertBmsEntity(T entity, HL7.ITS.CD concept)
        {
            base.InsertBmsEntity(entity, concept);
        }

        protected override void UpdateBmsEntity(T entity, HL7.ITS.CD concept)
        {
            base.UpdateBmsEntity(entity,concept);
        }
        protected override void DeleteBmsEntity(T entity, HL7.ITS.CD concept)
        {
            base.DeleteBmsEntity(entity, concept);
        }

        /// <summary>
        /// Code and code system are not part of the comparison, so only a rename triggers an
        /// update.
        /// </summary>
        protected override bool AreFieldsEqual(T entity, HL7.ITS.CD bmsEntity)
        {
            var name = GetName(entity);
            return bmsEntity.displayName == name;
        }

        public override void Dispose()
        {

        }
    }
}
