/*
 * Mirrors Vista patient records into BMS patients through the EIS patient DAL. For each record,
 * LoadData first resolves the attending physician into a field. TranslateFromVistaToBMS and
 * AreFieldsEqual then both read that field, so LoadData must run for the same record before either
 * of them. Name parts, gender, SSN, diagnosis, treating specialty, service-connected percentage,
 * physician and the site/IEN identifier are copied by TranslateFromVistaToBMS. AreFieldsEqual
 * checks the same fields, so that a change in any of them marks the patient for update.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using BMS.Facade;
using BMS.Utils;
using BMS.Facade.Data;
using BMS.ServicesWrapper.BMService;
using BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EIS
{
    using Vista = BMS.VistaIntegration.Data;
    using WF = BMS.Facade.Data;

    public class PatientWriter : BaseEisWriter<Vista.Patient, WF.Patient>
    {

        /// <summary>
        /// Holds state between calls for the record currently being written; it is overwritten by
        /// each LoadData call.
        /// </summary>
        private WF.Person attendingPhysician;

        public override void InitCache()
        {
            Data.SetCacheForTreatingSpecialty();
        }

        protected override void LoadData(Vista.Patient entity)
        {
            // A physician with IEN "-100" is not looked up or inserted; a placeholder Person with
            // that IEN marks the case for the methods below.
            if (entity.AttendingPhysician != null && entity.AttendingPhysician.IEN == "-100")
            {
                attendingPhysician = new WF.Person { Ien = "-100" };
            }
            else
            {
                attendingPhysician = InsertIfNullOrUpdateIfDirty<Vista.NewPerson, WF.Person>(entity.AttendingPhysician);
            }
        }

        protected override WF.Patient GetBmsEntity(Vista.Patient entity)
        {
             return base.GetBmsEntity(entity);
        }

        protected override void TranslateFromVistaToBMS(Vista.Patient entity, WF.Patient bmsEntity)
        {
            // All PatientSex codes are fetched, and the Vista Sex value's text is matched against
            // them ignoring case.
            var vistaGenders = EVS.GetCodes(new ServicesWrapper.EVS.CodeFilterParameters { MaxSelectedCodes = int.MaxValue, VocabularyDomain = Facade.Data.Util.Vocabulary.PatientSex.ToString() });
            var lastNameFirstName = Utilities.SplitPersonFullName(entity.Name);
            bmsEntity.FirstName = lastNameFirstName["FirstName"];
            var vistaGender = vistaGenders.Where(a => a.code.ToLower() == entity.Sex.ToString().ToLower()).FirstOrDefault();
            // A null Sex gives an empty string, which matches no code, so it falls back to the
            // "UNK" code; First throws if the vocabulary has no "UNK" entry.
            if (vistaGender == null) vistaGender = vistaGenders.Where(a=>a.code=="UNK").First();
            bmsEntity.Gender = vistaGender;
            
            bmsEntity.LastName = lastNameFirstName["LastName"];
            bmsEntity.MiddleName = lastNameFirstName["MiddleName"];
            bmsEntity.SSN = new InfoWorld.HL7.ITS.II("SSN", entity.SocialSecurityNumber);
            bmsEntity.IsVistaValidated = true;
            bmsEntity.TreatingSpecialty = InsertIfNullOrUpdateIfDirty<Vista.FacilityTreatingSpecialty, InfoWorld.HL7.ITS.CD>(entity.TreatingSpecialty);
            bmsEntity.AdmittingDiagnosis = entity.AdmittingDiagnosis;
            // A missing percentage is stored as an empty string, and AreFieldsEqual compares
            // against the same empty string.
            bmsEntity.ServiceConnectedPercentage = entity.ServiceConnectedPercentage != null
                                                       ? entity.ServiceConnectedPercentage.ToString() : "";
            bmsEntity.DateOfBirth = entity.DateOfBirth;
            // No physician clears the id; the "-100" placeholder keeps whatever id is already
            // stored; otherwise the resolved person's id is used.
            bmsEntity.AttendingPhysicianId = attendingPhysician != null ?
                                             attendingPhysician.Ien == "-100" ?
                                             /*if*/ bmsEntity.AttendingPhysicianId :
                                             /*else*/ attendingPhysician.Id :
                                             /*if*/  null;
            // The patient keeps one (site code, IEN) identifier per Vista site; this site's pair
            // is appended only if it is not already present.
            if (bmsEntity.IENList != null && bmsEntity.IENList.Count > 0)
            {
                if (bmsEntity.IENList.Where(ii => ii.root == VistaSite.Code && ii.extension == entity.IEN).FirstOrDefault() == null)
                    bmsEntity.IENList.Add(new InfoWorld.HL7.ITS.II { root = VistaSite.Code, extension = entity.IEN });
            }
            else
            {
                bmsEntity.IENList = new System.Collections.Generic.List<InfoWorld.HL7.ITS.II>();
                bmsEntity.IENList.Add(new InfoWorld.HL7.ITS.II { root = VistaSite.Code, extension = entity.IEN });
            }
        }

        private bool SameAttendingPhysician(WF.Patient bmsEntity)
        {
            // The "-100" placeholder always counts as equal, so it never triggers an update by
            // itself.
            if (attendingPhysician != null && attendingPhysician.Ien == "-100") return true;
            if (attendingPhysician == null && bmsEntity.AttendingPhysicianId == null) return true;
            if (attendingPhysician == null || bmsEntity.AttendingPhysicianId == null) return false;
            // Both root and extension must match, ignoring case.
            return attendingPhysician.Id.extension.Equals(bmsEntity.AttendingPhysicianId.extension, StringComparison.InvariantCultureIgnoreCase) &&
                   attendingPhysician.Id.root.Equals(bmsEntity.AttendingPhysicianId.root, StringComparison.InvariantCultureIgnoreCase);
        }

        protected override bool AreFieldsEqual(Vista.Patient entity, WF.Patient bmsEntity)
        {
            var nameData = Utilities.SplitPersonFullName(entity.Name);
            // Gender compares as null on both sides when Vista Sex is missing and BMS holds "UNK",
            // because GetGender maps "UNK" to null.
            return bmsEntity.FirstName == nameData["FirstName"]
                && string.Compare(GetGender(bmsEntity), GetGender(entity), true) == 0
                && bmsEntity.LastName == nameData["LastName"]
                && bmsEntity.MiddleName == nameData["MiddleName"]
                && bmsEntity.SSN.extension == entity.SocialSecurityNumber
                && bmsEntity.AdmittingDiagnosis == entity.AdmittingDiagnosis
                && CompareTreatingSpecialty(bmsEntity.TreatingSpecialty, entity.TreatingSpecialtyId)
                && bmsEntity.ServiceConnectedPercentage == (entity.ServiceConnectedPercentage.HasValue ? entity.ServiceConnectedPercentage.Value.ToString() : string.Empty)
                && SameAttendingPhysician(bmsEntity)
                && CheckPatientIen(bmsEntity,entity);
        }

        /// <summary>
        /// False whenever this site's (site code, IEN) pair is absent, which forces an update that
        /// TranslateFromVistaToBMS uses to add the pair.
        /// </summary>
        private bool CheckPatientIen(WF.Patient bmsEntity, Vista.Patient entity)
        {
            if (bmsEntity.IENList == null)
                return false;
            
            if (bmsEntity.IENList != null && bmsEntity.IENList.Count==0)
                return false;
            
            if (bmsEntity.IENList != null && bmsEntity.IENList.Count > 0)
            {
                if (bmsEntity.IENList.Where(ii => ii.root == VistaSite.Code && ii.extension == entity.IEN).FirstOrDefault() != null)
                    return true;    
            }

            return false;
        }

        private static string GetGender(Vista.Patient patient)
        {
            return patient.Sex.HasValue ? patient.Sex.Value.ToString() : null;
        }

        private static string GetGender(WF.Patient patient)
        {
            return patient.Gender != null && patient.Gender.code != "UNK" ? patient.Gender.code : null;
        }

        private bool CompareTreatingSpecialty(InfoWorld.HL7.ITS.CD specialty, string treatingSpecialtyId)
        {
            // Equal when both are missing; otherwise the stored code must equal the code built
            // from this site's code and the Vista specialty id.
            if (specialty == null && string.IsNullOrEmpty(treatingSpecialtyId)) return true;
            if (specialty == null || string.IsNullOrEmpty(treatingSpecialtyId)) return false;
            return specialty.code == WriterUtilities.MakeCDCode(VistaSite.Code, treatingSpecialtyId);
        }

        protected override IEntityDal<WF.Patient> Dal
        {
            get { return Data.PatientDal; }
        }

    }
}
