/*
 * Exposes static business operations for drill-through sets: listing the sets for a measure,
 * choosing and auditing a default set (optionally with sort columns) for a visual unit detail,
 * looking up the current default, and turning a query result table into keyed, HTML-encoded rows.
 * Most methods call a data-access class directly and reshape its results into transfer objects.
 * SetDrillThruSetDefaultForMeasure ties the others together: it builds a SQL sort string with
 * GetSortColumnString, stores it through the DAL, and calls AddAudit only when the DAL reports
 * updated rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using Foundations.CommonPlatform.DataLayer;

namespace ValtaTo.BusinessLayer
{
    public class VisualUnitDrillThruBL
    {
        public const string ERR_INVALID_INPUT = "Invalid visualunit Details";
        /// <summary>
        /// Maps the error constant above to the hint text shown to the user for that error.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {
            {VisualUnitDrillThruBL.ERR_INVALID_INPUT,"Sorry, invalid input for visualunit."}
        };

        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            try
            {    

            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, "exception in VisualUnitDrillThruBL Initialize: ", "", "");
                throw;
            }
        }
       
        /// <summary>
        /// Copies only Id, SetName and IsSystemDefault from each DAL record into a new presentation
        /// DTO, keeping the DAL order; exceptions from the DAL are not caught here and reach the
        /// caller.
        /// </summary>
        public static Response_GetDrillThruSets GetDrillThruSets(int MeasureId, DTO_User userContext)
        {
            Response_GetDrillThruSets response = new Response_GetDrillThruSets();


            VisualUnitDrillThruDAL visualUnitMeasureDrillThruDal = new VisualUnitDrillThruDAL();

            List<DDTO_DrillThruSetForPresentation> resultDrillThruSets = visualUnitMeasureDrillThruDal.GetDrillThruSets(MeasureId);
            response.DrillThruSets = new List<DTO_DrillThruSetForPresentation>();
            foreach (DDTO_DrillThruSetForPresentation resultDrillThruSet in resultDrillThruSets)
            {
                DTO_DrillThruSetForPresentation drillThruSet = new DTO_DrillThruSetForPresentation();
                drillThruSet.Id = resultDrillThruSet.Id;
                drillThruSet.SetName = resultDrillThruSet.SetName;
                drillThruSet.IsSystemDefault = resultDrillThruSet.IsSystemDefault;
                response.DrillThruSets.Add(drillThruSet);
            }

            // Success is set once every row has been mapped, so an empty DAL list still yields a
            // successful response with an empty, non-null set list.
            response.Status.OperationStatus = MessageStatus.StatusType.Success;

            return response;
        }


        public static DTO_VisualUnitDetail setDrillThruSetDefaultFromPreview(int vuId, int vudeId)
        {
            try
            {
                // Loads the detail for the preview pair; any failure is logged with its stack
                // trace and rethrown unchanged.
                DTO_VisualUnitDetail vu = VisualUnitDetailDAL.GetVisualUnitDetailfromPreview(vuId, vudeId);

                return vu;
            }
            catch (Exception ex)
            {
                TracerHelper.Error("Exception in setDrillThruSetDefaultFromPreview: " + ex.StackTrace.ToString(), "Platform", "setDrillThruSetDefaultFromPreview");
                throw;
            }
        }


        public static bool setDrillThrusetformeasures(int vudeId,  int drilltheusetId)
        {
            VisualUnitDrillThruDAL vudeDal = new VisualUnitDrillThruDAL();
           // Stores the set with an empty sort string; the DAL return value is not checked, so the
           // method returns true whenever the call does not throw.
           int userAuditId = vudeDal.SetDrillThruSetDefaultForMeasure(vudeId, drilltheusetId, "");

            return true;
        }


        public static DTO_SetDrillThruSetDefaultForMeasure SetDrillThruSetDefaultForMeasure(DTO_ReqSetDrillThruSetDefaultForMeasure request, DTO_User userContext)
        {
            DTO_SetDrillThruSetDefaultForMeasure response = new DTO_SetDrillThruSetDefaultForMeasure();

            string sortColumns = "";

            // A failure while building the sort string is only logged, so the default set is still
            // saved, with an empty sort string.
            try
            {
                sortColumns = GetSortColumnString(request.SortColumns, request.DrillThruSetId);
            }
            catch (Exception ex)
            {
                TracerHelper.Error(ex.Message + ex.StackTrace.ToString(), "Platform", "SetDrillThruSetDefaultForMeasure");
            }

            try
            {
                VisualUnitDrillThruDAL visualUnitMeasureDrillThruDal = new VisualUnitDrillThruDAL();

                // The DAL return value is treated as a count of affected rows; zero means nothing
                // changed and no audit entry is written.
                int updated = visualUnitMeasureDrillThruDal.SetDrillThruSetDefaultForMeasure(request.VisualUnitDetailId, request.DrillThruSetId, sortColumns);

                if (updated > 0)
                {
                    AddAudit(userContext, sortColumns, request);
                }

                // Returned as a freshly created, unfilled DTO; success is signalled by returning
                // rather than by fields on it.
                return response;
            }
            catch (Exception ex)
            {
                TracerHelper.Error("Exception in SetDrillThruSetDefaultForMeasure: " + ex.StackTrace.ToString(), "Platform", "SetDrillThruSetDefaultForMeasure");
                throw;
            }
        }

        public static void AddAudit(DTO_User userContext, string sortColumns, DTO_ReqSetDrillThruSetDefaultForMeasure request)
        {
            // The old set name is looked up only for a positive id; otherwise it stays empty,
            // which later drops the "from ... to ..." wording.
            string oldDrillThruSetName = request.OldDrillThruSetId > 0 ? MetadataDrillThruBL.GetMetadataDrillThruSet(request.OldDrillThruSetId, true).Name : string.Empty;
            string sortColumnsaudit = string.Empty;
            if (!string.IsNullOrEmpty(sortColumns))
            {
                // Only the presence of the built sort string is checked here; the audit text lists
                // the FieldName of every requested sort column, including any that
                // GetSortColumnString skipped for missing metadata.
                sortColumnsaudit = " and Sort Column as " + string.Join(",",request.SortColumns.Select(x => x.FieldName)
                                                                                            .ToList<string>());
               
            }
            string visualUnitName = request.VisualUnitId > 0 ? VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name : string.Empty;
            DTO_MetadataDrillThruSet toDrillThruSetName = MetadataDrillThruBL.GetMetadataDrillThruSet(request.DrillThruSetId, true);

            string auditMessage = userContext.FullName + " has updated the drillthru default view";
            // With old name "A", new name "B" and unit "U" this gives "... has updated the
            // drillthru default view from 'A' to 'B' for visualunit 'U'"; when either set name is
            // missing, only the unit name is added, and only if it is non-empty.
            if (toDrillThruSetName != null && !toDrillThruSetName.Name.IsNullOrEmpty() && !oldDrillThruSetName.IsNullOrEmpty())
            {
                auditMessage += " from '" + oldDrillThruSetName + "' to '" + toDrillThruSetName.Name + "' for visualunit '" + visualUnitName + "'";
            }
            else if (!string.IsNullOrEmpty(visualUnitName))
            {
                auditMessage += " for visualunit '" + visualUnitName + "'";
            }
            auditMessage += sortColumnsaudit;
            AuditBL.AddAudit(userContext, AuditType.UpdateMeasureDataView, auditMessage);
        }

        /// <summary>
        /// Builds a comma-separated ORDER BY style list; for alias "t", metadata column "Amount"
        /// and sort order "DESC" one entry is "t.[Amount] DESC". An empty list returns an empty
        /// string.
        /// </summary>
        public static string GetSortColumnString(List<DTO_MetadataDrillThruColumn> sortColumns, int drillthruSetId) {
            string s = string.Empty;
            List<string> metaDataColumns = new List<string>();
            if (sortColumns.Count > 0)
            {
                foreach (DTO_MetadataDrillThruColumn col in sortColumns)
                {
                    // A null MetaDataId is passed as -1; columns whose metadata lookup returns
                    // null are left out of the result.
                    DTO_MetaData md = MetaDataBL.GetMetadataDetails(drillthruSetId, "", col.MetaDataId ?? -1, col.SqlAliasName1);
                    if(md != null)
                    {
                        s = string.Format("{0}.[{1}] {2}", col.SqlAliasName1, md.SqlColumnName1,col.SortOrder);
                        metaDataColumns.Add(s);
                    }
                }
                // Overwrites the last single entry with the joined list of all entries.
                s = string.Join(",", metaDataColumns);
            }

            return s;
        }


        /// <summary>
        /// Returns one entry per row of the first table, keyed by the running row number as a
        /// string; with startIndex 20 and three rows the keys are "20", "21" and "22". A null
        /// dataset, no tables or no rows give an empty dictionary.
        /// </summary>
        public static Dictionary<string, object> GetDrillThruRows(DataSet dataset, int startIndex, int drillThruSetId, int pageNumber, int visualUnitId)
        {
            if (dataset == null || dataset.Tables.Count == 0)
                return new Dictionary<string, object>(0);

            DataTable dataTable = dataset.Tables[0];
            int rowCount = dataTable.Rows.Count;

            if (rowCount == 0)
                return new Dictionary<string, object>(0);

            try
            {
                Dictionary<string, object> root = new Dictionary<string, object>(rowCount);
                
                DataColumnCollection metadataColumnCollection = dataTable.Columns;
                int metadataColumnCount = metadataColumnCollection.Count;
                Dictionary<string, object> rowData;

                int rowIndex = startIndex;
                for (int i = 0; i < rowCount; i++)
                {
                    DataRow row = dataTable.Rows[i];
                    
                    // Each row becomes a map from column name to value, sized to the column count.
                    rowData = new Dictionary<string, object>(metadataColumnCount);
                    for (int j = 0; j < metadataColumnCount; j++)
                    {
                        string key = metadataColumnCollection[j].ColumnName;

                        object rawValue = row[j];

                        if (rawValue == null || rawValue == DBNull.Value)
                        {
                            // Null and DBNull both become an empty string, so the caller never
                            // receives null cell values.
                            rowData[key] = string.Empty;
                        }
                        else
                        {
                            string strValue = rawValue as string ?? rawValue.ToString();
                            // Every non-null value is converted to text and HTML-encoded, so
                            // numbers and dates also come back as encoded strings.
                            rowData[key] = Helper.Encode(strValue, Helper.EncodeType.Html);

                        }

                    }
                    root[rowIndex.ToString()] = rowData;
                    rowIndex++;
                }
                return root;
            }
            catch (Exception ex)
            {
                // Any failure while building rows is logged and hidden from the caller, who gets
                // an empty dictionary just as for empty input.
                TracerHelper.Error("Exception in GetDrillThruRows: " + ex, "Platform", "GetDrillThruRows");
                return new Dictionary<string, object>(0);
            }
        }

        public static DTO_VisualUnitDetail GetDefaultDrillThruSet(int visualUnitId)
        {
            List<DTO_VisualUnitDetail> retVal = new List<DTO_VisualUnitDetail>();
            VisualUnitDetailDAL refDal = new VisualUnitDetailDAL();
            retVal = refDal.GetVisualUnitDetails(visualUnitId);
            // Takes the first detail whose VisualUnitId matches the requested id.
            DTO_VisualUnitDetail resultdrillThruSet = retVal.Where(m => m.VisualUnitId == visualUnitId).FirstOrDefault();
            // A DrillThruSetId of -1 or less counts as no default set, so null is returned then as
            // well as when no detail matches.
            if (resultdrillThruSet != null && resultdrillThruSet.DrillThruSetId > -1)
            {
                return resultdrillThruSet;
               
            }
            else
                return null;
        }

        public static DDTO_DrillThruSet GetDrillThruSet(int drillThruSetId, int measureId)
        {
            return VisualUnitDrillThruDAL.GetDrillThruSet(drillThruSetId, measureId);
        }
    }
}
