/*
 * Passes object-viewer requests to GenericObjectViewerDAL and returns its results unchanged:
 * object lookups by key or by JSON parameters, section lists and per-section stored-procedure
 * data. getObject and getSmartObject catch any data-layer exception and rethrow a
 * FoundationsException. That exception carries ERR_BAD_REQUEST, its hint from
 * Validation_err_message_hints, and the original message and stack trace. GetSectionsList first
 * resolves the drill-thru column to its configured viewer id, then fetches sections. Initialize
 * forwards to the data layer's own initialization and logs, then rethrows, any failure.
 */
using System;
using System.Collections.Generic;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json.Linq;

namespace ValtaTo.BusinessLayer
{
    public class GenericObjectViewerBL
    {
        public const string ERR_SMARTOBJECT_VALIDITY_EXPIRED            = "Object Context Viewer validity has expired.";
        public const string ERR_SMARTOBJECT_UNAUTHORIZED                = "Object Context Viewer is not authorized.";
        public const string ERR_SMARTOBJECT_NOT_FOUND                   = "Object Context Viewer not found.";
        public const string ERR_SMARTOBJECT_KEY_NOT_FOUND               = "Object Context Viewer key not found.";
        public const string ERR_STOREDPROC_PARAMS                       = "Object Context Viewer stored procedure params not found.";
        public const string ERR_BAD_REQUEST                             = "Sorry, requested object could not be retrieved.";
        public const string ERR_INVALID_DATA                            = "Invalid Data";

        /// <summary>
        /// Maps each error message constant to a user-facing hint; ERR_INVALID_DATA has no entry,
        /// so looking it up by indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {
            { ERR_SMARTOBJECT_VALIDITY_EXPIRED, "Try to launch the OCV again." },
            { ERR_SMARTOBJECT_UNAUTHORIZED,     "Please check with IT assistance whether you are authorized to view the OCV." },
            { ERR_SMARTOBJECT_NOT_FOUND,        "Please contact IT assistance or try again later." },
            { ERR_SMARTOBJECT_KEY_NOT_FOUND,    "Please contact IT assistance or try again later." },
            { ERR_STOREDPROC_PARAMS,            "Please contact IT assistance or try again later." },
            { ERR_BAD_REQUEST,           "Error notification has been sent to IT for assistance." },
        };

        public static void Initialize()
        {
            try
            {
                GenericObjectViewerDAL.Initialize();
            }
            catch (Exception ex)
            {
                // The failure is logged with a context prefix and then rethrown, so callers still
                // see initialization fail.
                ErrorHandler.AppHandleError(ex, "exception in GenericObjectViewerBL Initialize: ", "", "");
                throw ex;
            }

        }

        /// <summary>
        /// Each dictionary value is a four-list tuple exactly as the data layer built it; this
        /// method only translates failures.
        /// </summary>
        public static Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> getObject(int mdsColumnID, object key)
        {
            try 
            {
                return GenericObjectViewerDAL.getObject(mdsColumnID, key);
            }
            catch(Exception ex)
            {
                // Whatever the underlying exception type, callers receive a FoundationsException
                // with the fixed ERR_BAD_REQUEST text and its matching hint.
                FoundationsException fex = new FoundationsException(System.Net.HttpStatusCode.Unauthorized,
                                                                    ERR_BAD_REQUEST,
                                                                    Validation_err_message_hints[ERR_BAD_REQUEST],
                                                                    false);
                // The technical detail goes into Data["UserType1ErrorMsg"] as an HTML fragment
                // with bold labels and line breaks, so the main message stays generic.
                String userType1ErrorMsg = string.Format("<br/><b>Message</b>: {0} <br/><b>StackTrace</b>: {1}",
                                                                          ex.Message,
                                                                          ex.StackTrace);
                fex.Data["UserType1ErrorMsg"] = userType1ErrorMsg;
                throw fex;

            }
        }

        /// <summary>
        /// Works like getObject, but the lookup is driven by a JSON object of stored-procedure
        /// parameters, with the same failure translation.
        /// </summary>
        public static Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> getSmartObject(int mdsColumnID, JObject storedProcParams)
        {
            try
            {
                return GenericObjectViewerDAL.getSmartObjectData(mdsColumnID, storedProcParams);
            }
            catch (Exception ex)
            {
                FoundationsException fex = new FoundationsException(System.Net.HttpStatusCode.Unauthorized,
                                                                    ERR_BAD_REQUEST,
                                                                    Validation_err_message_hints[ERR_BAD_REQUEST],
                                                                    false);
                String userType1ErrorMsg = string.Format("<br/><b>Message</b>: {0} <br/><b>StackTrace</b>: {1}",
                                                                          ex.Message,
                                                                          ex.StackTrace);
                fex.Data["UserType1ErrorMsg"] = userType1ErrorMsg;
                throw fex;

            }
        }

        /// <summary>
        /// Unlike getObject and getSmartObject, this passes any data-layer exception to the caller
        /// unchanged.
        /// </summary>
        public static Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>, List<int>>> getSearchableObject(String storedProcedureName, JObject storedProcedureParams)
        {
            return GenericObjectViewerDAL.getSmartDataFromStoredProcedure(storedProcedureName, storedProcedureParams);
        }

        public static List<DTO_OCVSections> GetSectionsList(int mdsColumnID)
        {

            var uniqueMDSC = MetadataDrillThruColumnBL.GetUniqueMDSCbyId(mdsColumnID);
            // Rejects a missing column and any fk_ocvId of zero or below; for example, fk_ocvId 0
            // means no viewer is configured, so the section lookup is never reached.
            if ( (uniqueMDSC == null) || ( uniqueMDSC.fk_ocvId <= 0)) { throw new FoundationsException("OCV for this DrillThru not configured.", "Please check your configuration.", false); }


            // fk_ocvId is cast to int for the data-layer call; the check above guarantees that it
            // is positive by this point.
            return GenericObjectViewerDAL.GetSectionsListByOcvId((int)uniqueMDSC.fk_ocvId);
        }


        /// <summary>
        /// Fetches by section id and an integer key; GetSectionalDataWithParams is the variant that
        /// takes JSON parameters instead.
        /// </summary>
        public static StoredProcResults GetSectionalData(int sectionId, int key)
        {

            return GenericObjectViewerDAL.getSectionalDataFromStoredProc(sectionId, key);
        }

        /// <summary>
        /// Skips the drill-thru lookup and validation that GetSectionsList does, so the caller must
        /// already hold a viewer id.
        /// </summary>
        public static List<DTO_OCVSections> GetSectionsListByOcvId(int ocvId)
        {
            return GenericObjectViewerDAL.GetSectionsListByOcvId(ocvId);
        }

        public static StoredProcResults GetSectionalDataWithParams(int sectionId, JObject storedProcParams)
        {

            return GenericObjectViewerDAL.getSectionalDataFromStoredProcWithParams(sectionId, storedProcParams);
        }

    }
}
