/*
 * Serves the drill-through API: it returns the detail rows behind a visual unit cell, exports them
 * to CSV or Excel, stores a default drill-through set for a measure, and streams exported files
 * back. The main POST resolves the drill-through set and walks past locked forms with
 * MetadataDrillThruBL.GetNextRow. It then reshapes the rows with
 * VisualUnitDrillThruBL.GetDrillThruRows, swaps columns flagged for encryption for an encrypted
 * token, and attaches render metadata, sort columns and feature flags. Export calls return a file
 * GUID or name, which the GET endpoints later use to fetch the stored file through
 * AbstractionBL.ReadObject. The OPTIONS actions only add preflight headers.
 */
using System.Text;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using System.Data;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using Newtonsoft.Json.Linq;
using Helper = ValtaTo.Utilities.Helper;
using ValtaTo.Utilities;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.CommonPlatform;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using ValtaTo.DataLayer;
using IdentityModel;
using Responses = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using RunVUBL = ValtaTo.BusinessLayer.RunVUBL;

namespace PresentationLayer.Controllers.API_V3;

[ApiController]
[Route("API/v3/Drillthru")]
public class DrillThruController : ControllerBase
{
    /// <summary>
    /// Answers OPTIONS requests on the drill-through route with the shared option headers and an
    /// empty body.
    /// </summary>
    [Route("{drillThruSetId:int}/{visualunitId:int}")]
    [HttpOptions]
    public IActionResult DrillThruVisualUnitWithId()
    {
        OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
        return new EmptyResult();
    }
    /// <summary>
    /// Builds one drill-through page for a visual unit, in a fixed order. The set id is resolved
    /// first because every later call keys on it. The row search must finish before encryption, and
    /// encryption rewrites drilldownDT before it goes into the response.
    /// </summary>
    [HttpPost]
    [Route("{drillThruSetId:int}/{visualunitId:int}")]
    [RequiresAuthentication]
    [AuditThisAPICall]
    public DrillThruAutoNext_Drillthru DrillThruVisualUnitWithId([FromBody] ValtaTo.BusinessLayer.Utils.FoundationsRequest.DrillThruVisualUnitWithId reqDrillThruData)
    {
        DrillThruAutoNext_Drillthru response = new DrillThruAutoNext_Drillthru();
        DataSet dtDrilldown = new DataSet();
        Dictionary<string, object> drilldownDT = new Dictionary<string, object>();
        DTO_VisualUnit visualUnit = null;
        DTO_User user = ControllerHelper.GetLoggedInUser(Request);
        TracerHelper.Info(string.Format("Inside navigation manager"), "Platform", "DrillThruVisualUnitWithId");
        TracerHelper.Info(string.Format("User:{0} requesting drillthru data for pagenumber:{1} of pagesize:{2}", user.FullName,
                                                                                                                         reqDrillThruData.pageNumber,
                                                                                                                         reqDrillThruData.pageSize), "Platform", "DrillThruVisualUnitWithId");

        // -1 asks for the measure's system default set: the sets for drillThruDP.meId are fetched
        // and the first one with IsSystemDefault is used. If the call fails, returns no sets or
        // none is the default, the id stays -1 for every later call.
        if (reqDrillThruData.drillThruSetId == -1)
        {
            Response_GetDrillThruSets responseGetDrillThruSets = VisualUnitDrillThruBL.GetDrillThruSets(reqDrillThruData.drillThruDP.meId, user);

            if (responseGetDrillThruSets.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                if (responseGetDrillThruSets.DrillThruSets.Count > 0)
                {
                    if (reqDrillThruData.drillThruSetId == -1)
                    {
                        DTO_DrillThruSetForPresentation drillthruObj = responseGetDrillThruSets.DrillThruSets.Where(x => x.IsSystemDefault == true).FirstOrDefault();
                        if (drillthruObj != null)
                        {
                            reqDrillThruData.drillThruSetId = drillthruObj.Id;
                        }
                    }

                }
            }

        }


        TracerHelper.Info(string.Format("User:{0} requesting drillthru data for visualunit id:{1} and drillthrusetId:{2}", user.FullName, reqDrillThruData.vuId, reqDrillThruData.drillThruSetId), "Platform", "DrillThruVisualUnitWithId");
        int vuTempId = reqDrillThruData.vuTempId;

        visualUnit = VisualUnitBL.GetVisualUnit(reqDrillThruData.vuId, user, "runtime", false, false);
        // Set when a locked form is met, which keeps the loop going. Once set it is never cleared,
        // so from then on the loop ends only through one of its break statements. With
        // EnableNavigationPopup on it stays false and the loop runs once.
        bool approxedDrillthru = false; //flag to check if the current form has all null, then traverse to next.

        do
        {
            // The false argument is passed on every pass; the revisit search further down passes
            // true. A null result or null DrillThruData stops the loop and leaves dtDrilldown
            // null.
            dtDrilldown = MetadataDrillThruBL.GetNextRow(reqDrillThruData, visualUnit, user, false)?.DrillThruData;

            if (dtDrilldown != null)
            {
                int index = 1;
                if (!reqDrillThruData.EnableNavigationPopup)
                {
                    // Reads the rows at index 1 of the fetched data; an empty dictionary ends the
                    // search here.
                    drilldownDT = VisualUnitDrillThruBL.GetDrillThruRows(dtDrilldown, index, reqDrillThruData.drillThruSetId, 1, reqDrillThruData.vuId);

                    if (drilldownDT != null)
                    {
                        if (drilldownDT.Count == 0)
                        {
                            break; //no rows in this form, so skip the loop.
                        }
                    }

                    // An unlocked form is where navigation stops; a locked one is skipped by
                    // fetching the next row.
                    bool isFormLocked = MetadataDrillThruBL.IsCurrentFormLocked(reqDrillThruData, dtDrilldown, index, user);

                    if (!isFormLocked)
                    {
                        //out of the loop
                        break;
                    }
                    else
                    {
                        drilldownDT = new Dictionary<string, object>();

                        drilldownDT = VisualUnitDrillThruBL.GetDrillThruRows(dtDrilldown, index, reqDrillThruData.drillThruSetId, 1, reqDrillThruData.vuId);

                        // For a locked form, its computed column values are stored in columnsData
                        // on the request, so the next GetNextRow call receives them with the rest
                        // of the request.
                        Dictionary<string, object> computedColumnsData = MetadataDrillThruBL.GetComputedColumnsData(reqDrillThruData, drilldownDT);

                        reqDrillThruData.columnsData = computedColumnsData;

                        approxedDrillthru = true;
                    }
                }

            }
            else
            {
                break;
            }
        } while (approxedDrillthru);


        int pageTrackCounter = 0;
        // The rows are read again from whatever the loop left in dtDrilldown. If none are found, a
        // second GetNextRow with true looks for rows still to be worked, and finding any marks the
        // response as a revisit.
        if (dtDrilldown != null)
        {
            //find the visited row status for current drt position
            int index = 1;
            drilldownDT = new Dictionary<string, object>();
            drilldownDT = VisualUnitDrillThruBL.GetDrillThruRows(dtDrilldown, index, reqDrillThruData.drillThruSetId, 1, reqDrillThruData.vuId);

            //check whether its revisit/locked case
            if (drilldownDT.Count == 0)
            {
                //find left over next to be worked out rows

                dtDrilldown = MetadataDrillThruBL.GetNextRow(reqDrillThruData, visualUnit, user, true)?.DrillThruData;
                if (dtDrilldown != null)
                {
                    drilldownDT = VisualUnitDrillThruBL.GetDrillThruRows(dtDrilldown, index, reqDrillThruData.drillThruSetId, 1, reqDrillThruData.vuId);
                    if (drilldownDT.Count > 0)
                    {
                        response.RevisitDrillthru = true;
                    }
                }
            }
        }

        // Both metadata reads key on the resolved set id and the measure id, so a set id still at
        // -1 flows through here unchanged.
        var mdsColumnData = MetaDataBL.getMDSColumnsRenderMetadataJSON(reqDrillThruData.drillThruSetId, reqDrillThruData.drillThruDP.meId);
        var mdsData = MetaDataBL.getMDSRenderMetadataJSON(reqDrillThruData.drillThruSetId, reqDrillThruData.drillThruDP.meId);

        // Modify the drilldownDT in place
        Dictionary<string, Dictionary<string, object>> encryptedValues = new Dictionary<string, Dictionary<string, object>>();
        // idx is the position of the current column in mdsColumnData and is also used as the
        // position of the matching key inside every row dictionary. The rows' keys must therefore
        // be in the same order as the column metadata. It advances for every column, encrypted or
        // not.
        int idx = 0;
        foreach (var mdscColumn in mdsColumnData)
        {
            // A column is encrypted when EncryptforMDSCId holds a positive number; empty means no
            // encryption, and non-numeric text throws from int.Parse outside the try below.
            // Example: columns A, B, C with only C flagged as 7 give idx 2, so the third value of
            // each row is replaced.
            if (!string.IsNullOrEmpty(mdscColumn["EncryptforMDSCId"]) && int.Parse(mdscColumn["EncryptforMDSCId"]) > 0)
            {

                foreach (var key in drilldownDT.AsEnumerable())
                {
                    var keyIndex = ((Dictionary<string, object>)key.Value).Keys.ElementAt(idx);
                    try
                    {

                        // The plaintext is JSON holding the flagged MDSC id, the original cell
                        // value and the current user id. The string cast throws for a non-string
                        // cell, which is handled by the catch below.
                        JObject temp = new JObject();
                        temp.Add("Mdscid", mdscColumn["EncryptforMDSCId"]);
                        temp.Add("Key", (string)((Dictionary<string, object>)key.Value)[keyIndex]);
                        temp.Add("Userid", user.Id);

                        String encryptedContent = Newtonsoft.Json.JsonConvert.SerializeObject(temp);

                        String cipherText = "";
                        // Rijndael in CBC mode with a 32-byte key and a 16-byte IV, drawn in turn
                        // from PasswordDeriveBytes over the AppCustomerGuid node setting and the
                        // fixed salt, using SHA1 with 2 iterations.
                        var encrypt = new System.Security.Cryptography.RijndaelManaged();
                        encrypt.Mode = System.Security.Cryptography.CipherMode.CBC;
                        var saltBytes = System.Text.Encoding.ASCII.GetBytes("TempSalt");  //constant salt
                        var plainText = "";
                        plainText = Helper.GetNodeConfigurationAppSetting("AppCustomerGuid");
                        var key2 = new System.Security.Cryptography.PasswordDeriveBytes(plainText, saltBytes, "SHA1", 2);
                        var encryptor = encrypt.CreateEncryptor(key2.GetBytes(32), key2.GetBytes(16));
                        var memoryStream = new MemoryStream();
                        // Disposing the writer and the crypto stream flushes the final padded
                        // block into memoryStream, so the array is read only after the using block
                        // ends.
                        using (var cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                        using (var streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(encryptedContent);
                        }
                        // Base64Url keeps the token free of +, / and padding characters so it can
                        // travel in URLs.
                        cipherText = Base64Url.Encode(memoryStream.ToArray());
                        if (!encryptedValues.ContainsKey(key.Key))
                        {
                            encryptedValues[key.Key] = new Dictionary<string, object>();
                        }

                        // Each replaced cell becomes an object holding the original value as Key
                        // and the token as EncryptedKey, filed under the row key and then the
                        // column key.
                        var tempValue = new JObject();
                        tempValue.Add("Key", (string)((Dictionary<string, object>)key.Value)[keyIndex]);
                        tempValue.Add("EncryptedKey", cipherText);

                        encryptedValues[key.Key][keyIndex] = tempValue;


                    }
                    catch (Exception e)
                    {
                        // A failure on any cell is logged with the visual unit and set ids and
                        // turned into a generic FoundationsException, which ends the whole
                        // request.
                        string exceptionMessage = string.Format("Exception in DrillThru for VisualUnitid:{0}-{1} and Drillthruid:{2} by {3}", reqDrillThruData.vuId, (visualUnit != null ? visualUnit.Name : "null vu"), reqDrillThruData.drillThruSetId, user.FullName);
                        ErrorHandler.AppHandleError(e, exceptionMessage, "", "");
                        TracerHelper.Info(exceptionMessage + " Exception: " + e, "Platform", "DrillThruVisualUnitWithId");
                        throw new FoundationsException("Could not retrieve object.", "Please try again.", false);
                    }
                }
            }
            idx++;
        }

        // Apply the modifications back into drilldownDT
        foreach (var changes in encryptedValues)
        {
            // These writes happen only after both loops above have finished, so no row dictionary
            // is changed while those loops are enumerating it.
            foreach (var key in changes.Value)
            {
                ((Dictionary<string, object>)drilldownDT[changes.Key])[key.Key] = key.Value;
            }
        }

        response.renderMetadata["mdsColumnData"] = mdsColumnData;
        response.renderMetadata["mdsData"] = mdsData;

        var metaDataDrillThruSet = MetadataDrillThruBL.GetMetadataDrillThruSet(reqDrillThruData.drillThruSetId, true);

        List<DTO_MetadataDrillThruColumn> metadata = new List<DTO_MetadataDrillThruColumn>();
        // default query string.
        string sortNames = string.Empty;
        int? sortCount = 0;
        // Returns the requested sort columns as one comma-separated string in sortNames; sortCount
        // is not read afterwards.
        DrillthruBL.GetSortColumnStr(reqDrillThruData.drillThruDP?.sortColumns, reqDrillThruData.drillThruSetId, reqDrillThruData.vuId, out sortCount, out sortNames);
        var sortNameList = !string.IsNullOrEmpty(sortNames) ? sortNames.Split(',') : null;


        if (sortNameList != null)
        {
            foreach (var filter in sortNameList)
            {
                // Each entry is split into an alias (the text before the first dot) and its
                // bracketed column names. Example: "t1.[Visit Date] desc" gives alias t1, column
                // Visit Date and order desc, while an entry without " desc" sorts asc. Only names
                // that GetMetadataDetails finds for the set become sort columns.
                var regex = new System.Text.RegularExpressions.Regex(@"\[.*?\]");
                var res = regex.Matches(filter);
                var aliasNames = filter.Trim().Split('.');
                var aliasName = (aliasNames != null && aliasNames.Length > 0) ? aliasNames[0] : String.Empty;
                foreach (var column in res)
                {
                    var columnName = column.ToString().Replace("[", "").Replace("]", "");
                    var metaData = MetaDataBL.GetMetadataDetails(reqDrillThruData.drillThruSetId, columnName, -1
                    , aliasName);
                    if (metaData != null)
                    {
                        var mdColumn = new DTO_MetadataDrillThruColumn();
                        mdColumn.FieldName = metaData.FieldName;
                        mdColumn.MetaDataId = metaData.FieldKey;
                        mdColumn.ColumnName = columnName;
                        mdColumn.SqlAliasName1 = aliasName;
                        mdColumn.SortOrder = filter.ToLower().Contains(" desc") ? "desc" : "asc";
                        metadata.Add(mdColumn);
                    }
                }
            }
        }

        response.SortColumns = metadata;


        Response_GetUserData responseUserData = new Response_GetUserData();
        responseUserData.UserObject = user;

        // rowCount is reported as the fixed value 2000, not the number of rows in drilldownDT.
        int maxRowCount = 2000;

        response.rowCount = maxRowCount;

        response.drillThroughDataAsJSON = drilldownDT;

        // Each allow flag is the logged-in user's permission for the matching drill-through
        // operation.
        response.allowAssignDrillView = responseUserData.UserObject.IsFeatureAllowed(Helper.HLOperation.Drillthru_AssignDrillView);
        response.allowDataExport = responseUserData.UserObject.IsFeatureAllowed(Helper.HLOperation.Drillthru_DataExport);
        response.allowPatientLookup = responseUserData.UserObject.IsFeatureAllowed(Helper.HLOperation.Drillthru_PatientLookup);
        response.allowDataFix = responseUserData.UserObject.IsFeatureAllowed(Helper.HLOperation.Drillthru_DataFix);
        response.allowUserNote = responseUserData.UserObject.IsFeatureAllowed(Helper.HLOperation.Drillthru_UserNote);
        response.allowActivePanel = responseUserData.UserObject.IsFeatureAllowed(Helper.HLOperation.Drillthru_ActivePanel);


        string status2 = string.Format("{0} viewed DrillThru details for Visual Unit:{1} and DrillThruSet:{2}.", user.FullName, reqDrillThruData.vuId, reqDrillThruData.drillThruSetId);

        TracerHelper.Info(status2, "Platform", "DrillThruVisualUnitWithId");
        // The audit entry is written before the success check below, so it is recorded even when
        // that check throws.
        AuditBL.AddAudit(user, AuditType.RunDrillThru, status2, null);

        // The request fails when no MDS column metadata came back or mdsData is null.
        bool isDrillthruSuccessful = ((mdsColumnData.Count > 0) && (mdsData != null));
        if (!isDrillthruSuccessful)
        {
            string exceptionMessage = string.Format("Exception while trying to access Drillthru details for VisualUnitid:{0}-{1} and Drillthruid:{2} by {3}", reqDrillThruData.vuId, (visualUnit != null ? visualUnit.Name : "null vu"), reqDrillThruData.drillThruSetId, user.FullName);
            TracerHelper.Info(exceptionMessage, "Platform", "DrillThruVisualUnitWithId");
            throw new FoundationsException(exceptionMessage, "DrillThru Error :" + exceptionMessage, true);
        }
        return response;
    }

          /// <summary>
          /// Preflight for the base route: same option headers, empty body.
          /// </summary>
          [Route("")]
        [HttpOptions]
        public IActionResult ClearDrillThruCacheOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        } 

        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        public DrillThruAutoNext_Drillthru Drillthru([FromBody] ValtaTo.BusinessLayer.Utils.FoundationsRequest.DrillThruVisualUnitWithId reqDrillThruData)
        {
            DrillThruAutoNext_Drillthru response = new DrillThruAutoNext_Drillthru();

            // All of the work is done by DrillthruBL.Drillthru; its result is wrapped through the
            // response type's constructor, replacing the object created above.
            response = new (DrillthruBL.Drillthru(reqDrillThruData, ControllerHelper.GetLoggedInUser(Request)));

            return response;
        }
        [Route("export")]
        [HttpPost]
        [RequiresAuthentication]
        public DrillthruManagerApiDTO_ExportVUDrillThruDataResponse DrillthruExport([FromBody] DrillthruManagerApiDTO_ExportVUDrillThruDataRequest clientDtoRequest)
        {
            // Copies the client DTO into the business-layer request field by field. drillThruDP,
            // its dimDPs list and InputSearchList on the new request are written to without being
            // created here. clientDtoRequest.drillThruDP and its dimDPs must be non-null for the
            // loop below.
            DTO_ExportVUDrillThruDataRequest exportVUDrillThruDataRequest = new DTO_ExportVUDrillThruDataRequest();
            exportVUDrillThruDataRequest.vuId = clientDtoRequest.vuId;
            exportVUDrillThruDataRequest.vuTempId = clientDtoRequest.vuTempId;
            exportVUDrillThruDataRequest.cellId = clientDtoRequest.cellId;
            exportVUDrillThruDataRequest.cellValue = clientDtoRequest.cellValue;
            exportVUDrillThruDataRequest.pageSize = clientDtoRequest.pageSize;
            exportVUDrillThruDataRequest.pageNumber = clientDtoRequest.pageNumber;
            exportVUDrillThruDataRequest.drillThruDP.cellId = clientDtoRequest.drillThruDP.cellId;
            exportVUDrillThruDataRequest.drillThruDP.meId = clientDtoRequest.drillThruDP.meId;
            // The client's drillThruDP.vuId is stored in vuDeId.
            exportVUDrillThruDataRequest.drillThruDP.vuDeId = clientDtoRequest.drillThruDP.vuId;
            exportVUDrillThruDataRequest.drillThruDP.sortColumns = clientDtoRequest.drillThruDP.sortColumns;
            foreach (var dimDp in clientDtoRequest.drillThruDP.dimDPs)
            {
                DTO_DrillThruDimDP dto_DrillThruDimDP = new DTO_DrillThruDimDP();
                dto_DrillThruDimDP.mdId = dimDp.mdId;
                dto_DrillThruDimDP.mdBId = dimDp.mdBId;
                dto_DrillThruDimDP.val = dimDp.val;
                dto_DrillThruDimDP.drill = dimDp.drill;
                exportVUDrillThruDataRequest.drillThruDP.dimDPs.Add(dto_DrillThruDimDP);
            }
            exportVUDrillThruDataRequest.drillThruSetId = clientDtoRequest.drillThruSetId;
            exportVUDrillThruDataRequest.dashBoardId = clientDtoRequest.dashBoardId;
            exportVUDrillThruDataRequest.drillThruSearchString = clientDtoRequest.drillThruSearchString;
            // Search values are copied only when the client sent a non-empty list.
            if (clientDtoRequest.InputSearchList != null && clientDtoRequest.InputSearchList.Count() > 0)
            {
                foreach (var InputSearchList in clientDtoRequest.InputSearchList)
                {
                    SearchColumnValues searchColumnValues = new SearchColumnValues();
                    searchColumnValues.MetadataId = InputSearchList.MetadataId;
                    searchColumnValues.InputValue = InputSearchList.InputValue;
                    exportVUDrillThruDataRequest.InputSearchList.Add(searchColumnValues);
                }
            }


            // Only rowCount and fileGuid reach the client; fileGuid is the value DownloadCSV later
            // takes to fetch the stored CSV.
            DTO_ExportVUDrillThruData vuDrillThruData = DrillthruBL.exportDrillthru(exportVUDrillThruDataRequest, ControllerHelper.GetLoggedInUser(Request));


            DrillthruManagerApiDTO_ExportVUDrillThruDataResponse
            responseDto = new DrillthruManagerApiDTO_ExportVUDrillThruDataResponse();
            responseDto.rowCount = vuDrillThruData.rowCount;
            responseDto.fileGuid = vuDrillThruData.fileGuid;
            return responseDto;
        }

        [Route("SetDrillThruSetDefaultForMeasure")]
        [HttpPut]
        [RequiresAuthentication]
        public ApiDTO_ResponseSetDrillThruSetDefaultForMeasure SetDrillThruSetDefaultForMeasure([FromForm] ApiDTO_SetDrillThruSetDefaultForMeasure request)
        {
            var response = new ApiDTO_ResponseSetDrillThruSetDefaultForMeasure();
            var user = ControllerHelper.GetLoggedInUser(Request);
            // Maps the form post into the business request; the detail id comes from
            // drillThruDP.vuDeId, and the previous set id is passed as OldDrillThruSetId.
            DTO_ReqSetDrillThruSetDefaultForMeasure reqSetDrillThruSetDefaultForMeasure = new DTO_ReqSetDrillThruSetDefaultForMeasure();
            reqSetDrillThruSetDefaultForMeasure.VisualUnitDetailId = request.drillThruDP.vuDeId;
            reqSetDrillThruSetDefaultForMeasure.DrillThruSetId = request.drillThruSetId;
            reqSetDrillThruSetDefaultForMeasure.VisualUnitId = request.visualUnitId;
            reqSetDrillThruSetDefaultForMeasure.SortColumns = request.drillThruDP.sortColumns;
            reqSetDrillThruSetDefaultForMeasure.OldDrillThruSetId = request.oldDrillThruSetId;
            DTO_SetDrillThruSetDefaultForMeasure replaceDrillThruSets = VisualUnitDrillThruBL.SetDrillThruSetDefaultForMeasure(reqSetDrillThruSetDefaultForMeasure, user);
            // Nothing from replaceDrillThruSets is copied into the response, which is returned as
            // constructed.
            return response;

        }


        /// <summary>
        /// Streams a CSV produced by the export action. A failure does not return an HTTP error;
        /// instead it writes an HTML script that calls parent.valtaToWorkspace.exportFileResponse
        /// with the status and the message, which reaches the parent window when the response is
        /// loaded in a frame.
        /// </summary>
        [HttpGet]
        [Route("DownloadCSV")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        [RequiresAuthorizationFor(new Helper.HLOperation[] { Helper.HLOperation.Drillthru_DataExport }, true)]
        public ActionResult downloadFile([FromQuery]int vuId, string fileGuid)
        {
            var context = Request.HttpContext;
            var user = ControllerHelper.GetLoggedInUser(Request);
            int status = 0;
            string message1 = string.Empty; 
            Guid g = Guid.Empty;
            // The checks run in order and the first failure sets the message: a negative vuId,
            // then an unparsable GUID, then an unknown visual unit, then a missing stored file.
            if (!(vuId > -1))
            {
                message1 = "Missing or invalid Report ID.";
            }
            else if (!Guid.TryParse(fileGuid, out g))
            {
                message1 = "Missing or invalid File GUID.";
            }
            else
            {

                DTO_VisualUnit visualUnit = VisualUnitBL.GetVisualUnit(vuId, user, "displaytime", false, false);
                if (visualUnit != null)
                {
                    // The stored file is located by the GUID together with the csv type and the
                    // Export module.
                    DTO_ObjectStorageAbstraction refrencedObj = new DTO_ObjectStorageAbstraction();
                    refrencedObj.consumingtype = "csv";
                    refrencedObj.guid = g;
                    refrencedObj.functionalmodule = Helper.FunctionalModule.Export;
                    refrencedObj = AbstractionBL.ReadObject(refrencedObj);
                    // < and > become LT and GT before the name is cleaned, and an empty cleaned
                    // name falls back to csv.csv. Example: a unit named "Age<18" downloads as
                    // "AgeLT18.csv" if GetCleanFileName leaves it unchanged.
                    string vuName = visualUnit.Name.Replace("<", "LT").Replace(">", "GT");
                    if (refrencedObj.objectfound)
                    {

                        string downloadedFileName = Helper.GetCleanFileName(vuName); ;
                        if (String.IsNullOrEmpty(downloadedFileName))
                        {
                            downloadedFileName = "csv.csv";
                        }
                        else
                        {
                            downloadedFileName = downloadedFileName + ".csv";
                        }
                        return File(refrencedObj.readobjectbuffer, Helper.GetMimeMapping(downloadedFileName), downloadedFileName);
                    }
                    else
                    {
                        message1 = "Export file not found.";
                    }
                }
                else
                {
                    message1 = "Report ID is not found.";
                }
            }

            if (status == 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<script language='javascript' type='text/javascript'>");
                // The message is quote-escaped because it is placed inside a single-quoted script
                // string.
                sb.AppendFormat("parent.valtaToWorkspace.exportFileResponse({0},'{1}');", status, Helper.Replace(message1, Helper.ReplaceType.ESCAPEQUOTES));
                sb.Append("</script>");

                context.Response.ContentType = "text/html";
                context.Response.WriteAsync(sb.ToString());
            }


            return new EmptyResult();
        }

        /// <summary>
        /// Runs the visual unit's table query, saves the result as an Excel file and returns its
        /// Guid and FileName for GetExportedReport. A null result or empty reportData throws. The
        /// error hint is looked up by the message text, so that text must stay a key in
        /// Validation_err_message_hints.
        /// </summary>
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        [Route("ExportXlsx")]
        public ExcelReportApiDTO ExportReport([FromBody] RunVisualUnitWithId clientDtoRequest)
        {
            ExcelReportApiDTO dtoResponse = new ExcelReportApiDTO();
            var user = ControllerHelper.GetLoggedInUser(Request);
            var response = (Responses.RunVisualUnitWithId)RunVUBL.RunVisualUnitBase._RunVisualUnitTableWithId(clientDtoRequest, user, true);
            if (response != null)
            {
                if (!response.reportData.IsNullOrEmpty())
                {
                    var widgetDTO = new ExportBL().SaveVisualUnitAsExcel(clientDtoRequest.visualUnitId, response.reportData);
                    dtoResponse.Guid = widgetDTO.Guid;
                    dtoResponse.FileName = widgetDTO.FileName;
                }
                else
                {
                    throw new FoundationsException("Retrieving report data failed.", ExportBL.Validation_err_message_hints["Retrieving report data failed."], false);
                }

            }
            else
            {
                throw new FoundationsException("Retrieving report data failed.", ExportBL.Validation_err_message_hints["Retrieving report data failed."], false);
            }

            return dtoResponse;
        }

        /// <summary>
        /// Returns a stored Excel export. The record is found by the file name guid + ".xlsx", then
        /// read through AbstractionBL with the ExcelReport module and the xlsx type. The download
        /// is named from the fileName query value plus .xlsx, and its MIME type comes from the
        /// stored filename.
        /// </summary>
        [AuditThisAPICall]
        [HttpGet]
        [RequiresAuthentication]
        [Route("Report/{guid}")]
        public ActionResult GetExportedReport([FromRoute] string guid, [FromQuery] string fileName)
        {
            string fileExtension = ".xlsx";

            // An empty guid is rejected with status Unauthorized before any storage lookup.
            if (string.IsNullOrEmpty(guid))
            {
                throw new FoundationsException(System.Net.HttpStatusCode.Unauthorized, "Invalid Input.", ExportBL.Validation_err_message_hints["Invalid Input."], false);
            }
            HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            DTO_ObjectStorageAbstraction dto_objstorage = AbstractionDAL.ReadALObjectFromDBUsingFileName(guid + fileExtension);
            dto_objstorage.functionalmodule = Helper.FunctionalModule.ExcelReport;
            dto_objstorage.consumingtype = "xlsx";
            dto_objstorage = AbstractionBL.ReadObject(dto_objstorage);
            // A missing record or a null buffer ends in "No Report found to export.", whose hint
            // must exist under that exact key.
            if (dto_objstorage == null || dto_objstorage.readobjectbuffer == null)
            {
                throw new FoundationsException("No Report found to export.", ExportBL.Validation_err_message_hints["No Report found to export."], false);
            }
            // The stream is handed to File, which disposes it after the response has been written.
            MemoryStream memoryStream = new MemoryStream(dto_objstorage.readobjectbuffer);
            result.Content = new StreamContent(memoryStream);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue(Helper.GetMimeMapping(dto_objstorage.fromFile));
            TracerHelper.Info("Report exported successfully with guid: " + guid, "Platform", "GetExportedReport");
            return File(memoryStream, Helper.GetMimeMapping(dto_objstorage.filename), fileName + fileExtension);
        }

}
