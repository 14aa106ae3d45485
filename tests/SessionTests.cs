/*
 * Tests the manager session: it must be open on the site with a utils instance, give a distinct
 * writer for each of the fifteen VistA record types, and clear the site and utils on Close, which
 * may be called twice.
 */
using System.Linq;
using BMS.VistaIntegration.Data;
using Xunit;

namespace BMS.VistaWorker2.Writer.Tests
{
    public class SessionTests : WriterTestBase
    {
        [Fact]
        public void OpenMakesAWriterForEveryRegisteredTypeAndCloseMayRepeat()
        {
            // The manager is expected to be already open on the test site.
            Assert.Same(Site, Manager.Site);
            Assert.NotNull(Manager.UtilsInstance);
            object[] writers =
            {
                Manager.MakeEntityWriter<NewPerson>(), Manager.MakeEntityWriter<HospitalLocation>(), Manager.MakeEntityWriter<RoomBed>(),
                Manager.MakeEntityWriter<WardLocation>(), Manager.MakeEntityWriter<Patient>(), Manager.MakeEntityWriter<OrderableItem>(),
                Manager.MakeEntityWriter<Specialty>(), Manager.MakeEntityWriter<FacilityTreatingSpecialty>(), Manager.MakeEntityWriter<FacilityMovementType>(),
                Manager.MakeEntityWriter<MedicalCenterDivision>(), Manager.MakeEntityWriter<OrderAction>(), Manager.MakeEntityWriter<PatientAppointment>(),
                Manager.MakeEntityWriter<PatientMovement>(), Manager.MakeEntityWriter<ScheduledAdmission>(), Manager.MakeEntityWriter<VistaIntegration.Data.WaitingList.WaitingListItem>()
            };
            // Distinct compares references here, so fifteen means each call returned its own
            // writer.
            Assert.Equal(15, writers.Distinct().Count());
            foreach (System.IDisposable writer in writers) writer.Dispose();

            Manager.Close();
            Assert.Null(Manager.Site);
            Assert.Null(Manager.UtilsInstance);
            // A second Close on a closed manager must not throw.
            Manager.Close();
        }
    }
}
