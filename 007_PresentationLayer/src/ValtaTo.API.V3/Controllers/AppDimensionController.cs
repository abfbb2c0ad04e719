/*
 * Exposes HTTP endpoints under API/v3/AppDimension that list dimensions and read, page, filter,
 * add and edit their rows, leaving data access to AppDimensionBL. The read endpoints take the
 * field definitions and DataSet rows returned by the business layer and rebuild them into a
 * DataTable whose columns follow the field list. Each field is filled either from the source row's
 * own column or, when it carries FetchSQL, from a separate lookup keyed by the row's primary-key
 * value. The table is then flattened into a list of column-name-to-value dictionaries for the
 * response. The write endpoints pass the posted row JSON to the business layer and return its
 * status and messages, and each handler resolves the logged-in user from the request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using ValtaTo.PresentationLayer.ControllerHelpers;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/AppDimension")]
    public class AppDimensionController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        public AppDimensionController()
        {
        }

        /// <summary>
        /// Wraps each dimension that the business layer lists for the logged-in user in an API DTO,
        /// keeping the business layer's order.
        /// </summary>
        [HttpPost]
        [Route("GetAppDimensions")]
        [RequiresAuthentication]
        public List<AppApiDTO_AppDimension> GetAppDimensions([FromForm] ApiDTO_Bool request)
        {
            List<AppApiDTO_AppDimension> appDimRes = new List<AppApiDTO_AppDimension>();
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);

            // The business layer is only queried once a user has been resolved from the request.
            if (user != null)
            {
                List<DTO_AppDimension> appDims = AppDimensionBL.GetAppDimensions(user);
                foreach (DTO_AppDimension dim in appDims)
                {
                    appDimRes.Add(new AppApiDTO_AppDimension(dim));
                }
            }
            else
            {
                appDimRes[0].MessageResults.Add(new MessageResult(MessageResultFieldTypes.AppDimension.ToString(), "Getting Dimension Failed ", Status.Failed));
            }
            return appDimRes;
        }

        /// <summary>
        /// Builds a new field DTO and copies the listed metadata properties onto it one by one, so
        /// the response gets objects separate from the business-layer results.
        /// </summary>
        private DTO_AppDimensionField FillDtoAppDimensionField(DTO_AppDimensionField row)
        {
            DTO_AppDimensionField resRow = new DTO_AppDimensionField();
            resRow.Id = row.Id;
            resRow.AppDimensionId = row.AppDimensionId;
            resRow.FieldName = row.FieldName;
            resRow.FieldDescription = row.FieldDescription;
            resRow.FieldOrder = row.FieldOrder;
            resRow.FieldType = row.FieldType;
            resRow.Available = row.Available;
            resRow.PrimaryKey = row.PrimaryKey;
            resRow.ViewableInUI = row.ViewableInUI;
            resRow.Editable = row.Editable;
            resRow.Sortable = row.Sortable;
            resRow.LastUpdatedOn = row.LastUpdatedOn;
            resRow.FetchSQL = row.FetchSQL;
            return resRow;
        }

        /// <summary>
        /// Rebuilds the raw dimension rows as a string-typed table shaped by the field list. For
        /// example, with fields Id (primary key), Name and Owner (with FetchSQL) and a source row
        /// Id=7, Name="A", the output row is Id "7", Name "A", and Owner holds the text of
        /// fetchFieldBySQL(Owner's SQL, 7).
        /// </summary>
        private DataTable BuildAppDimensionRows(DataSet appDimRows, List<DTO_AppDimensionField> appDimFields)
        {
            DataTable appDimTable = new DataTable();
            string key = null;


            // Columns are created in field-list order, and that order carries through to the
            // dictionaries built from the table. If several fields are flagged as primary key the
            // last one wins, and key stays null when none is flagged.
            foreach (DTO_AppDimensionField field in appDimFields)
            {
                appDimTable.Columns.Add(field.FieldName, typeof(string));
                if (Helper.ConvertToBool(field.PrimaryKey))
                {
                    key = field.FieldName;
                }
            }

            // Source rows are read through Helper.GetDataSetRows, and each one yields exactly one
            // output row.
            foreach (DataRow row in Helper.GetDataSetRows(appDimRows))
            {
                DataRow newRow = appDimTable.NewRow();

                foreach (DTO_AppDimensionField field in appDimFields)
                {
                    object fieldValue = null;
                    // A field without FetchSQL must have a column of the same name in the source
                    // row. A field with FetchSQL depends on key having been found, because it is
                    // looked up by that row's key value converted to an int.
                    if (Helper.IsNullOrEmpty(field.FetchSQL) || field.FetchSQL == "")
                    {
                        fieldValue = row[field.FieldName];
                        // A database null comes back from the DataRow indexer as DBNull, whose
                        // ToString is empty, so missing values end up as empty strings.
                        newRow[field.FieldName] = fieldValue != null ? fieldValue.ToString() : "";
                    }
                    else
                    {
                        fieldValue = AppDimensionBL.fetchFieldBySQL(field.FetchSQL, Helper.ConvertToInt32(row[key]));
                        newRow[field.FieldName] = fieldValue != null ? fieldValue.ToString() : "";
                    }

                }

                appDimTable.Rows.Add(newRow);
            }

            return appDimTable;
        }

        /// <summary>
        /// Returns one page of a dimension's rows, chosen by the request's Guid, PageNumber and
        /// PageSize, together with the dimension's field definitions.
        /// </summary>
        [HttpPost]
        [Route("GetAppDimensionValues")]
        [RequiresAuthentication]
        public AppApiDTO_DimensionValues GetAppDimensionValues([FromForm] AppApiDTO_GetAppDimensionValues request)
        {
            AppApiDTO_DimensionValues appDimRes = new AppApiDTO_DimensionValues();
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);

            if (request != null)
            {
                DTO_GetAppDimensionValues dtoGetAppDimensions = AppDimensionBL.GetAppDimensionValues(request.Guid, user, request.PageNumber, request.PageSize);

                // The body is filled only when the business layer returned a dimension; otherwise
                // the response goes back with its defaults and no message.
                if (dtoGetAppDimensions.AppDimension != null)
                {
                    appDimRes.AppDimension = new AppApiDTO_AppDimension(dtoGetAppDimensions.AppDimensionResponse);

                    List<DTO_AppDimensionField> appDimFields = new List<DTO_AppDimensionField>();
                    appDimFields = dtoGetAppDimensions.AppDimensionFields;
                    // These field objects are passed through as they are, not copied through
                    // FillDtoAppDimensionField as in the filter endpoint.
                    appDimRes.AppDimensionFields = appDimFields;


                    DataTable AppDimRows = new DataTable();
                    AppDimRows = BuildAppDimensionRows(dtoGetAppDimensions.AppDimensionRows, appDimFields);
                    // Each table row becomes a dictionary from column name to cell value.
                    appDimRes.AppDimensionRows = AppDimRows.AsEnumerable().Select(row => AppDimRows.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column])).ToList();

                    // The total row count reported by the business layer goes back separately from
                    // the page of rows, so a client can work out how many pages there are.
                    appDimRes.AppDimensionRowCount = dtoGetAppDimensions.AppDimensionRowCount;
                }
            }
            else
            {
                appDimRes.MessageResults.Add(new MessageResult(MessageResultFieldTypes._AppDimension.ToString(), "Getting Dimension Values Failed ", Status.Failed));
            }
            return appDimRes;
        }


        /// <summary>
        /// Returns one dimension row for viewing or editing, with options filled in for every
        /// pulldown field. The parameter is named Request and hides ControllerBase.Request, which
        /// is why the HTTP request is reached through this.Request.
        /// </summary>
        [HttpPost]
        [Route("GetAppDimensionRow")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AppApiDTO_DimensionRow GetAppDimensionRow([FromForm] ApiDTO_GetAppDimensionRow Request)
        {
            AppApiDTO_DimensionRow res = new AppApiDTO_DimensionRow();
            if (Request != null)
            {
                DTO_User User = ControllerHelper.GetLoggedInUser(this.Request);
                DTO_AppDimensionRow appDimReq = new DTO_AppDimensionRow();

                appDimReq.AppDimensionGuid = Request.AppDimensionGuid;
                appDimReq.AppDimensionRowId = Request.AppDimensionRowId;

                DTO_DimensionRow resp = AppDimensionBL.GetAppDimensionRow(appDimReq, User);

                if (resp.AppDimension != null)
                {
                    //converting appdimension DTO to AppApiDTO_AppDimension DTO
                    res.AppDimension = new AppApiDTO_AppDimension(resp.AppDimension);

                    List<DTO_AppDimensionField> fields = new List<DTO_AppDimensionField>();
                    // A null field list from the business layer is treated as empty, so the
                    // response then has no columns and no rows.
                    if (resp.AppDimensionFields != null)
                    {
                        fields = resp.AppDimensionFields;
                    }
                    foreach (DTO_AppDimensionField field in fields)
                    {
                        // Each pulldown field triggers its own business-layer call, so the number
                        // of lookups grows with the number of pulldown fields.
                        if (field.FieldType == AppDimensionFieldType.Pulldown)
                        {
                            field.PulldownValues = new List<DTO_AppDimensionFieldPulldown>();
                            DTO_AppDimensionFieldPulldownValuesRequest request = new DTO_AppDimensionFieldPulldownValuesRequest();
                            request.AppDimensionGuid = Request.AppDimensionGuid;
                            request.AppDimensionFieldId = field.Id;

                            DTO_GetAppDimensionFieldPulldownValues dtoRes = AppDimensionBL.GetAppDimensionFieldPulldownValues(request, User);

                            if (dtoRes != null)
                            {
                                foreach (DataRow pullRow in Helper.GetDataSetRows(dtoRes.AppDimensionFieldPulldownValues))
                                {
                                    DTO_AppDimensionFieldPulldown pulldown = new DTO_AppDimensionFieldPulldown();
                                    // Id and Value both come from the PulldownValue column, so
                                    // each option's id matches its displayed text.
                                    pulldown.Id = Helper.GetDataRowFieldValue(pullRow, "PulldownValue");
                                    pulldown.Value = Helper.GetDataRowFieldValue(pullRow, "PulldownValue");

                                    field.PulldownValues.Add(pulldown);
                                }
                            }
                        }
                    }

                    res.AppDimensionFields = fields;

                    DataSet dataSetRes = resp.AppDimensionRow;
                    DataTable appDimTable = new DataTable();
                    string key = null;

                    foreach (DTO_AppDimensionField field in fields)
                    {
                        // Unlike BuildAppDimensionRows, the column types here come from
                        // Helper.GetFieldType for each field type rather than all being strings.
                        appDimTable.Columns.Add(field.FieldName, Helper.GetFieldType(field.FieldType));
                        if (Helper.ConvertToBool(field.PrimaryKey))
                        {
                            key = field.FieldName;
                        }
                    }

                    // The requested row id picks one of three outcomes. A positive id copies the
                    // first row of the first result table, if there is one; exactly -99999
                    // produces one blank row; any other value produces no rows.
                    if (Request.AppDimensionRowId > 0)
                    {
                        if (Helper.GetDataSetRowCount(dataSetRes) > 0)
                        {
                            DataRow row = dataSetRes.Tables[0].Rows[0];
                            DataRow newRow = appDimTable.NewRow();

                            foreach (DTO_AppDimensionField field in fields)
                            {
                                object fieldValue = null;
                                if (Helper.IsNullOrEmpty(field.FetchSQL) || field.FetchSQL == "")
                                {
                                    fieldValue = row[field.FieldName];
                                    newRow[field.FieldName] = fieldValue != null ? fieldValue.ToString() : "";
                                }
                                else
                                {

                                    // Same lookup as in BuildAppDimensionRows: the field's SQL is
                                    // run with this row's primary-key value converted to an int.
                                    fieldValue = AppDimensionBL.fetchFieldBySQL(field.FetchSQL, Helper.ConvertToInt32(row[key]));
                                    newRow[field.FieldName] = fieldValue != null ? fieldValue.ToString() : "";
                                }

                            }

                            appDimTable.Rows.Add(newRow);

                        }
                    }
                    else if (Request.AppDimensionRowId == -99999)
                    {
                        // The new row is added without setting any values, so each column holds
                        // its DataTable default.
                        DataRow newRow = appDimTable.NewRow();
                        appDimTable.Rows.Add(newRow);
                    }

                    res.AppDimensionRowTable = appDimTable.AsEnumerable().Select(row => appDimTable.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column])).ToList();
                    // res.Key is the name of the first column, which follows the first field in
                    // the list. When that column's value in the single row converts to an empty
                    // string, the row's dictionary is cleared, so the list keeps one entry with no
                    // columns.
                    if (res.AppDimensionRowTable.Count > 0 && res.AppDimensionRowTable[0].Count > 0)
                    {
                        res.Key = res.AppDimensionRowTable[0].Keys.First();
                        res.AppDimensionRowTable[0].TryGetValue(res.Key, out var value);
                        if (Helper.ConvertToString(value) == string.Empty)
                        {
                            res.AppDimensionRowTable[0].Clear();
                        }
                    }
                }
            }
            else
            {
                res.MessageResults.Add(new MessageResult(MessageResultFieldTypes.AppDimensionValue.ToString(), "Getting Dimension Rows Failed", Status.Failed));
            }
            return res;
        }

        /// <summary>
        /// Requires authentication and the AppDimensionEdit operation, and otherwise hands the
        /// update to the business layer without changing it.
        /// </summary>
        [HttpPut]
        [Route("EditDimensionRow")]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.AppDimensionEdit }, true)]
        public ApiDTO_Status EditAppDimensionRow([FromForm] AppApiDTO_EditAppDimensionRow Request)
        {
            ApiDTO_Status res = new ApiDTO_Status();
            DTO_User User = ControllerHelper.GetLoggedInUser(this.Request);
            if (Request != null)
            {
                DTO_EditAppDimensionRow req = new DTO_EditAppDimensionRow();
                req.AppDimensionGuid = Request.AppDimensionGuid;
                req.AppDimensionRowId = Request.AppDimensionRowId;
                // Called without a target type, so Newtonsoft returns an untyped JSON object, and
                // the business layer receives the row's column values in that form rather than as
                // a typed DTO.
                req.AppDimensionRow = JsonConvert.DeserializeObject(Request.AppDimensionRow);
                DTO_Status response = AppDimensionBL.EditAppDimensionRow(req, User);
                // Status and message results are taken directly from the business layer's
                // response.
                res.status = response.status;
                res.MessageResults = response.MessageResults;
            }
            else
            {
                res.MessageResults.Add(new MessageResult(MessageResultFieldTypes.FrameworkStatement.ToString(), "Editing Dimension Rows Failed", Status.Failed));
            }
            return res;
        }
        /// <summary>
        /// Adds a row to the dimension named by AppDimensionGuid, using the same request shape as
        /// the edit endpoint.
        /// </summary>
        [HttpPost]
        [Route("AddDimensionRow")]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.AppDimensionEdit }, true)]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.AppDimensionEdit }, true)]
        public AppApiDTO_AddAppDimensionRow AddAppDimensionRow([FromForm] AppApiDTO_EditAppDimensionRow Request)
        {
            AppApiDTO_AddAppDimensionRow res = new AppApiDTO_AddAppDimensionRow();
            DTO_User User = ControllerHelper.GetLoggedInUser(this.Request);
            if (Request != null)
            {
                DTO_EditAppDimensionRow req = new DTO_EditAppDimensionRow();
                req.AppDimensionGuid = Request.AppDimensionGuid;
                // AppDimensionRowId is never set here, so whatever the request carries for it is
                // not passed on.
                req.AppDimensionRow = JsonConvert.DeserializeObject(Request.AppDimensionRow);
                DTO_Status response = AppDimensionBL.AddAppDimensionRow(req, User);
                res.status = response.status;
                res.MessageResults = response.MessageResults;
            }
            else
            {
                res.MessageResults.Add(new MessageResult(MessageResultFieldTypes.AppDimensionCompareResult.ToString(), "Adding Dimension Rows Failed", Status.Failed));
            }
            return res;

        }

        /// <summary>
        /// Runs a search with text and sorting over a dimension's rows and returns one page in the
        /// same shape that GetAppDimensionValues uses.
        /// </summary>
        [HttpPost]
        [Route("FilterAppDimensionValues")]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.AppDimensionEdit }, true)]
        [RequiresAuthentication]
        public AppApiDTO_FilterDimensionValues FilterAppDimensionValues([FromForm] AppApiDTO_FilterAppDimensionValues Request)
        {
            AppApiDTO_FilterDimensionValues res = new AppApiDTO_FilterDimensionValues();
            DTO_User User = ControllerHelper.GetLoggedInUser(this.Request);

            if (Request != null)
            {
                DTO_FilterAppDimensionValues req = new DTO_FilterAppDimensionValues();

                req.AppDimensionGuid = Request.AppDimensionGuid;
                req.SearchText = Request.SearchText;
                req.SortDir = Request.SortDir;
                req.SortField = Request.SortField;
                DTO_FilterAppDimensionValues resp = AppDimensionBL.FilterAppDimensionValues(req, User, Request.PageNumber, Request.PageSize);


                // A result with no field definitions leaves the response without a dimension,
                // fields or rows, and no message is added.
                if (resp.AppDimensionFields.Count > 0)
                {
                    res.AppDimension = new AppApiDTO_AppDimension(resp.AppDimension);

                    List<DTO_AppDimensionField> appDimFileds = new List<DTO_AppDimensionField>();

                    foreach (DTO_AppDimensionField field in resp.AppDimensionFields)
                    {
                        // The fields are copied first, and the copies are what both the response
                        // and the row building use.
                        appDimFileds.Add(FillDtoAppDimensionField(field));
                    }
                    res.AppDimensionFields = appDimFileds;

                    DataTable AppDimRows = new DataTable();
                    AppDimRows = BuildAppDimensionRows(resp.AppDimensionRowsRes, appDimFileds);

                    res.AppDimensionRows = AppDimRows.AsEnumerable().Select(row => AppDimRows.Columns.Cast<DataColumn>().ToDictionary(column => column.ColumnName, column => row[column])).ToList();

                    // As in GetAppDimensionValues, the total count comes from the business layer
                    // and is not taken from the number of rows in this page.
                    res.AppDimensionRowCount = resp.AppDimensionRowCount;
                }
            }
            else
            {
                res.MessageResults.Add(new MessageResult(MessageResultFieldTypes.AppDimensionsList.ToString(), "Filtering Dimension Rows Failed", Status.Failed));
            }
            return res;
        }

    }
}
