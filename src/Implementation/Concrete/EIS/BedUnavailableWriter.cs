/*
 * Keeps the BMS bed-unavailable record for a bed in step with the bed's VistA out-of-service flag.
 * GetBedUnavailableHasChanged decides from the locally cached record whether work is needed.
 * ChangeBedUnavailable reads the current record from the BMS service and then creates, updates or
 * cancels it through the workflow client. Create and update both pick an out-of-service reason
 * from the EVS vocabulary. They also look up the matching Position code. Every change is logged
 * through the logger in CommonData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using BMS.Facade.Data;
using BMS.FaultContracts;
using BMS.Facade.Data.Util;
using BMS.Facade.Translators;
using BMS.ServicesWrapper.BMService;
using BMS.ServicesWrapper.EVS;
using BMS.ServicesWrapper.Security;
using BMS.ServicesWrapper.WF;
using BMS.Utils;
using InfoWorld.EVS.CTSMAPI;
using CD = InfoWorld.HL7.ITS.CD;
using ED = InfoWorld.HL7.ITS.ED;
using II = InfoWorld.HL7.ITS.II;
using BMS.VistaIntegration.Data;
using InfoWorld.HL7.ITS;
using RoomBed = BMS.VistaIntegration.Data.RoomBed;
namespace BMS.VistaWorker2.Writer.Implementation.Concrete.EIS
{
    public class BedUnavailableWriter
    {
        /// <summary>
        /// The factory instance is fetched again on each access; nothing is stored in this class.
        /// </summary>
        public static BMS.ServicesWrapper.EVS.IEVSWrapper EVS { get { return BMS.ServicesWrapper.EVS.EVSFactory.InstanceWindows; } }

        /// <summary>
        /// Returns true only when the cached record disagrees with VistA. VistA out of service with
        /// no record, or with a record not flagged as from VistA, gives true. VistA in service with
        /// a record flagged as from VistA also gives true. For example, an out-of-service bed whose
        /// record has IsUnavailableFromVistA false returns true.
        /// </summary>
        public bool GetBedUnavailableHasChanged(CommonData data, RoomBed vistaEntity, Bed bmsEntity)
        {
            var bedUnavailable = data.BedUnavailableDal.Get(bmsEntity.Id);

            if (vistaEntity.CurrentlyOutOfService)
            {
                if (bedUnavailable == null) return true;
                if (!bedUnavailable.IsUnavailableFromVistA) return true;
            }
            else
            {
                if (bedUnavailable != null && bedUnavailable.IsUnavailableFromVistA) return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the record from the BMS service rather than the cache. A FaultException carrying
        /// EntityNotFoundException counts as "no record". Any other exception is traced with the
        /// bed's extension and rethrown.
        /// </summary>
        public void ChangeBedUnavailable(CommonData data, RoomBed vistaEntity, Bed bmsEntity)
        {
            BedUnavailable bedUnavailable= null;
            try
            {
                bedUnavailable = BMOperationsTranslator.ToFacadeContract(BMSFactory.BedManagerOperationsClientWindows.GetBedUnavailable(null, bmsEntity.Id));
            }
            catch (FaultException< EntityNotFoundException>)
            {
                bedUnavailable = null;
            }
            catch (Exception e)
            {
                Tracer.TraceMessage("Exception on GetBedUnavailable from BMS for bed: " + bmsEntity.Id.extension);
                Tracer.TraceException(e);
                throw e;
            }


            // Decision table: out of service with no record creates one. Out of service with a
            // record not flagged OutOfServiceVistA updates it. In service with a VistA-flagged
            // record cancels it. Every other combination does nothing.
            if (vistaEntity.CurrentlyOutOfService)
            {
                if (bedUnavailable == null)
                {
                    // create bed unavailable;
                    CreateBedUnavailable(data, bmsEntity);
                }
                else if (!bedUnavailable.OutOfServiceVistA)
                {
                    // update bed unavailable
                    UpdateBedUnavailable(data, vistaEntity, bmsEntity, bedUnavailable);
                }
            }
            else
            {
                if (bedUnavailable != null && bedUnavailable.OutOfServiceVistA)
                {
                    // cancel bed unavailable
                    CancelBedUnavailable(data, vistaEntity, bmsEntity, bedUnavailable);
                }
            }
        }

        /// <summary>
        /// Only reached when the record is already flagged OutOfServiceVistA. The bed name, ward
        /// list and cancel date are refreshed before the workflow cancel call.
        /// </summary>
        private void CancelBedUnavailable(CommonData data, RoomBed vistaEntity, Bed bmsEntity, BedUnavailable bedUnavailable)
        {
            bedUnavailable.Bed.Name = bmsEntity.Name;
            bedUnavailable.CanceledBy = string.Empty;
            bedUnavailable.CanceledDate = DateTime.UtcNow;
            bedUnavailable.OutOfServiceVistA = true;
            bedUnavailable.WardList = bmsEntity.WardList;
            WFFactory.BedUnavailableWorkflowClientWindows.CancelBedUnavailable(bedUnavailable);
            data.Logger.LogFormat(BmsLogger.Level.INFORMATION, "Cancel bed unavailable for bed {0}", bmsEntity.Name);
        }

        /// <summary>
        /// Turns an existing manually created record into a VistA-driven one. It replaces the
        /// reason, the type and the creation date, and sets the flag.
        /// </summary>
        private void UpdateBedUnavailable(CommonData data, RoomBed vistaEntity, Bed bmsEntity, BedUnavailable bedUnavailable)
        {
            var vistAReason = GetOutofServiceReason();
            // The chosen reason must carry a "Type" property. Its text selects the Position code
            // used as the record's Type.
            var vistAType = vistAReason.Properties.Where(a => a.PropertyName.text == "Type").FirstOrDefault().PropertyValue.text;
            // Loads every Position code, with no limit, each time this runs.
            var codes = EVS.GetCodes(new CodeFilterParameters
            {
                MaxSelectedCodes = Int32.MaxValue,
                VocabularyDomain = Vocabulary.Position.ToString()
            }).ToList();
            bedUnavailable.Bed.Name = bmsEntity.Name;
            bedUnavailable.OutOfServiceVistA = true;
            bedUnavailable.CreationDate = DateTime.UtcNow;
            bedUnavailable.WardList = bmsEntity.WardList;
            bedUnavailable.Reason = new CD(vistAReason.code, vistAReason.codeSystem, vistAReason.codeSystemName, null, vistAReason.displayName, null, null, null);
            // Type becomes null when no Position code matches the reason's Type value.
            bedUnavailable.Type = codes.Where(a => a.code == vistAType).FirstOrDefault();
            WFFactory.BedUnavailableWorkflowClientWindows.UpdateBedUnavailable(bedUnavailable);
            data.Logger.LogFormat(BmsLogger.Level.INFORMATION, "Update bed unavailable for bed {0}", bmsEntity.Name);
        }

        /// <summary>
        /// Loads all OutOfServiceReason codes with their "Type" property. It prefers the code
        /// NATIONAL_OUT_OF_SERVICE of type OOS. If that is absent, it falls back to the first OOS
        /// code starting with "NATIONAL_", in the order EVS returns them. If neither exists it
        /// throws InvalidOperationException. Every code in the list must have a "Type" property for
        /// the filters to evaluate.
        /// </summary>
        private CDWithProperties GetOutofServiceReason()
        {
            var reasonCodeFilter = new CodeFilterParametersWithProperty
            {
                MaxSelectedCodes = Int32.MaxValue,
                VocabularyDomain = Vocabulary.OutOfServiceReason.ToString(),
                Properties = new List<string> { "Type" },
            };

            var vistAReasonCodes = EVS.GetCodesWithProperties(reasonCodeFilter).ToList();

            // Filter the vistAsReason collection for the national bms reason
            var vistAReason = vistAReasonCodes.Where(a => a.Properties.Where(b => b.PropertyName.text == "Type").FirstOrDefault().PropertyValue.text == "OOS" && a.code.Equals("NATIONAL_OUT_OF_SERVICE")).FirstOrDefault();

            // If no OUT_OF_SERVICE reason exists take the first available reason
            if (vistAReason == null) vistAReason = vistAReasonCodes.Where(a => a.Properties.Where(b => b.PropertyName.text == "Type").FirstOrDefault().PropertyValue.text == "OOS" && a.code.StartsWith("NATIONAL_")).FirstOrDefault();

            // If no reason exists throw an invalid exception
            if (vistAReason == null) throw new InvalidOperationException(String.Format("Cannot create unavailable bed because vista doesn't have an associated bed out of service reason."));
            return vistAReason;
        }

        /// <summary>
        /// Builds a new record flagged as from VistA. It is stamped with the site from CommonData
        /// and the current UTC time.
        /// </summary>
        private void CreateBedUnavailable(CommonData data, Bed bmsEntity)
        {
            var vistAReason = GetOutofServiceReason();
            var vistAType = vistAReason.Properties.Where(a => a.PropertyName.text == "Type").FirstOrDefault().PropertyValue.text;
            var domain = SecurityFactory.InstanceWindows.GetCurrentDomain();
            var codes = EVS.GetCodes(new CodeFilterParameters
            {
                MaxSelectedCodes = Int32.MaxValue,
                VocabularyDomain = Vocabulary.Position.ToString()
            }).ToList();

            // The Id holds only the current security domain as root, with a null extension.
            var bedUnavailable = new BedUnavailable
            {
                Bed = bmsEntity == null ? null : new Place { Id = bmsEntity.Id, Name = bmsEntity.Name },
                CanceledBy = null,
                CanceledDate = null,
                CreatedBy = string.Empty,
                CreationDate = DateTime.UtcNow,
                EditedBy = null,
                EditedDate = null,
                Id = new II(domain, null),
                Parent = null,
                Patient = null,
                Reason = new CD(vistAReason.code, vistAReason.codeSystem, vistAReason.codeSystemName, null, vistAReason.displayName, null, null, null),
                Type = codes.Where(a => a.code == vistAType).FirstOrDefault(),
                OutOfServiceVistA = true,
                VistaSite = data.Site,
                WardList = bmsEntity.WardList
            };
            WFFactory.BedUnavailableWorkflowClientWindows.CreateBedUnavailable(bedUnavailable);
            data.Logger.LogFormat(BmsLogger.Level.INFORMATION, "Create bed unavailable for bed {0}", bmsEntity.Name);
        }
    }
}
