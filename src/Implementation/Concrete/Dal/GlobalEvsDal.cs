/*
 * Data access for EVS coded concepts of one vocabulary, named by CodeSystemName. Get matches the
 * VistA IEN against concept codes exactly, with no site prefix. Add and Update pick a lock-wrapper
 * call by the concept's own codeSystemName, checked case-insensitively against five vocabularies,
 * while Delete calls EVS directly.
 */
using System.Linq;
using BMS.Facade.Data;
using BMS.Facade.Data.Util;
using BMS.ServicesWrapper;
using BMS.ServicesWrapper.EVS;
using BMS.VistaIntegration.Data;
using HL7 = InfoWorld.HL7;
using System;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
    public class GlobalEvsDal : BaseDal<HL7.ITS.CD>
    {
        public String CodeSystemName { get; private set; }

        public GlobalEvsDal(VistaSite site, String codeSystemName)
            : base(site)
        {
            this.CodeSystemName = codeSystemName;
        }

        public override HL7.ITS.CD Get(IEntity vistaEntity)
        {
            var id = vistaEntity.IEN;
            // MaxSelectedCodes is set to Int32.MaxValue so the whole vocabulary comes back and no
            // match is cut off. It is fetched again on each lookup. FirstOrDefault yields null
            // when no code equals the IEN, which makes the writer insert.
            var entity = EVS.GetCodes(new CodeFilterParameters() { VocabularyDomain = this.CodeSystemName, MaxSelectedCodes = Int32.MaxValue }).
                FirstOrDefault(s => s.code == id);

            return entity;
        }

        /// <summary>
        /// Dispatches on entity.codeSystemName, not on this.CodeSystemName. A name matching none of
        /// the five vocabularies writes nothing and raises no error. The site code goes with every
        /// insert.
        /// </summary>
        public override void Add(IEntity vistaEntity, HL7.ITS.CD entity)
        {
            if (entity.codeSystemName.Equals(Vocabulary.BM_MEDICAL_CENTER_DIVISION.ToString(),StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.InsertMedicalCenterDivision(entity, this.Site.Code);
            else if(entity.codeSystemName.Equals(Vocabulary.BM_ORDERABLE_ITEM.ToString(),StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.InsertOrderableItem(entity, this.Site.Code);
            else if (entity.codeSystemName.Equals(Vocabulary.BM_SPECIALTY.ToString(), StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.InsertSpecialty(entity, this.Site.Code);
            else if (entity.codeSystemName.Equals(Vocabulary.BM_FACILITY_TREATING_SPECIALTY.ToString(), StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.InsertTreatingSpecialty(entity, this.Site.Code);
            else if (entity.codeSystemName.Equals(Vocabulary.BM_FACILITY_MOVEMENT_TYPE.ToString(), StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.InsertFacilityMovementType(entity, this.Site.Code);
        }

        /// <summary>
        /// Deletes the concept directly through EVS, not through the lock wrapper.
        /// </summary>
        public override void Delete(IEntity vistaEntity, HL7.ITS.CD entity)
        {
            EVS.DeleteConcept(entity);
        }

        /// <summary>
        /// Uses the same five-way dispatch as Add, with the matching update call. An unmatched name
        /// again writes nothing.
        /// </summary>
        public override void Update(IEntity vistaEntity, HL7.ITS.CD entity)
        {
            if (entity.codeSystemName.Equals(Vocabulary.BM_MEDICAL_CENTER_DIVISION.ToString(), StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.UpdateMedicalCenterDivision(entity, this.Site.Code);
            else if(entity.codeSystemName.Equals(Vocabulary.BM_ORDERABLE_ITEM.ToString(),StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.UpdateOrderableItem(entity, this.Site.Code);
            else if (entity.codeSystemName.Equals(Vocabulary.BM_SPECIALTY.ToString(), StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.UpdateSpecialty(entity, this.Site.Code);
            else if (entity.codeSystemName.Equals(Vocabulary.BM_FACILITY_TREATING_SPECIALTY.ToString(), StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.UpdateTreatingSpecialty(entity, this.Site.Code);
            else if (entity.codeSystemName.Equals(Vocabulary.BM_FACILITY_MOVEMENT_TYPE.ToString(), StringComparison.InvariantCultureIgnoreCase))
                EIS_EVSLockWrapper.UpdateFacilityMovementType(entity, this.Site.Code);
        }
    }
}
