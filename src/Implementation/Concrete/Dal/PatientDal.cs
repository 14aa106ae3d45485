/*
 * Data access for patients, implementing IEntityDal directly rather than through BaseDal. A
 * patient is found by SSN, using an II identifier with root "SSN" and the VistA patient's number
 * as extension. Inserts go through the lock wrapper with the site code, while updates and deletes
 * call EIS directly.
 */
using BMS.Facade.Data;
using BMS.ServicesWrapper.EIS;
using BMS.VistaWorker2.Writer.Exceptions;
using BMS.VistaIntegration.Data;
using HL7DataTypes = InfoWorld.HL7.ITS;
using Patient = BMS.Facade.Data.Patient;
using BMS.ServicesWrapper;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.Dal
{
    public class PatientDal : IEntityDal<Patient>
    {
        public PatientDal(VistaSite site)
        {
            Site = site;
        }

        public VistaSite Site { get; private set; }

        public static IEISWrapper EIS { get { return EISFactory.InstanceWindows; } }

        public Patient Get(IEntity vistaEntity)
        {
            // vistaEntity must be a VistaIntegration Patient; any other type gives null from this
            // cast.
            var entity = vistaEntity as VistaIntegration.Data.Patient;
            var bmsEntity = EIS.GetPatientBySsn(new HL7DataTypes.II
            {
                root = "SSN",
                extension = entity.SocialSecurityNumber
            },null); 
            return bmsEntity;
        }

        public void Add(IEntity vistaEntity, Patient entity)
        {
            EIS_EVSLockWrapper.InsertPatient(entity, Site.Code);
        }

        public void Delete(IEntity vistaEntity, Patient entity)
        {
            // Deletion is by the BMS patient Id, not by SSN.
            EIS.DeletePatient(entity.Id);
        }

        public void Update(IEntity vistaEntity, Patient entity)
        {
            EIS.UpdatePatient(entity);
        }
    }
}
