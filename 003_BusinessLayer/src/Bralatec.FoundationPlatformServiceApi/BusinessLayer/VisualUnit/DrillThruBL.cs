using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.RunVUBL;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static ValtaTo.Utilities.Helper;
using EPPlus = Foundations.CommonPlatform.DataLayer;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;

namespace ValtaTo.BusinessLayer {
    /// <summary>
    /// Drillthru Business Layer
    /// </summary>
    public class DrillthruBL {

        #region Constants

        /// <summary>
        /// Label of the total cell. Dimension values equal to it are skipped when building
        /// drill-thru filters.
        /// </summary>
        private const string totalDisplayString = "Aggregate";

        /// <summary>
        /// The PatientKey.
        /// </summary>
        public const string PatientKey = "PatientKey";

        /// <summary>
        /// The ExamKey.
        /// </summary>
        public const string ExamKey = "ExamKey";

        /// <summary>
        /// The HelpRequestId.
        /// </summary>
        public const string HelpRequestId = "Help Request Id";

        /// <summary>
        /// The MRN.
        /// </summary>
        public const string MRN = "MRN";

        /// <summary>
        /// The AccessionNumber.
        /// </summary>
        public const string AccessionNumber = "Accession Number";

        /// <summary>
        /// The cath pci key
        /// </summary>
        public const string CathpciKey = "Cath PCI Case No.";

        /// <summary>
        /// The ICD key
        /// </summary>
        public const string ICDKey = "ICD Case No.";
        /// <summary>
        /// The EncounterId.
        /// </summary>
        public const string EncounterId = "Encounter Id";

        /// <summary>
        /// The casetype
        /// </summary>
        public const string CaseType = "Case Type";
        /// <summary>
        /// FormStatus
        /// </summary>
        public const string FormStatus = "Clinical Report Status";
        /// <summary>
        /// ProtocolFormStatus
        /// </summary>
        public const string ProtocolFormStatus = "Protocol Status";
        /// <summary>
        /// The ImagingType.
        /// </summary>
        public const string ImagingType = "Imaging Type";
        /// <summary>
        /// ExportColumnDelimiter
        /// </summary>
        public const string ExportColumnDelimiter = ",";

        /// <summary>
        /// ExportRowDelimiter
        /// </summary>
        public const string ExportRowDelimiter = "\r\n";

        /// <summary>
        /// ExportTextQualifier
        /// </summary>
        public const string ExportTextQualifier = "\"";

        /// <summary>
        /// ExportEscapeTextQualifier
        /// </summary>
        public const string ExportEscapeTextQualifier = @"\""";

        /// <summary>
        /// ExportTextQualifier
        /// </summary>
        public const string ExportTextQualifierDoubleCommas = "\"\"";

        #endregion
        
        /// <summary> 
        /// Drillthru the specified client dto request.
        /// </summary>
        /// <param name="clientDtoRequest">The client dto request.</param>
        /// <param name="userContext">The user context.</param>
        /// <returns></returns>
        public static FoundationsResponse.DrillThruVisualUnitWithId Drillthru(FoundationsRequest.DrillThruVisualUnitWithId clientDtoRequest, DTO_User userContext) {
            // On failure, displayMessage is set and the status is Failed. On success, the status
            // code is Success.
            FoundationsResponse.DrillThruVisualUnitWithId drillThruVisualUnitWithId = new FoundationsResponse.DrillThruVisualUnitWithId();

            try {

                int visualUnitId = clientDtoRequest.vuId;
                int vuTempId = clientDtoRequest.vuTempId;

                bool isDatatypeNumeric = false;
                string sortColumnsStr;

                int? defaultDrillThruSetId;
                // Sort columns are passed only when the request holds at least one. The default
                // set id comes back only when no sort string came from the request.
                GetSortColumnStr(clientDtoRequest.drillThruDP?.sortColumns?.Count > 0 ? clientDtoRequest.drillThruDP.sortColumns : null, clientDtoRequest.drillThruSetId, visualUnitId, out defaultDrillThruSetId, out sortColumnsStr);

                //if action type is set to default type then lets get default drill thru id
                if (!string.IsNullOrEmpty(clientDtoRequest.drillThruActionType) && SetDefaultDrillThru(clientDtoRequest.drillThruActionType.ToLower()) && defaultDrillThruSetId.HasValue)
                { clientDtoRequest.drillThruSetId = defaultDrillThruSetId.Value; }
                else if (!string.IsNullOrEmpty(clientDtoRequest.drillThruActionType) && !SetDefaultDrillThru(clientDtoRequest.drillThruActionType)) defaultDrillThruSetId = clientDtoRequest.drillThruSetId;

                var pastDrillThruVUD = default(List<DTO_VisualUnitDetail>);

                Request_DrillThruVisualUnitWithId drillThruVisualUnitWithIdRequest = new Request_DrillThruVisualUnitWithId();
                drillThruVisualUnitWithIdRequest.DashboardId = clientDtoRequest.dashBoardId;
                // A vuTempId of -1 means there is no temporary visual unit, and the saved
                // visualUnitId is used.
                drillThruVisualUnitWithIdRequest.VisualUnitId = vuTempId != -1 ? vuTempId : visualUnitId;
                // The measure id falls back to -1 when drillThruDP is absent, but the loops below
                // still read drillThruDP.dimDPs and meId.
                drillThruVisualUnitWithIdRequest.MeasureId = clientDtoRequest.drillThruDP != null ? clientDtoRequest.drillThruDP.meId : -1;
                drillThruVisualUnitWithIdRequest.DrillThruValues = new List<DTO_VisualUnitDrillThruValue>();
                drillThruVisualUnitWithIdRequest.DrillThruSetId = clientDtoRequest.drillThruSetId;
                drillThruVisualUnitWithIdRequest.PageSize = clientDtoRequest.pageSize;
                drillThruVisualUnitWithIdRequest.PageNumber = clientDtoRequest.pageNumber;
                drillThruVisualUnitWithIdRequest.DrillThruForExport = false;
                drillThruVisualUnitWithIdRequest.drillThruSearchString = clientDtoRequest.drillThruSearchString;
                drillThruVisualUnitWithIdRequest.callerType = clientDtoRequest.callerType;
                drillThruVisualUnitWithIdRequest.SortColumns = sortColumnsStr;

                if (clientDtoRequest.drilldownDP != null)
                {
                    var vu = VisualUnitBL.GetVisualUnit(visualUnitId, userContext, "runtime", false, false);
                    // Each X axis detail is cloned before it is kept, so the list later returned
                    // in pastDrillThruVUD holds separate objects from vu.XAxisList.
                    pastDrillThruVUD = vu.XAxisList.Select(item => (DTO_VisualUnitDetail)item.Clone()).ToList();
                    drillThruVisualUnitWithIdRequest.dynamicFilters = RunVisualUnitBase.getDrillDownFilters(vu
                      , new DrillThruDP()
                      {
                          cellId = clientDtoRequest.drilldownDP.cellId
                      ,
                          dimDPs = clientDtoRequest.drilldownDP.dimDPs.Select(x => new DTO_DrillThruDimDP()
                          {
                              drill = x.drill
                      ,
                              mdBId = x.mdBId
                      ,
                              mdId = x.mdId
                      ,
                              val = x.val
                          }).ToList()
                      ,
                          meId = clientDtoRequest.drilldownDP.meId
                      ,
                          vuDeId = clientDtoRequest.drilldownDP.vuDeId
                      ,
                          sortColumns = clientDtoRequest.drilldownDP.sortColumns
                      }
                    );
                }

                // The client's previous axis list is forwarded only when a drill-thru data point
                // is present.
                drillThruVisualUnitWithIdRequest.pastAxisList = clientDtoRequest.drillThruDP != null ? clientDtoRequest.pastDrillThruVUD : null;

                var metadataDataType = HLDataType.String;

                if (!clientDtoRequest.drillThruSearchString.IsNullOrEmpty())
                {
                    // Both the client request and the outgoing request are reset to page 1.
                    // clientDtoRequest.pageNumber is read again later for the record window and
                    // the paging label.
                    clientDtoRequest.pageNumber = 1;
                    drillThruVisualUnitWithIdRequest.PageNumber = 1;
                }
                drillThruVisualUnitWithIdRequest.InputSearchList = clientDtoRequest.InputSearchList;

                foreach (var dimDP in clientDtoRequest.drillThruDP.dimDPs)
                {
                    // The "Aggregate" total label is not a real dimension value, so it is not sent
                    // as a filter.
                    if (dimDP.val == totalDisplayString) continue;

                    DTO_VisualUnitDrillThruValue drillThruValue = new DTO_VisualUnitDrillThruValue();
                    drillThruValue.MetaDataId = dimDP.mdId;
                    drillThruValue.MetaDataBinId = dimDP.mdBId;
                    drillThruValue.FilterValue = dimDP.val;
                    drillThruVisualUnitWithIdRequest.DrillThruValues.Add(drillThruValue);
                }
                var visualUnitDTO = default(DTO_VisualUnit);
                // The unit is loaded in "displaytime" mode here, unlike the "runtime" load used
                // for drill-down filters.
                visualUnitDTO = VisualUnitBL.GetVisualUnit(vuTempId != -1 ? vuTempId : visualUnitId, userContext, "displaytime", false, false);
                if (visualUnitDTO is not null)
                {
                    var drillthrudetails = visualUnitDTO.MeasureList.Where(dim => dim.MetaDataId == clientDtoRequest.drillThruDP.meId);
                    if (!Helper.IsNullOrEmpty(drillthrudetails))
                    {
                    metadataDataType = drillthrudetails.FirstOrDefault().MetaData.DataType;
                        if (drillthrudetails.FirstOrDefault() != null && metadataDataType == HLDataType.String && clientDtoRequest.InputSearchList != null && clientDtoRequest.InputSearchList.Count > 0)
                    {
                        isDatatypeNumeric = true;
                    }
                    }
                }
                var drillthruGridPagination = (string)AppSettingBL.GetAppSettingValue("EnableDrillthruPagination", "No");

                // metadataDataType stays String when no visual unit or matching measure is found,
                // so lazy loading is on by default.
                bool lazyLoadingForDuration = metadataDataType == HLDataType.String;
                var dtResult = VisualUnitBL.DrillThruVisualUnitWithId(drillThruVisualUnitWithIdRequest, userContext, lazyLoadingForDuration);

                if (dtResult is not null && dtResult.DrillThruData is not null)
                {
                    DataSet drillThruData = dtResult.DrillThruData;
                    sortColumnsStr = dtResult.sortColumns;

                    var sequenceColumnDataTypes = dtResult.sequenceColumn_DataTypes;
                    var gridColumnEmptyColors = dtResult.sequenceColumn_emptycolors;
                    var gridColumnJavascriptTarget = dtResult.sequenceColumn_JavascriptTarget;

                    var userType = UserType.Temp;
                    var response_getUserData = new Response_GetUserData();
                    response_getUserData.UserObject = userContext;
                    userType = userContext.UserTypeNum;

                    // If the dataset has no TotalRows column, the count defaults to 2000. An empty
                    // result counts as 1, so the table branch runs rather than the no-data
                    // message. Only a TotalRows value of zero or less reaches the "No data found."
                    // branch.
                    var recordTotalRows = 2000;

                    if (drillThruData != null)
                    {
                        if (ValtaTo.Utilities.Helper.GetDataSetRowCount(drillThruData) == 0)
                        {
                            recordTotalRows = 1;
                        }
                        foreach (DataRow drillthruRow in Helper.GetDataSetRows(drillThruData))
                        {
                            // Only the first row is read: it carries the total row count, and the
                            // loop breaks after it.
                            recordTotalRows = drillthruRow.Table.Columns.Contains("TotalRows") ? Helper.ConvertToInt32(Helper.GetDataRowFieldValue(drillthruRow, "TotalRows")) : recordTotalRows;
                            break;
                        }
                    }

                    // pagination values
                    int pageSize = clientDtoRequest.pageSize;
                    int pageNumber = clientDtoRequest.pageNumber;

                    //drill through values
                    var htmlDrillThroughData = new System.Text.StringBuilder();
                    var htmlDrillThroughInfo = new System.Text.StringBuilder();
                    var htmlDrillThroughSetHtml = new System.Text.StringBuilder();

                    Dictionary<string, object> jsonDrillThroughData = new Dictionary<string, object>();
                    var displayTotalPages = 1;

                    var mdsHrefsData = MetaDataBL.getMDSColumnsRenderMetadataJSON(clientDtoRequest.drillThruSetId, clientDtoRequest.drillThruDP.meId);
                    // mdsData is passed through unchanged to renderMetadata["mdsData"].
                    var mdsData = MetaDataBL.getMDSRenderMetadataJSON(clientDtoRequest.drillThruSetId, clientDtoRequest.drillThruDP.meId);

                    if (recordTotalRows > 0)
                    {

                        int minRecordNo = 1;
                        int maxRecordNo = 10;

                        if ((sortColumnsStr).IsNullOrEmpty())
                        {
                            // Example: pageSize 25 and pageNumber 3 give minRecordNo 51 and
                            // maxRecordNo min(75, recordTotalRows). When a sort string is present,
                            // the defaults 1 and 10 stay in place.
                            minRecordNo = ((pageSize) * (pageNumber)) - (pageSize) + 1; //The minimum record to display: Inclusive
                            maxRecordNo = ((pageSize) * (pageNumber)) > (recordTotalRows) ? (recordTotalRows) : ((pageSize) * (pageNumber)); //The maximum record to display: Inclusive    
                        }

                        //Get Drillthru info
                        if (visualUnitDTO != null)
                        {
                            var helpdrillthruinfo = visualUnitDTO.MeasureList.Where((dim) => dim.MetaDataId == clientDtoRequest.drillThruDP.meId);

                            if (!Helper.IsNullOrEmpty(helpdrillthruinfo))
                            {
                                var drilldown_cellvalue = "";

                                var drilldown_measurename = clientDtoRequest.CurrentClickedMeasure;
                                foreach (var drillthrudetail in visualUnitDTO.MeasureList)
                                {
                                    var formatteddrillthroughmeasurename = RunVUHelper.GetFormattedMeasureName(drillthrudetail);
                                    if (formatteddrillthroughmeasurename == clientDtoRequest.CurrentClickedMeasure)
                                    {
                                        // The measure name and the cell value are both
                                        // HTML-encoded. The closing spans are appended to the
                                        // second argument.
                                        drilldown_cellvalue = string.Format("<span class='highlightMeasureVAl' >{0}: <span id='highlightMeasureVAl_" + clientDtoRequest.vuId.ToString() + "'>{1}"
                                            , Encode(clientDtoRequest.CurrentClickedMeasure, EncodeType.HtmlEncode), Encode(clientDtoRequest.cellValue, EncodeType.HtmlEncode) + "</span></span>&nbsp;");
                                        // The info list is cleared so that the clicked measure
                                        // becomes its first entry. Only the first matching measure
                                        // is used.
                                        drillThruVisualUnitWithId.DrillThruInfo.Clear();
                                        drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>(clientDtoRequest.CurrentClickedMeasure, clientDtoRequest.cellValue));

                                        break;
                                    }

                                }
                                if (clientDtoRequest.isSummaryReport)
                                {
                                    htmlDrillThroughInfo.AppendFormat("<span class='label hide'>Value</span>  <span class='value'>{0}{1}</span>", drilldown_cellvalue, Encode(clientDtoRequest.MeasureListValue, EncodeType.HtmlEncode));
                                    string measureList = clientDtoRequest.MeasureListValue;
                                    // The split is limited to two parts, so the value may contain
                                    // colons. For example, "Total: 12:30" gives key "Total" and
                                    // value "12:30". The pair is added only when both parts are
                                    // non-empty.
                                    var totalbarmeasureKeyVal = measureList.Split(new[] { ':' }, 2);
                                    string measureKey = totalbarmeasureKeyVal[0].Trim();
                                    string measureValue = totalbarmeasureKeyVal.Length > 1 ? totalbarmeasureKeyVal[1].Trim() : "";

                                    if (!string.IsNullOrEmpty(measureKey) && !string.IsNullOrEmpty(measureValue))
                                    {
                                        drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>(measureKey, measureValue));
                                    }

                                }

                                else
                                {
                                    htmlDrillThroughInfo.AppendFormat("<span class='label'>Value</span>: <span class='value'>{0}</span>", Encode(clientDtoRequest.cellValue, EncodeType.HtmlEncode));
                                    drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>("Value", clientDtoRequest.cellValue));
                                }
                                if (clientDtoRequest.isSummaryReport)
                                {
                                    if (clientDtoRequest.vudetails_viewerType == (int)VisualUnitViewerType.TotalBarChart)
                                    {
                                        // TotalBarChart reads the second measure, at index 1, so
                                        // MeasureList must hold at least two entries.
                                        var firstdrillthrudetail = visualUnitDTO.MeasureList[1];
                                        htmlDrillThroughInfo.AppendFormat("<span class='label hide'>Measure</span> <span class='value hide'>{0} {1}</span>", firstdrillthrudetail.AggregateFunction.ToString(), firstdrillthrudetail.MetaData.FieldName);
                                        drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>("Measure", string.Format("{0} {1}", firstdrillthrudetail.AggregateFunction.ToString(), firstdrillthrudetail.MetaData.FieldName)));

                                    }
                                }
                                if (!clientDtoRequest.isSummaryReport)
                                {
                                    if (clientDtoRequest.vudetails_viewerType == (int)VisualUnitViewerType.TotalBarChart)
                                    {
                                        var firstdrillthrudetail = visualUnitDTO.MeasureList[1];
                                        htmlDrillThroughInfo.AppendFormat("<span class='label '>Measure</span>: <span class='value '>{0} {1}</span>", firstdrillthrudetail.AggregateFunction.ToString(), firstdrillthrudetail.MetaData.FieldName);
                                        drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>("Measure", string.Format("{0} {1}", firstdrillthrudetail.AggregateFunction.ToString(), firstdrillthrudetail.MetaData.FieldName)));

                                    }
                                    else
                                    {
                                        htmlDrillThroughInfo.AppendFormat("<span class='label '>Measure</span>: <span class='value '>{0} {1}</span>", helpdrillthruinfo.First().AggregateFunction.ToString(), helpdrillthruinfo.First().MetaData.FieldName);
                                        drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>("Measure", string.Format("{0} {1}", helpdrillthruinfo.First().AggregateFunction.ToString(), helpdrillthruinfo.First().MetaData.FieldName)));

                                    }
                                }

                            }

                            foreach (FoundationsResponse.DrillThruDimDP drillThruDimDP in clientDtoRequest.drillThruDP.dimDPs)
                            {
                                var selecteddimensionlist = visualUnitDTO.XAxisList.Where((dim) => dim.MetaDataId == drillThruDimDP.mdId);
                                if (!Helper.IsNullOrEmpty(selecteddimensionlist))
                                {
                                    // X axis values are cut to 50 characters plus "...", and Y
                                    // axis values to 75, before tildes are removed. The label is
                                    // the bin name when set, otherwise the field name.
                                    htmlDrillThroughInfo.AppendFormat("<span class='label'>{0}</span>: <span class='value'>{1}</span>", string.IsNullOrEmpty(selecteddimensionlist.First().MetaDataBin.Name) ? selecteddimensionlist.First().MetaData.FieldName : selecteddimensionlist.First().MetaDataBin.Name
                                        , Encode(RunVUHelper.RemoveTildeChar((drillThruDimDP.val.Length > 50) ? drillThruDimDP.val.Substring(0, 50) + "..." : drillThruDimDP.val).value, EncodeType.HtmlEncode));
                                    drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>(string.IsNullOrEmpty(selecteddimensionlist.First().MetaDataBin.Name) ? selecteddimensionlist.First().MetaData.FieldName : selecteddimensionlist.First().MetaDataBin.Name
                                        , string.Format("{0}", RunVUHelper.RemoveTildeChar((drillThruDimDP.val.Length > 50) ? drillThruDimDP.val.Substring(0, 50) + "..." : drillThruDimDP.val).value)));
                                }
                                else
                                {
                                    // The Y axis is searched only when no X axis dimension matches
                                    // the id.
                                    selecteddimensionlist = visualUnitDTO.YAxisList.Where((dim) => dim.MetaDataId == drillThruDimDP.mdId);
                                    if (!Helper.IsNullOrEmpty(selecteddimensionlist))
                                    {
                                        htmlDrillThroughInfo.AppendFormat("<span class='label'>{0}</span>: <span class='value'>{1}</span>", string.IsNullOrEmpty(selecteddimensionlist.First().MetaDataBin.Name) ? selecteddimensionlist.First().MetaData.FieldName : selecteddimensionlist.First().MetaDataBin.Name
                                            , Encode(RunVUHelper.RemoveTildeChar((drillThruDimDP.val.Length > 75) ? drillThruDimDP.val.Substring(0, 75) + "..." : drillThruDimDP.val).value, EncodeType.HtmlEncode));
                                        drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>(string.IsNullOrEmpty(selecteddimensionlist.First().MetaDataBin.Name) ? selecteddimensionlist.First().MetaData.FieldName : selecteddimensionlist.First().MetaDataBin.Name
                                            , string.Format("{0}", RunVUHelper.RemoveTildeChar((drillThruDimDP.val.Length > 75) ? drillThruDimDP.val.Substring(0, 75) + "..." : drillThruDimDP.val).value)));

                                    }

                                }
                            }
                            if (clientDtoRequest.vudetails_viewerType == (int)VisualUnitViewerType.TotalBarChart)
                            {
                                var categorydrillthrudetail = visualUnitDTO.MeasureList[1];
                                htmlDrillThroughInfo.AppendFormat("<br><span class='label'>Value</span>: <span class='value'>{0}</span>", Encode(clientDtoRequest.cellValuecategoryName, EncodeType.HtmlEncode));
                                drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>("Value", clientDtoRequest.cellValuecategoryName));
                                htmlDrillThroughInfo.AppendFormat("<span class='label'> Measure</span>: <span class='value'>{0} {1}</span>", helpdrillthruinfo.First().AggregateFunction.ToString(), helpdrillthruinfo.First().MetaData.FieldName);
                                drillThruVisualUnitWithId.DrillThruInfo.Add(new KeyValuePair<string, string>("Measure", string.Format("{0} {1}", helpdrillthruinfo.First().AggregateFunction.ToString(), helpdrillthruinfo.First().MetaData.FieldName)));

                            }

                        }
                        bool patientlookup = false;
                        patientlookup = (bool)AppSettingBL.GetAppSettingValue("PatientLookup", "Yes");
                        htmlDrillThroughData.AppendFormat("<div id='vu_table_drill_wrapper_{0}' class='vu-table-drill-wrapper'>", visualUnitId);
                        htmlDrillThroughData.AppendFormat("<table id='vu_table_drill_{0}' class='vu-table-drill table-vu-drill-bottom'>", visualUnitId);

                        var drillThroughColumnCounter = 0;
                        //build the thead for vu drill through
                        htmlDrillThroughData.Append("<thead>");
                        htmlDrillThroughData.Append("<tr class='vu-table-drill-header'>");
                        htmlDrillThroughData.Append("</tr>");
                        htmlDrillThroughData.Append("</thead>");

                        htmlDrillThroughData.Append("<tbody>");

                        //build the tbody for vu drill through
                        var customRowNumber = 1;
                        htmlDrillThroughData.Append("</tbody>");
                        htmlDrillThroughData.Append("</table>");
                        htmlDrillThroughData.Append("</div>");

                        //Get the formatted drillthrough data as JSON
                        var globalDateTimeFormat = (string)EPPlus.AppSettingDAL.AppSettingValue("GlobalDateFormat", "M/d/yyyy h:mm:ss tt");
                        // The offset is minRecordNo - 1, so page 3 at 25 rows per page starts at
                        // row index 50 and takes 25 rows.
                        jsonDrillThroughData = Helper.DataSetToJSON(drillThruData, globalDateTimeFormat, minRecordNo - 1, pageSize);

                        var drillThruSets = VisualUnitDrillThruBL.GetDrillThruSets(clientDtoRequest.drillThruDP.meId, userContext);
                        if (drillThruSets.Status.OperationStatus == MessageStatus.StatusType.Successful)
                        {
                            if (drillThruSets.DrillThruSets.Count > 0)
                            {
                                // The system default set is chosen only when the client sent -1
                                // and GetSortColumnStr found no default set, or found one with id
                                // -1.
                                if (clientDtoRequest.drillThruSetId == -1 && (!defaultDrillThruSetId.HasValue || defaultDrillThruSetId.Value == -1))
                                {
                                    var defaultSystemDrillThru = drillThruSets.DrillThruSets.Where(x => x.IsSystemDefault)?.FirstOrDefault();
                                    if (defaultSystemDrillThru != null)
                                    {
                                        clientDtoRequest.drillThruSetId = defaultSystemDrillThru.Id;
                                    }
                                }
                                drillThruVisualUnitWithId.DrillThruSets = drillThruSets.DrillThruSets;

                            }
                        }

                        // The set selector is rendered only for users who may edit drill-thru sets
                        // or assign templates. The current set is marked selected.
                        if (userContext.IsFeatureAllowed(HLOperation.FP_DrillThruSet_Edit) || userContext.IsFeatureAllowed(HLOperation.FP_VisualUnitAnalytics_AssignDrillThruTemplate))
                        {
                            htmlDrillThroughSetHtml.AppendFormat("<select id='vu_drill_thru_set_{0}' onchange=\"javascript:valtaToWorkspaceVU.changeDrillThruSet(this, {1}); return false;\">", visualUnitId, visualUnitId);
                            foreach (var drillThruSet in drillThruSets.DrillThruSets)
                            {
                                htmlDrillThroughSetHtml.AppendFormat("<option value='{0}' {1}>{2}</option>"
                                    , drillThruSet.Id
                                    , drillThruSet.Id == clientDtoRequest.drillThruSetId ? "selected" : ""
                                    , Encode(drillThruSet.SetName, EncodeType.HtmlEncode));
                            }
                            htmlDrillThroughSetHtml.Append("</select>");
                        }

                        // Integer division with a remainder check is used. 2000 rows at 25 per
                        // page give 80 pages, and 2001 rows give 81. A pageSize of zero throws
                        // DivideByZeroException, which the outer catch handles.
                        var totalRecords = (float)(recordTotalRows % (float)clientDtoRequest.pageSize == 0 ? recordTotalRows / clientDtoRequest.pageSize : (recordTotalRows / clientDtoRequest.pageSize) + 1);
                        displayTotalPages = (int)Math.Ceiling(totalRecords);
                        if (displayTotalPages == 0)
                        {
                            displayTotalPages = 1;
                        }
                        if (visualUnitDTO != null)
                        {
                            if (metadataDataType == HLDataType.String)
                            {
                                // For String measures, the text before the first '<' in cellValue
                                // is taken as the row count when it parses as a number, and it
                                // overrides the page total. For example, "120<span>" at 25 rows
                                // per page gives 4.8, which rounds up to 5 pages.
                                int test = clientDtoRequest.cellValue.IndexOf('<');
                                string cleanString = (test != -1) ? clientDtoRequest.cellValue.Substring(0, test) : clientDtoRequest.cellValue;
                                if (Helper.IsFloatOrInt(cleanString))
                                {
                                    float totalRecordscell = float.Parse(cleanString) / clientDtoRequest.pageSize;
                                    displayTotalPages = (int)Math.Ceiling(totalRecordscell);
                                    if (displayTotalPages == 0)
                                    {
                                        displayTotalPages = 1;
                                    }
                                }

                            }
                        }
                        htmlDrillThroughData.AppendFormat("<div id='vu_drill_paging_wrapper_{0}' class='vu-paging-wrapper'>", visualUnitId);
                        htmlDrillThroughData.AppendFormat("<div id='vu_drill_set_list_{0}' class='left'></div>", visualUnitId);
                        htmlDrillThroughData.AppendFormat("<div class='right'>", visualUnitId);
                        // With 10 rows or fewer, no paging controls are rendered, the page total
                        // is forced to 1, and only "N row(s)" is shown.
                        if (recordTotalRows > 10)
                        {
                            htmlDrillThroughData.AppendFormat("<span id='vu_drill_paging_loading_{0}' class='hide'><span class='ajax-loading-box'><span class='ajax-loading-image'>Loading...</span></span></span>", visualUnitId);
                            htmlDrillThroughData.AppendFormat("<span class='padding-left-largest'></span>", visualUnitId);
                            htmlDrillThroughData.AppendFormat("<span class='padding-left-medium'></span><span id='vu_drill_jump_page_previous_{0}' class='vu-paging-button' onclick=\"javascript:valtaToWorkspaceVU.jumpDrillPage({1}, 'previous'); return false;\" title='Previous set of rows'>&#9668;</span>", visualUnitId, visualUnitId);
                            htmlDrillThroughData.AppendFormat("<span class='padding-left-small padding-right-small'>Page</span><span class='padding-left-small padding-right-small'>{0}</span><span id='vu_drill_jump_page_next_{1}' class='vu-paging-button' onclick=\"javascript:valtaToWorkspaceVU.jumpDrillPage({2}, 'next'); return false;\" title='Next set of rows'>&#9658;</span>", pageNumber, visualUnitId, visualUnitId);

                        }
                        else
                        {
                            displayTotalPages = 1;
                            htmlDrillThroughData.AppendFormat("<span class='padding-left-largest'>{0} {1}</span>", recordTotalRows, recordTotalRows == 1 ? "row" : "rows");
                        }
                        htmlDrillThroughData.Append("</div>");
                        htmlDrillThroughData.Append("</div>");
                        htmlDrillThroughData.Append("<div class='clear-both'></div>");
                    }

                    else
                    {
                        displayTotalPages = 1;
                        htmlDrillThroughData.Append("<div class='vu-no-data-found'>No data found.</div>");
                    }

                    Dictionary<string, Dictionary<string, dynamic>> mdsInfoDictionary = new Dictionary<string, Dictionary<string, dynamic>>();
                    int mdsColumnCount = 0;

                    //Logic to add SmartObject key & Title info at CELL label for Hrefs
                    foreach (Dictionary<string, string> mdsf in mdsHrefsData)
                    {
                        // Entries in mdsHrefsData line up by position with the columns of each
                        // JSON row, so mdsColumnCount advances once per entry whether or not it
                        // links. A non-numeric EncryptforMDSCId makes int.Parse throw outside the
                        // inner try, and the outer catch fails the whole request.
                        if (!string.IsNullOrEmpty(mdsf["EncryptforMDSCId"]) && int.Parse(mdsf["EncryptforMDSCId"]) > 0)
                        {
                            foreach (KeyValuePair<string, object> jsonRow in jsonDrillThroughData.AsEnumerable())
                            {
                                var rowValues = (Dictionary<string, object>)jsonRow.Value;
                                if (mdsColumnCount < rowValues.Keys.Count)
                                {
                                    var columnHeader = rowValues.Keys.ElementAt(mdsColumnCount);
                                    // Any error while building one cell's link is swallowed, and
                                    // that cell keeps its plain value.
                                    try
                                    {
                                        JObject smartObjectKeyJson = new JObject();
                                        smartObjectKeyJson.Add("Mdscid", mdsf["EncryptforMDSCId"]);
                                        smartObjectKeyJson.Add("Key", (string)rowValues[columnHeader]);
                                        smartObjectKeyJson.Add("Userid", userContext.Id);

                                        //Fixed Assets - Update  OCV information - Logic for all set types
                                        if (Helper.ConvertToInt32(mdsf["OCVId"]) > -1)
                                        {
                                            var ocvSetting = OCVSettingsBL.GetOCVSettingFromId(Helper.ConvertToInt32(mdsf["OCVId"]), userContext);
                                            if (ocvSetting != null && !string.IsNullOrEmpty(ocvSetting.AllowedPrivileges) && !string.IsNullOrEmpty(ocvSetting.AllowedPrivileges))
                                            {
                                                JObject AllowedPrivilegesJArray = Helper.ConvertToJSON(ocvSetting.AllowedPrivileges);
                                                if(AllowedPrivilegesJArray != null) smartObjectKeyJson.Add("AllowedPrivileges", AllowedPrivilegesJArray);
                                            }
                                        }

                                        // The value is a number of hours and defaults to 24. The
                                        // expiry is local time now plus that value, and a
                                        // non-numeric value is caught by the inner catch.
                                        string SmartLinkValidTill = (string)AppSettingBL.GetAppSettingValue("SmartLinkValidTill", "24");

                                        if (!string.IsNullOrEmpty(SmartLinkValidTill))
                                        {
                                            DateTime SmartLinkTime = DateTime.Now.AddHours(Convert.ToDouble(SmartLinkValidTill));
                                            smartObjectKeyJson.Add("SmartLinkValidTill", SmartLinkTime);
                                        }
                                        //Fixed Assets - if any Stored Proc params = then check regex pattern and replace
                                        if (!string.IsNullOrEmpty(mdsf["javascriptTargetParams"]))
                                        {
                                            JObject storedProcJObject = new JObject();
                                            // The pattern matches "~" followed by any digits. Each
                                            // token "~N" is replaced by the value at zero-based
                                            // position N in the current row. For example, with
                                            // text {"id":"~2"} and a third column value of A17,
                                            // the result is {"id":"A17"}. A bare "~" makes
                                            // int.Parse("") throw, and the inner catch drops the
                                            // link for that cell.
                                            string pattern = @"\~\d*";
                                            string text = mdsf["javascriptTargetParams"];
                                            Regex regex = new Regex(pattern);
                                            MatchCollection matches = regex.Matches(text);
                                            if (matches.Count > 0)
                                            {                                                
                                                foreach (var match in matches)
                                                {
                                                    // A new builder is made from the current text on
                                                    // every match, so each substitution works on the
                                                    // output of the previous one.
                                                    StringBuilder sb = new StringBuilder(text);
                                                    string actualColumnHeader = match.ToString().Replace("~", "");
                                                    int indexValue = int.Parse(actualColumnHeader);
                                                    var sussedIndexValue = rowValues.ElementAt(indexValue).Value;
                                                    int indexPosition = text.IndexOf("~" + indexValue.ToString());
                                                    int indxStringLength = ("~" + indexValue.ToString()).Length;
                                                    if(indexPosition >= 0)
                                                    {
                                                        sb.Remove(indexPosition, indxStringLength);
                                                        sb.Insert(indexPosition, sussedIndexValue);
                                                    }

                                                    text = sb.ToString();
                                                }
                                            }
                                            string smartLinkName = "SmartObject Viewer";
                                            // After substitution the text must parse as a JSON
                                            // object. A "title" key, matched case-insensitively,
                                            // becomes the link title; every other key is copied
                                            // into StoredProcParams.
                                            JObject currentSpJObject = Helper.ConvertToJSON(text);
                                            foreach (KeyValuePair<String, JToken> smartObjectData in currentSpJObject)
                                            {
                                                if (smartObjectData.Key.ToLower().Equals("title"))
                                                {                                                    
                                                    smartLinkName = smartObjectData.Value.ToString();
                                                }
                                                else
                                                {
                                                    string spkey = smartObjectData.Key;
                                                    string spvalue = smartObjectData.Value.ToString();
                                                    storedProcJObject[spkey] = smartObjectData.Value;
                                                }
                                            }
                                            // storedProcJObject is always a new object at this
                                            // point, so StoredProcParams is always added, even
                                            // when it is empty.
                                            if (storedProcJObject != null)
                                            {
                                                smartObjectKeyJson.Add("StoredProcParams", storedProcJObject);
                                            }
                                            var encryptUsingSalt = (string)AppSettingBL.GetAppSettingValue("EncryptionSalt", "TempSalt", true);
                                            // The whole key object is encrypted together: the MDS
                                            // column id, the cell value, the user id, privileges,
                                            // expiry and parameters.
                                            var encryptedstring = Helper.GetEncryptedstring(smartObjectKeyJson, encryptUsingSalt);
                                            if (!mdsInfoDictionary.ContainsKey(jsonRow.Key))
                                            {
                                                mdsInfoDictionary[jsonRow.Key] = new Dictionary<string, dynamic>();
                                            }
                                            JObject EcryptedJsonData = new JObject();
                                            EcryptedJsonData.Add("Key", (string)rowValues[columnHeader]);
                                            EcryptedJsonData.Add("EncryptedKey", encryptedstring);
                                            EcryptedJsonData.Add("Title", smartLinkName);

                                            // A link object is stored only when
                                            // javascriptTargetParams is non-empty. Columns with an
                                            // EncryptforMDSCId but no params get no entry.
                                            mdsInfoDictionary[jsonRow.Key][columnHeader] = EcryptedJsonData;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // ignored
                                    }
                                }
                            }
                        }
                        mdsColumnCount++;
                    }

                    // Replaces each linked cell's plain value in the JSON rows with its
                    // Key/EncryptedKey/Title object. Cells without an entry keep their value.
                    foreach (var mdsInfo in mdsInfoDictionary)
                    {
                        foreach (var mdsField in mdsInfo.Value)
                        {
                            ((Dictionary<string, object>)jsonDrillThroughData[mdsInfo.Key])[mdsField.Key] = mdsField.Value;
                        }
                    }

                    drillThruVisualUnitWithId.rowCount = recordTotalRows;
                    drillThruVisualUnitWithId.drillThruDataAsHtml = htmlDrillThroughData.ToString();
                    drillThruVisualUnitWithId.drillThruInfoAsHtml = htmlDrillThroughInfo.ToString();
                    drillThruVisualUnitWithId.drillThruSetAsHtml = htmlDrillThroughSetHtml.ToString();
                    drillThruVisualUnitWithId.drillThroughDataAsJSON = jsonDrillThroughData;
                    drillThruVisualUnitWithId.DisplayTotalpages = displayTotalPages;
                    drillThruVisualUnitWithId.drillThruSetId = clientDtoRequest.drillThruSetId;
                    // allowCreateDrillThruSet is set only for Password users; other users keep the
                    // response's default.
                    if (userType == UserType.Password)
                    {
                        drillThruVisualUnitWithId.allowCreateDrillThruSet = response_getUserData.UserObject.IsFeatureAllowed(HLOperation.FP_DrillThruSet_Create);
                    }
                    drillThruVisualUnitWithId.allowAssignDrillView = response_getUserData.UserObject.IsFeatureAllowed(HLOperation.FP_VisualUnitAnalytics_AssignDrillThruTemplate);
                    drillThruVisualUnitWithId.allowDataExport = response_getUserData.UserObject.IsFeatureAllowed(HLOperation.FP_VisualUnitAnalytics_DrillThru_ExportDrillthru);
                    drillThruVisualUnitWithId.allowPatientLookup = response_getUserData.UserObject.IsFeatureAllowed(HLOperation.FP_VisualUnitAnalytics_DrillThru_PatientLookup);
                    drillThruVisualUnitWithId.allowDataFix = response_getUserData.UserObject.IsFeatureAllowed(HLOperation.FP_VisualUnitAnalytics_DrillThru_AllowDataFix);
                    drillThruVisualUnitWithId.allowUserNote = response_getUserData.UserObject.IsFeatureAllowed(HLOperation.FP_VisualUnitAnalytics_DrillThru_AllowUserNote);
                    drillThruVisualUnitWithId.allowActivePanel = response_getUserData.UserObject.IsFeatureAllowed(HLOperation.FP_VisualUnitAnalytics_DrillThru_DataViewerClick);
                    drillThruVisualUnitWithId.renderMetadata["mdsColumnData"] = mdsHrefsData;
                    drillThruVisualUnitWithId.renderMetadata["mdsData"] = mdsData;


                    //Obtain the Sortable Columns
                    var metadataDrillThruSet = MetadataDrillThruBL.GetMetadataDrillThruSet(clientDtoRequest.drillThruSetId);
                    drillThruVisualUnitWithId.SortableColumns = metadataDrillThruSet.drillThruSetColumns.Where(x => x.IsSortable).ToList();

                    //Transform the sortcolumns to DTO
                    var sortColumns = new List<DTO_MetadataDrillThruColumn>();
                    if (!string.IsNullOrEmpty(sortColumnsStr))
                    {
                        // Each comma-separated part looks like alias.[Column] desc. The alias is
                        // the text before the first '.', and the order is desc when " desc"
                        // appears in the part, otherwise asc. Example: "t1.[Visit Date] DESC"
                        // gives alias t1, column Visit Date, order desc.
                        var sortColumnsNames = sortColumnsStr.Split(',');
                        foreach (var sortColumnsName in sortColumnsNames)
                        {
                            // Define regex pattern to extract values between [ and ]
                            string pattern = @"\[.*?\]";
                            Regex regex = new Regex(pattern);
                            MatchCollection matches = regex.Matches(sortColumnsName);

                            //Split to get the sql alias
                            var colParts = sortColumnsName.Trim().Split('.');
                            var sqlAlias = colParts != null && colParts.Length > 0 ? colParts[0] : string.Empty;

                            foreach (var match in matches)
                            {
                                var columnName = match.ToString().Replace("[", "").Replace("]", "");
                                var columnDefinition = MetaDataBL.GetMetadataDetails(clientDtoRequest.drillThruSetId, columnName: columnName, aliasname: sqlAlias);
                                if (columnDefinition != null)
                                {
                                    DTO_MetadataDrillThruColumn sortColumn = new DTO_MetadataDrillThruColumn();
                                    sortColumn.FieldName = columnDefinition.FieldName;
                                    sortColumn.MetaDataId = columnDefinition.FieldKey;
                                    sortColumn.ColumnName = columnName;
                                    sortColumn.SqlAliasName1 = sqlAlias;
                                    sortColumn.SortOrder = sortColumnsName.ToLower().Contains(" desc") ? "desc" : "asc";
                                    sortColumns.Add(sortColumn);
                                }

                            }

                        }
                    }

                    //Assign the sortcolumns
                    drillThruVisualUnitWithId.SortColumns = sortColumns;
                    // The generated query text is returned only to Password users.
                    drillThruVisualUnitWithId.DrillthruQuery = response_getUserData.UserObject.UserTypeNum == UserType.Password ? dtResult.DrillthruQuery : string.Empty;
                    drillThruVisualUnitWithId.InputSearchList = clientDtoRequest.InputSearchList;
                    drillThruVisualUnitWithId.statusCode = OperationStatusCode.Success;
                    drillThruVisualUnitWithId.ishelprequest = clientDtoRequest.ishelprequest;
                    drillThruVisualUnitWithId.cellValue = clientDtoRequest.cellValue;
                    drillThruVisualUnitWithId.currentClickedMeasure = clientDtoRequest.CurrentClickedMeasure;
                    // Accumulates the axis history for the next drill step, in this order: the
                    // client's previous list, the cloned drill-down X axis, then the current X and
                    // Y axes.
                    drillThruVisualUnitWithId.pastDrillThruVUD = (clientDtoRequest.pastDrillThruVUD ?? new List<DTO_VisualUnitDetail>()).Concat(pastDrillThruVUD ?? Enumerable.Empty<DTO_VisualUnitDetail>())
               .Concat(visualUnitDTO.XAxisList ?? Enumerable.Empty<DTO_VisualUnitDetail>()).Concat(visualUnitDTO.YAxisList ?? Enumerable.Empty<DTO_VisualUnitDetail>()).ToList();

                }
                else
                {
                    drillThruVisualUnitWithId.displayMessage = "Drill thru data not found.VisualUnitBL.DrillThruVisualUnitWithId method didnot return any data.";
                }
            }
            catch (Exception ex)
            {
                // The visual unit is fetched again only to put its name in the log line.
                var vu = VisualUnitBL.GetVisualUnit(clientDtoRequest.vuId);

                TracerHelper.Info($"Exception in DrillThru for VisualUnitid:{clientDtoRequest.vuId}-{vu?.Name??"null vu"} and " +
                    $"Drillthruid:{clientDtoRequest.drillThruSetId} by {userContext?.FullName} Exception: {ex?.ToString()}", "Platform", "Drillthru");

                ErrorHandler.UIHandleError(ex, (userContext == null ? "null service client" : userContext.FullName) + "clientDtoRequest:" + clientDtoRequest.ToString());
                // A message already attached by inner code is kept. Otherwise, a message with the
                // exception text and stack trace is attached once.
                if (ex.Data["UserType1ErrorMsg"] == null)
                {
                    var t = @"<br/><b>Message</b>: {0} <br/><b>StackTrace</b>: {1}";
                    var exMsg = string.Format(t, ex.Message, ex.StackTrace);
                    ex.Data.Add("UserType1ErrorMsg", exMsg);
                }
                drillThruVisualUnitWithId.displayMessage = ex.Data["UserType1ErrorMsg"].ToString();
                drillThruVisualUnitWithId.status.OperationStatus = MessageStatus.StatusType.Failed;
            }
            return drillThruVisualUnitWithId;
        }



        /// <summary>
        /// Sort string precedence: first the request's sort columns; then the default set's sort
        /// columns, when drillThruSetId is -1 or equals the default set id; then the named set's
        /// own sort columns. defaultDrillThruSetId is filled only when the request gives no sort
        /// string.
        /// </summary>
        public static void GetSortColumnStr(List<DTO_MetadataDrillThruColumn> sortColumns, int drillThruSetId, int visualUnitId, out int? defaultDrillThruSetId, out string sortColumnsStr)
        {
            defaultDrillThruSetId = default;
            sortColumnsStr = string.Empty;

            //Transform sort Columns to sortcolumnsstr from request
            if (sortColumns != null && sortColumns.Count > 0)
            {
                sortColumnsStr = VisualUnitDrillThruBL.GetSortColumnString(sortColumns, drillThruSetId);
            }

            //Initialize sort string if emppty
            if (string.IsNullOrEmpty(sortColumnsStr))
            {
                var defaultDrillThruSet = VisualUnitDrillThruBL.GetDefaultDrillThruSet(visualUnitId);
                if (defaultDrillThruSet != null)
                {
                    defaultDrillThruSetId = defaultDrillThruSet.DrillThruSetId;
                }

                // Comparing drillThruSetId with a null defaultDrillThruSetId is false, so when
                // there is no default set, only -1 can take this path, and the null check below
                // still blocks it.
                if ((drillThruSetId == -1 || drillThruSetId == defaultDrillThruSetId) && defaultDrillThruSet != null && !string.IsNullOrEmpty(defaultDrillThruSet.SortColumns))
                {
                    sortColumnsStr = defaultDrillThruSet.SortColumns;
                }
                else
                {//Gets drill thru definition from metadata drillthru req = metadrillthruset ,metadrillthrusetcolumn
                    var metaDataDrillThruSet = MetadataDrillThruDAL.GetMetadataDrillThruSet(drillThruSetId, true);
                    if (metaDataDrillThruSet != null)
                    {
                        sortColumnsStr = metaDataDrillThruSet.SortColumns;
                    }
                }

            }

        }

        //Logic needs to be updated when new action type added or modified
        public static bool SetDefaultDrillThru(string actionActionMode)
        {
            // Paging, set change, search and refresh return false and keep the current set. Help
            // drill and any other value, including unknown modes, return true. A null argument
            // throws here; callers check IsNullOrEmpty first.
            actionActionMode = actionActionMode.ToLower();
            switch (actionActionMode)
            {
                case "dt_paginate":
                case "changedrillthruset":
                case "dt_search":
                case "refresh":
                    return false;
                case "dt_helpdrill":
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Empty values and "(unknown)" are returned unchanged, and so are Date values. String is
        /// grouped with the numeric types, so its values also go through ConvertToDouble, except in
        /// the "Patient ID" column. Other types are cut to 80 characters unless exporting.
        /// </summary>
        private static string GetFormattedDrillDataPoint(HLDataType hlDataType, DataColumn dataColumn, string dataPoint, bool isExport, bool showzero)
        {
            string formattedColAlignment = dataPoint;

            //Return empty as is Blank/Unknown Value
            if (string.IsNullOrEmpty(dataPoint) || dataPoint == "(unknown)")
            {
                return formattedColAlignment;
            }

            switch (hlDataType)
            {
                case HLDataType.Date:
                    break;
                case HLDataType.String:
                case HLDataType.Money:
                case HLDataType.Duration:
                case HLDataType.Sequence:
                case HLDataType.Number:
                case HLDataType.Count:
                case HLDataType.Rate:
                case HLDataType.Percentage:
                    if (dataColumn.ColumnName != "Patient ID")
                        formattedColAlignment = RunVUHelper.GetFormattedDataPoint(hlDataType, Helper.ConvertToDouble(dataPoint), showzero);
                    break;
                default:
                    //Truncate the drill down data by 80 characters when not exporting
                    if (!isExport)
                    {
                        formattedColAlignment = Helper.FormatDisplayString(dataPoint, maxLength: 80);
                    }
                    break;
            }

            return formattedColAlignment;
        }
        /// <summary>
        /// String is grouped with the numeric types and is aligned right. Date and all other types
        /// are aligned left.
        /// </summary>
        private static string GetFormattedDrillColAlignment(HLDataType hlDataType, DataColumn dataColumn)
        {
            string formattedColAlignment = "left";

            switch (hlDataType)
            {
                case HLDataType.String:
                case HLDataType.Money:
                case HLDataType.Duration:
                case HLDataType.Sequence:
                case HLDataType.Number:
                case HLDataType.Count:
                case HLDataType.Rate:
                case HLDataType.Percentage:
                    formattedColAlignment = "right";
                    break;
            }
            return formattedColAlignment;
        }


        /// <summary>
        /// Exports the drillthru.
        /// </summary>
        /// <returns></returns>
        public static DTO_ExportVUDrillThruData exportDrillthru(DTO_ExportVUDrillThruDataRequest clientDtoRequest, DTO_User userContext)
        {
            DTO_ExportVUDrillThruData exportVUDrillThruData = new DTO_ExportVUDrillThruData();

            try
            {
                HLOperation operationType = HLOperation.FP_VisualUnitAnalytics_DrillThru_ExportDrillthru;

                // A failed privilege check throws SecurityException, which is caught at the end.
                // An empty result without a fileGuid is returned.
                UserOperationsBL.AssertContext(userContext, new List<HLOperation>(1) { operationType });

                int visualUnitId = clientDtoRequest.vuId;
                int vuTempId = clientDtoRequest.vuTempId;

                int? defaultDrillThruSetId = default;
                string sortColumnsStr = string.Empty;

                //Gets sortColumnsStr from request
                GetSortColumnStr(clientDtoRequest.drillThruDP?.sortColumns, clientDtoRequest.drillThruSetId, visualUnitId, out defaultDrillThruSetId, out sortColumnsStr);

                Request_DrillThruVisualUnitWithId drillThruVisualUnitWithIdRequest = new Request_DrillThruVisualUnitWithId();
                drillThruVisualUnitWithIdRequest.DashboardId = clientDtoRequest.dashBoardId;
                drillThruVisualUnitWithIdRequest.VisualUnitId = vuTempId != -1 ? vuTempId : visualUnitId;
                drillThruVisualUnitWithIdRequest.MeasureId = clientDtoRequest.drillThruDP.meId;
                drillThruVisualUnitWithIdRequest.DrillThruValues = new List<DTO_VisualUnitDrillThruValue>();
                drillThruVisualUnitWithIdRequest.DrillThruSetId = clientDtoRequest.drillThruSetId;
                drillThruVisualUnitWithIdRequest.DrillThruForExport = true;
                drillThruVisualUnitWithIdRequest.drillThruSearchString = clientDtoRequest.drillThruSearchString;
                drillThruVisualUnitWithIdRequest.InputSearchList = clientDtoRequest.InputSearchList;
                drillThruVisualUnitWithIdRequest.PageSize = clientDtoRequest.pageSize;
                drillThruVisualUnitWithIdRequest.PageNumber = clientDtoRequest.pageNumber;
                drillThruVisualUnitWithIdRequest.SortColumns = sortColumnsStr;
                drillThruVisualUnitWithIdRequest.callerType = "Export";


                foreach (var dimDP in clientDtoRequest.drillThruDP.dimDPs)
                {
                    if (dimDP.val == totalDisplayString) continue;

                    DTO_VisualUnitDrillThruValue drillThruValue = new DTO_VisualUnitDrillThruValue();
                    drillThruValue.MetaDataId = dimDP.mdId;
                    drillThruValue.MetaDataBinId = dimDP.mdBId;
                    drillThruValue.FilterValue = dimDP.val;
                    drillThruVisualUnitWithIdRequest.DrillThruValues.Add(drillThruValue);
                }

                var mdsHrefsData = MetaDataBL.getMDSColumnsRenderMetadataJSON(clientDtoRequest.drillThruSetId, clientDtoRequest.drillThruDP.meId);
                // The row count fetch is skipped; the count is taken from the returned dataset at
                // the next step.
                var dtResult = VisualUnitBL.DrillThruVisualUnitWithId(drillThruVisualUnitWithIdRequest, userContext, skipFetchRowCount: true);
                DataSet drillThruData = dtResult.DrillThruData;

                var recordTotalRows = ValtaTo.Utilities.Helper.GetDataSetRowCount(drillThruData);

                // pagination values
                int pageSize = clientDtoRequest.pageSize;
                int pageNumber = clientDtoRequest.pageNumber;

                System.IO.FileStream fileStream = null;
                DTO_ObjectStorageAbstraction objectStorageAbstractionCsv = new DTO_ObjectStorageAbstraction();
                objectStorageAbstractionCsv.consumingtype = "csv";
                objectStorageAbstractionCsv.functionalmodule = FunctionalModule.Export;
                objectStorageAbstractionCsv = AbstractionBL.CreateTemporaryStreamWriter(objectStorageAbstractionCsv);
                fileStream = objectStorageAbstractionCsv.fs;


                try
                {
                    if (recordTotalRows > 0)
                    {
                        System.Text.StringBuilder htmlExportDrillThroughData = new System.Text.StringBuilder();
                        int totalPages = (int)Math.Ceiling(recordTotalRows / (double)pageSize);
                        // The export writes one page window. Example: pageSize 100 and pageNumber
                        // 2 write rows 101 to 200.
                        int minRecordNo = (pageSize * pageNumber) - (pageSize) + 1; //The minimum record to display: Inclusive
                        int maxRecordNo = (pageSize * pageNumber); //The maximum record to display: Inclusive

                        // Encoding.UTF8 writes a byte-order mark at the start of the file.
                        // Disposing the writer also closes fileStream; the finally block then
                        // closes it again and releases the temporary writer.
                        using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileStream, System.Text.Encoding.UTF8))
                        {
                            // Set AutoFlush to true to flush after every write
                            streamWriter.AutoFlush = true;

                            // Specify a newline character to be used when writing lines
                            streamWriter.NewLine = ExportRowDelimiter;

                            //build the thead for @ExportColumnDelimiter separated header
                            var drillThroughColumnCounter = 0;

                            //build the Column Titles for each column
                            StringBuilder htmlColData = new System.Text.StringBuilder();
                            var colCount = 0;

                            foreach (DataColumn metaDataInDetail in Helper.GetDataSetColumns(drillThruData))
                            {
                                // mdsHrefsData must hold one entry per dataset column, in the same
                                // order. An index out of range lands in the catch below and leaves
                                // rowCount and fileGuid unset.
                                mdsHrefsData[colCount].TryGetValue("hideInDrillThru", out string hideinDrillThru);
                                // A missing or unparsable flag leaves hideinDrillThruBool false,
                                // so the column is exported.
                                Boolean.TryParse(hideinDrillThru, out bool hideinDrillThruBool);

                                // PatientKey and ExamKey columns are never written to the export,
                                // and neither are columns flagged hideInDrillThru.
                                if (!(metaDataInDetail.ColumnName.Equals(PatientKey) || metaDataInDetail.ColumnName.Equals(ExamKey)) && !(hideinDrillThruBool))
                                {
                                    htmlColData.Append(EscapeData(metaDataInDetail.ColumnName) + ExportColumnDelimiter);
                                    // colCount advances for hidden columns as well, keeping it
                                    // aligned with the mdsHrefsData index.
                                    colCount++;
                                }
                                else
                                {
                                    colCount++;
                                }
                            }

                            if (htmlColData.Length > 0)
                            {
                                // Removes the trailing delimiter left after the last column.
                                htmlColData.Remove(htmlColData.Length - ExportColumnDelimiter.Length, ExportColumnDelimiter.Length);
                                streamWriter.WriteLine(htmlColData.ToString());
                            }

                            var customRowNumber = 1;
                            foreach (DataRow drillThroughRow in ValtaTo.Utilities.Helper.GetDataSetRows(drillThruData))
                            {

                                // customRowNumber counts dataset rows from 1. Rows before the
                                // window are skipped, and the loop stops after maxRecordNo.
                                if (customRowNumber < minRecordNo)
                                {
                                    customRowNumber++;
                                    continue;
                                }

                                else if (customRowNumber > maxRecordNo)
                                {
                                    break;
                                }

                                // The row buffer and column counter are reset for every row.
                                htmlExportDrillThroughData.Length = 0; drillThroughColumnCounter = 0;
                                foreach (DataColumn exportDataColumn in ValtaTo.Utilities.Helper.GetDataSetColumns(drillThruData))
                                {
                                    // The counter advances on every path, including hidden
                                    // columns, so that mdsHrefsData and sequenceColumn_DataTypes
                                    // stay aligned with the column position.
                                    mdsHrefsData[drillThroughColumnCounter].TryGetValue("hideInDrillThru", out string hideinDrillThru);
                                    Boolean.TryParse(hideinDrillThru, out bool hideinDrillThruBool);

                                    if ((exportDataColumn.ColumnName.Equals(PatientKey) || exportDataColumn.ColumnName.Equals(ExamKey)) || hideinDrillThruBool)
                                    {
                                        drillThroughColumnCounter++;
                                        continue;
                                    }

                                    // sequenceColumn_DataTypes is indexed by column position, the
                                    // same way as mdsHrefsData.
                                    if (dtResult.sequenceColumn_DataTypes[drillThroughColumnCounter] == HLDataType.Duration)
                                    {
                                        //Formats the Duration value
                                        string valueinString;
                                        // A duration value that is not numeric is exported as its
                                        // raw text.
                                        if (double.TryParse(drillThroughRow[exportDataColumn.ColumnName].ToString(), out double durationvalue))
                                        {
                                            valueinString = RunVUHelper.FormatHLDurationValue(durationvalue);
                                        }
                                        else
                                        {
                                            valueinString = drillThroughRow[exportDataColumn.ColumnName].ToString();
                                        }

                                        htmlExportDrillThroughData.Append(EscapeData(valueinString) + ExportColumnDelimiter);
                                        drillThroughColumnCounter++;
                                        continue;
                                    }
                                    else if (dtResult.sequenceColumn_DataTypes[drillThroughColumnCounter] == HLDataType.Money)
                                    {
                                        //Converts Cost to Money with set currency format
                                        var moneyString = drillThroughRow[exportDataColumn.ColumnName].ToString();
                                        var formattedMoneyString = RunVUHelper.FormatHLMoneyValue(moneyString);
                                        // When the money formatter returns empty for a non-empty
                                        // input, the raw value is kept.
                                        if (!string.IsNullOrEmpty(moneyString) && string.IsNullOrEmpty(formattedMoneyString))
                                        {
                                            formattedMoneyString = moneyString;
                                        }
                                        htmlExportDrillThroughData.Append(EscapeData(formattedMoneyString) + ExportColumnDelimiter);
                                        drillThroughColumnCounter++;
                                        continue;
                                    }
                                    else
                                    {
                                        // Columns whose name contains "birth", matched
                                        // case-insensitively, are written as MM/dd/yyyy.
                                        // DateTime.Parse uses the current culture, and an
                                        // unparsable value throws into the catch below, which ends
                                        // the export.
                                        if (exportDataColumn.ColumnName.ToLower().Contains("birth"))
                                        {
                                            if(!string.IsNullOrEmpty(drillThroughRow[exportDataColumn.ColumnName].ToString()))
                                            {
                                                htmlExportDrillThroughData.Append(EscapeData(DateTime.Parse(drillThroughRow[exportDataColumn.ColumnName].ToString()).ToString("MM/dd/yyyy")));
                                            }
                                            else
                                            {
                                                htmlExportDrillThroughData.Append(EscapeData(drillThroughRow[exportDataColumn.ColumnName].ToString()));
                                            }
                                        }
                                        else
                                        {
                                            htmlExportDrillThroughData.Append(EscapeData(drillThroughRow[exportDataColumn.ColumnName].ToString()));
                                        }
                                        // Both birth-date branches and the plain branch leave the
                                        // delimiter to this line.
                                        htmlExportDrillThroughData.Append(ExportColumnDelimiter);
                                        drillThroughColumnCounter++;
                                        continue;
                                    }
                                }

                                // A row whose columns are all hidden writes no line but still
                                // counts toward the window.
                                if (htmlExportDrillThroughData.Length > 0)
                                {
                                    htmlExportDrillThroughData.Remove(htmlExportDrillThroughData.Length - ExportColumnDelimiter.Length, ExportColumnDelimiter.Length);
                                    streamWriter.WriteLine(htmlExportDrillThroughData.ToString());
                                }
                                customRowNumber++;
                            }
                        }
                    }

                    // rowCount is the full dataset count, not the number of rows in the written
                    // window.
                    exportVUDrillThruData.rowCount = recordTotalRows;
                    exportVUDrillThruData.fileGuid = objectStorageAbstractionCsv.guid.ToString();

                }
                catch (Exception ex)
                {
                    ErrorHandler.UIHandleError(ex, (userContext == null ? "null service client" : userContext.FullName) + "clientDtoRequest:" + clientDtoRequest.ToString());
                }
                finally
                {
                    // The stream and the temporary writer are released even when writing fails.
                    // CloseTemporaryStreamWriter runs only when a stream was created.
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                        AbstractionBL.CloseTemporaryStreamWriter(objectStorageAbstractionCsv);
                    }
                }




            }
            catch (DataTransferObjects.SecurityException secEx)
            {
                ErrorHandler.UIHandleError(secEx, (userContext == null ? "null service client" : userContext.FullName) + "clientDtoRequest:" + clientDtoRequest.ToString());
            }
            return exportVUDrillThruData;
        }

        /// <summary>
        /// Converts a data object passed in into a string representation for CSV values.
        /// </summary>
        /// <param name="data">The data to escape</param>
        /// <returns>The escaped data as a string</returns>
        public static string EscapeData(object data)
        {
            // A null value becomes an empty quoted field (""). The steps run in a fixed order:
            // sanitize the leading character, turn \" into ", replace CR and LF with spaces so
            // each record stays on one line, double the quotes, and wrap the result. For example,
            // He said \"hi\" becomes "He said ""hi""".
            if (data == null)
            {
                return ExportTextQualifier + ExportTextQualifier;
            }

            string escapedValue = SanitizeData(data.ToString());
            //This was for the double escape quotes
            if (escapedValue.Contains(ExportEscapeTextQualifier))
                escapedValue = escapedValue.Replace(ExportEscapeTextQualifier, ExportTextQualifier);

            escapedValue = escapedValue.Replace("\r", " ").Replace("\n", " ");
            // Doubling happens after the \" replacement, so an input \" ends up as "" inside the
            // field.
            escapedValue = escapedValue.Replace(ExportTextQualifier, ExportTextQualifierDoubleCommas);

            return ExportTextQualifier + escapedValue + ExportTextQualifier;
        }

        /// <summary>
        /// Only the first character is checked. =SUM(A1) is exported as '=SUM(A1), and a negative
        /// number such as -5 is exported as '-5.
        /// </summary>
        private static readonly char[] dangerousChars = new[] { '=', '+', '-', '@', '%', '<', '>', '&' };

        public static string SanitizeData(string data)
        {
            // Null and empty strings are returned unchanged.
            if (!string.IsNullOrEmpty(data) && dangerousChars.Contains(data[0]))
            {
                return "'" + data; // Add single quote to prevent formula execution
            }
            return data;
        }
    }
}
