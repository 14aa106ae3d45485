// ReSharper disable CheckNamespace

using BMS.Facade.Data;
using BMS.Utils;
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EIS
{
    /// <summary>
    /// Writes people (physicians, schedulers, clerks). The VistA name "LAST,FIRST MIDDLE" is split
    /// as for patients.
    /// </summary>
    class NewPersonWriter : BaseEisWriter<NewPerson, Person>
    {
        /// <summary>
        /// Nothing to refresh: NewPersonDal is not a cached DAL and CommonData sets it only once.
        /// </summary>
        public override void InitCache()
        {
        }

        /// <summary>
        /// Each of the three name parts is read from the split dictionary by its key. The same
        /// split is repeated in AreFieldsEqual, so both methods agree on what each part holds.
        /// </summary>
        protected override void TranslateFromVistaToBMS(NewPerson entity, Person bmsEntity)
        {
            var nameData = Utilities.SplitPersonFullName(entity.Name);
            bmsEntity.Ien = entity.IEN;
            bmsEntity.FirstName = nameData["FirstName"];
            bmsEntity.LastName = nameData["LastName"];
            bmsEntity.MiddleName = nameData["MiddleName"];
            bmsEntity.VistaSite = this.VistaSite;
        }

        /// <summary>
        /// Compares only the three name parts, splitting the VistA name again. A change that leaves
        /// them the same counts as equal.
        /// </summary>
        protected override bool AreFieldsEqual(NewPerson entity, Person bmsEntity)
        {
            var nameData = Utilities.SplitPersonFullName(entity.Name);
            return bmsEntity.FirstName == nameData["FirstName"] &&
                   bmsEntity.LastName == nameData["LastName"] &&
                   bmsEntity.MiddleName == nameData["MiddleName"];
        }

        /// <summary>
        /// The person DAL is shared by the whole session.
        /// </summary>
        protected override IEntityDal<Person> Dal
        {
            get { return Data.NewPersonDal; }
        }
    }
}
