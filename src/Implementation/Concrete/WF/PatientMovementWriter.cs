/*
 * Turns a VistA patient movement record into a bed-management event chosen by its transaction
 * type: admission, movement between beds or wards, specialty transfer or discharge. The referenced
 * movement type, ward and bed are first inserted or refreshed through InsertIfNullOrUpdateIfDirty.
 * Each branch then fills a data contract, converts it to UTC and sends it through the bed manager
 * client. Movement and discharge first load the patient's current admission to learn the old ward
 * and bed, drop the patient's icon association and may raise a bed clean request. MakeLog tags the
 * integration log entry with "PM" and the record's IEN.
 */
using dataContract = BMS.DataContracts;
using II = InfoWorld.HL7.ITS.II;
using InfoWorld.HL7.ITS;
using System;
using System.Linq;
using Vista = BMS.VistaIntegration.Data;
using BMS.ServicesWrapper.BMService;
using BMS.DataContracts;
using BMS.Utils;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.WF
{
    class PatientMovementWriter : BaseWorkFlowWriter<Vista.PatientMovement>
    {
        /// <summary>
        /// Returns true once an event has been sent, and false when the transaction type is not
        /// positive or lies outside all four ranges; service and lookup failures propagate as
        /// exceptions rather than a false result.
        /// </summary>
        protected override bool SendEvent(Vista.PatientMovement entity)
        {
            decimal type = 0;
            // A missing or unparsable id leaves type at 0, so the record is skipped with a false
            // result.
            decimal.TryParse(entity.TransactionTypeId, out type);
            if (type > 0)
            {
                // The domain becomes the root of every new event identifier built below.
                string currentDomain = ServicesWrapper.Security.SecurityFactory.InstanceWindows.GetCurrentDomain();

                // These three calls run for any positive type, including ones no branch handles,
                // so a type such as 4 still refreshes these records before returning false.
                CD movementType = InsertIfNullOrUpdateIfDirty<Vista.FacilityMovementType, CD>(entity.TypeOfMovement);
                Facade.Data.Ward ward = InsertIfNullOrUpdateIfDirty<Vista.WardLocation, Facade.Data.Ward>(entity.Ward);
                Facade.Data.Bed bed = InsertIfNullOrUpdateIfDirty<Vista.RoomBed, Facade.Data.Bed>(entity.Bed);

                // Each range is inclusive and covers only the base code up to its .1 subcode; for
                // example "1.1" is an admission but "1.2" matches no branch.
                if (type >= 1 && type <= 1.1m)
                {
                    var newAdmission = new dataContract.AdmissionEvent();
                    newAdmission.Id = new II(currentDomain);
                    newAdmission.PatientId = MakePatient(entity.Patient);
                    // A missing entered time falls back to the local clock, which ConvertToUtc
                    // then shifts like the other times.
                    newAdmission.EnteredDate = entity.EnteredOnDateTime ?? DateTime.Now;
                    newAdmission.Ien = entity.IEN;
                    newAdmission.BedId = bed == null ? null : bed.Id;
                    newAdmission.WardId = ward == null ? null : ward.Id;
                    newAdmission.EnteredById = MakePerson(entity.EnteredBy);
                    newAdmission.AdmissionDate = entity.DateTime;
                    newAdmission.MovementType = movementType;
                    newAdmission.VistaSiteId = VistaSite == null ? null : VistaSite.Id;
                    ConvertToUtc(newAdmission);
                    BMSFactory.BedManagerOperationsClientWindows.CreateAdmissionEvent(newAdmission);
                    // The patient id built above is what identifies the waiting list item to drop
                    // once the admission exists.
                    Utils.AutoRemoveWaitingListItem(newAdmission.PatientId); //Remove waiting list item
                    Logger.LogFormat(BmsLogger.Level.Info, "Create admission event for patient {0} with succes", entity.Patient.Name);
                    return true;
                }
                else if (type >= 2 && type <= 2.1m)
                {
                    var movement = new dataContract.MovementEvent();
                    movement.Id = new II(currentDomain);
                    movement.PatientId = MakePatient(entity.Patient);
                    movement.EnteredDate = entity.EnteredOnDateTime ?? DateTime.Now;
                    movement.Ien = entity.IEN;
                    movement.BedId = bed == null ? null : bed.Id;
                    movement.WardId = ward == null ? null : ward.Id;
                    movement.EnteredById = MakePerson(entity.EnteredBy);
                    movement.MovementDate = entity.DateTime;
                    movement.MovementType = movementType;
                    movement.VistaSiteId = VistaSite == null ? null : VistaSite.Id;
                    // The admission IEN is the key for the admission lookup below.
                    movement.AdmissionIen = entity.CurrentAdmissionIen;
                    ConvertToUtc(movement);

                    AdmissionEvent admission = null;
                    Exception lookupError = null;
                    // A lookup failure is handled like a missing admission, so both cases end in the
                    // same exception below, which keeps the failure as its inner exception.
                    try
                    {
                        admission = BMSFactory.BedManagerOperationsClientWindows.GetAdmissionEventForPatient(null, movement.VistaSiteId, movement.AdmissionIen, null);
                    }
                    catch (Exception ex)
                    {
                        lookupError = ex;
                    }
                    if (admission == null)
                        throw new Exception(String.Concat("Associated admission with ien ", entity.CurrentAdmissionIen, " was not found."), lookupError);
                    // The old ward and bed come from the stored admission and must be set before
                    // the event is created, since the bed comparison and clean request depend on
                    // them.
                    movement.OldWardId = admission.WardId;
                    movement.OldBedId = admission.BedId;
                    // The returned identifier is inspected below; an extension of "-2" selects the
                    // clean request for the bed in the movement itself.
                    II movementId = BMSFactory.BedManagerOperationsClientWindows.CreateMovementEvent(movement);
                    // Two missing beds count as the same bed, so a move without any bed keeps the
                    // icon association; the patient id extension must parse as a GUID.
                    if (!SameIdentifier(movement.BedId, movement.OldBedId))
                    {
                        BMS.ServicesWrapper.BMService.BMSFactory.BedManagerOperationsClientFromWCF.DeleteIconAssociation(Guid.Parse(movement.PatientId.extension));
                    }

                    // Absence and ASIH movement types raise no clean request; the match is a
                    // case-insensitive substring test on the display name.
                    if (movementType != null &&
                        (movementType.displayName.ToUpper().Contains("UNAUTHORIZED ABSENCE") || movementType.displayName.ToUpper().Contains("AUTHORIZED ABSENCE < THAN 96 HOURS") ||
                        movementType.displayName.ToUpper().Contains("FROM ASIH") || movementType.displayName.ToUpper().Contains("RESUME ASIH")))
                    {
                        //do nothing                        
                    }
                    else
                    {
                        if (movementId.extension.Equals("-2"))
                        {
                            if (movement.BedId != null)
                            {
                                // With "-2" the new bed is the one cleaned, and only when the
                                // movement names a bed; "TRA" marks the request as coming from a
                                // transfer.
                                UtilsInstance.GenerateBedCleanRequest(movement.Ien, movement.BedId, movement.WardId, movement.VistaSiteId, VistATimeZone, movement.EnteredDate, movement.MovementDate.Value, "TRA");
                            }
                        }
                        else if (admission.BedId != null && !SameIdentifier(movement.BedId, movement.OldBedId))
                        {
                            // Otherwise the vacated bed from the admission is cleaned, and only
                            // when the patient actually left a bed for a different one.
                            UtilsInstance.GenerateBedCleanRequest(movement.Ien, admission.BedId, admission.WardId, movement.VistaSiteId, VistATimeZone, movement.EnteredDate, movement.MovementDate.Value, "TRA");
                        }
                    }

                    Logger.LogFormat(BmsLogger.Level.Info, "Create movement event for patient {0} with succes", entity.Patient.Name);
                    return true;
                }
                else if (type >= 6 && type <= 6.1m)
                {
                    // A specialty transfer carries no ward or bed and needs no admission lookup;
                    // unlike the other branches its entered date is not defaulted and can stay
                    // null.
                    var specialtyTransfer = new dataContract.SpecialtyTransfer()
                    {
                        Id = new II(currentDomain),
                        Ien = entity.IEN,
                        PatientId = MakePatient(entity.Patient),
                        VistaSiteId = VistaSite == null ? null : VistaSite.Id,
                        DateTime = entity.DateTime,
                        TypeOfMovement = movementType,
                        EnteredDate = entity.EnteredOnDateTime,
                        EnteredById = MakePerson(entity.EnteredBy),
                        AdmissionIen = entity.CurrentAdmissionIen
                    };
                    ConvertToUtc(specialtyTransfer);
                    BMSFactory.BedManagerOperationsClientWindows.CreateSpecialtyTransfer(specialtyTransfer);
                    Logger.LogFormat(BmsLogger.Level.Info, "Create specialty transfer event for patient {0} with succes", entity.Patient.Name);
                    return true;
                }
                else if (type >= 3 && type <= 3.1m)
                {
                    var discharge = new dataContract.DischargeEvent();
                    discharge.Id = new II(currentDomain);
                    discharge.PatientId = MakePatient(entity.Patient);
                    discharge.EnteredDate = entity.EnteredOnDateTime ?? DateTime.Now;
                    discharge.Ien = entity.IEN;
                    discharge.BedId = bed == null ? null : bed.Id;
                    discharge.WardId = ward == null ? null : ward.Id;
                    discharge.EnteredById = MakePerson(entity.EnteredBy);
                    discharge.DischargedDate = entity.DateTime;
                    discharge.MovementType = movementType;
                    discharge.VistaSiteId = VistaSite == null ? null : VistaSite.Id;
                    discharge.AdmissionIen = entity.CurrentAdmissionIen;
                    ConvertToUtc(discharge);

                    AdmissionEvent admission = null;
                    Exception lookupError = null;
                    try
                    {
                        // The lookup uses only the site and admission IEN; a failure or an empty
                        // result ends in the exception below.
                        admission = BMSFactory.BedManagerOperationsClientWindows.GetAdmissionEventForPatient(null, discharge.VistaSiteId, discharge.AdmissionIen, null);
                    }
                    catch (Exception ex)
                    {
                        lookupError = ex;
                    }
                    if (admission == null)
                        throw new Exception(String.Concat("Associated admission with ien ", entity.CurrentAdmissionIen, " was not found."), lookupError);
                    // The admission's ward and bed replace whatever the discharge record named, so
                    // the event and the clean request refer to the bed the patient held.
                    discharge.WardId = admission.WardId;
                    discharge.BedId = admission.BedId;
                    BMSFactory.BedManagerOperationsClientWindows.CreateDischargeEvent(discharge);
                    // Unlike a movement, every discharge removes the icon association, whether or
                    // not a bed was held.
                    BMS.ServicesWrapper.BMService.BMSFactory.BedManagerOperationsClientFromWCF.DeleteIconAssociation(Guid.Parse(discharge.PatientId.extension));
                    Logger.LogFormat(BmsLogger.Level.Info, "Create discharge event for patient {0} with succes", entity.Patient.Name);

                    if (admission.BedId != null)
                    {
                        // The clean request is skipped only for a discharge whose movement type
                        // mentions "WHILE ASIH"; a missing movement type still cleans the bed,
                        // coded "DIS".
                        if (movementType == null ||
                            (movementType != null && !movementType.displayName.ToUpper().Contains("WHILE ASIH")))
                        {
                            UtilsInstance.GenerateBedCleanRequest(discharge.Ien, admission.BedId, admission.WardId, discharge.VistaSiteId, VistATimeZone, discharge.EnteredDate, discharge.DischargedDate.Value, "DIS");
                        }
                    }

                    return true;
                }
            }
            // Reached for non-positive types and for positive types outside every handled range.
            return false;
        }

        /// <summary>
        /// Identifies the record in the integration log by the "PM" file code and the movement's
        /// IEN.
        /// </summary>
        protected override dataContract.VistaIntegrationLog MakeLog(Vista.PatientMovement entity)
        {
            return new dataContract.VistaIntegrationLog()
            {
                File = "PM",
                Ien = entity.IEN
            };
        }


        /// <summary>
        /// Compares both extension and root ignoring case, with two nulls equal and one null
        /// unequal; for example extension "ab" with root "R" equals extension "AB" with root "r".
        /// </summary>
        private static bool SameIdentifier(II first, II second)
        {
            if (first == null && second == null)
                return true;
            if (first == null || second == null)
                return false;
            return
                first.extension.Equals(second.extension, StringComparison.InvariantCultureIgnoreCase) &&
                first.root.Equals(second.root, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
