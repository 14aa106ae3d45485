/*
 * The static constructor registers each writer type together with the VistA entity type it
 * handles, in four groups: EIS, EVS, workflow and waiting list. This runs once, before the factory
 * is first used. Registration is therefore shared, while MakeWriter returns a new WriterManager
 * for every call.
 */
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete.EIS;
using BMS.VistaWorker2.Writer.Implementation.Concrete.EVS;
using BMS.VistaWorker2.Writer.Implementation.Concrete.WF;

namespace BMS.VistaWorker2.Writer.Implementation
{
    public class WriterManagerFactory : IWriterManagerFactory
    {
        static WriterManagerFactory()
        {
            CreateWritersForEis();
            CreateWritersForEvs();
            CreateWritersForWorkFlow();
			CreateWritersForWaitingList();
        }

        /// <summary>
        /// The constraints tie each writer to its entity type at compile time and give it a
        /// parameterless constructor, so writers can be created from the registration.
        /// </summary>
        private static void Add<T,V>() where T : BaseEntityWriter<V>, new()
        {
            WriterManager.Add<T, V>();
        }

        private static void CreateWritersForWaitingList()
        {
			Add<Concrete.WaitingList.WaitingListItemWriter, VistaIntegration.Data.WaitingList.WaitingListItem>();
		}

        private static void CreateWritersForEis()
        {
            Add<NewPersonWriter, NewPerson>();
            Add<HospitalLocationWriter, HospitalLocation>();
            // RoomBedWriter resolves its wards through the WardLocation writer, and
            // WardLocationWriter resolves its specialty through the Specialty writer. Those
            // registrations have to exist for InsertIfNullOrUpdateIfDirty to find them.
            Add<RoomBedWriter, RoomBed>();
            Add<WardLocationWriter, WardLocation>();
            Add<PatientWriter, Patient>();
        }

        private static void CreateWritersForEvs()
        {
            Add<OrderableItemWriter, OrderableItem>();
            Add<SpecialtyWriter, Specialty>();
            Add<TreatingSpecialtyWriter, FacilityTreatingSpecialty>();
            Add<TypeOfMovementWriter, FacilityMovementType>();
            Add<MedicalCenterDivisionWriter, MedicalCenterDivision>();
        }

        private static void CreateWritersForWorkFlow()
        {
            Add<OrderWriter, OrderAction>();
            Add<PatientAppointmentWriter, PatientAppointment>();
            Add<PatientMovementWriter ,PatientMovement>();
            Add<ScheduledAdmissionWriter, ScheduledAdmission>();
        }

        public IWriterManager MakeWriter()
        {
            return new WriterManager();
        }
    }
}
