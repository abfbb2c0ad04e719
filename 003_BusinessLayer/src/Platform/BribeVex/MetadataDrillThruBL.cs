/*
 * Manages metadata drill-through sets and their columns: creation, validation, update by comparing
 * column ids, deletion and reads, with storage delegated to MetadataDrillThruDAL and
 * MetadataDrillThruColumnBL. Two families of write methods sit side by side. One throws
 * FoundationsException with a hint taken from Validation_err_message_hints; the methods prefixed
 * "new" return MessageResult lists that are empty on success. Initialize prepares the data layer
 * and then makes the configurator report. GetNextRow turns the current data point and sort columns
 * into filters, runs the report to get its SQL, injects a keyset clause built by
 * BuildKeysetFilterSql and its helpers, and fetches the following row, while IsCurrentFormLocked
 * checks and takes a form lock for the row shown.
 */
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Transactions;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// All members are static; the only shared state is the static field and the hints dictionary,
    /// so the class is never instantiated to be used.
    /// </summary>
    public class MetadataDrillThruBL
    {

        static string defaultDatabase = null;
        public static void Initialize(string defaultDatabase)
        {
            // The drill-through data layer is initialized before the configurator report is looked
            // up and, when absent, created and saved.
            MetadataDrillThruDAL.Initialize();
            CreateDrillthruSetConfigurator();
        }

        /// <summary>
        /// The report through which the drill-through sets are configured (DrillthruManager/VU): made once, the bootstrap
        /// user's, in the System workspace, as the AutoTest and guide reports are made at start.
        /// </summary>
        private static void CreateDrillthruSetConfigurator()
        {
            // Any failure while building the report is logged and swallowed, so Initialize returns
            // normally even when the configurator could not be made.
            try
            {
                // The report is found by its name, and GetEditSaveVUForDrillthruSetConfigurator
                // sets the same name; the two texts must stay equal, or a new configurator would
                // be made at every start.
                if (VisualUnitBL.GetVisualUnit("Drill-Thru sets configurator") != null)
                    return;
                // The bootstrap user owns the configurator and, when it has to be created, the
                // System dashboard as well.
                DTO_User bootstrapUser = UserBL.GetUserByEmail(UserBL.BootstrapUserEmail, masterMode: false);
                // An existing dashboard named System is reused; otherwise one is created for the
                // bootstrap user and read back by its new id.
                DTO_DashBoard systemDashboard = DashBoardDAL.GetDashBoardByName("System")
                    ?? DashBoardBL.GetDashBoard(DashBoardBL.AddNewDashBoard("System", "System", 1, bootstrapUser, "").DashBoardId, null);
                // An empty shell report is created first to obtain an id, which the edit request
                // below then fills with the configurator's settings.
                DTO_VisualUnit configurator = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapUser, "");
                // written as it stands: a configurator has no measure, which saving a report asks for
                new VisualUnitDAL().Update(GetEditSaveVUForDrillthruSetConfigurator(configurator.VisualUnitId, bootstrapUser, systemDashboard).VisualUnit);
                // Runs only after the update, so the dashboard links to a report that already
                // carries the configurator name and viewer type.
                DashBoardDAL.AddVisualUnitToDashBoard(systemDashboard.DashBoardId, configurator.VisualUnitId, 5);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Unable to create the Drill-Thru sets configurator");
            }
        }

        /// <summary>
        /// Each message constant doubles as a key in Validation_err_message_hints, so editing a
        /// text here changes its lookup key too and keeps the pair in step.
        /// </summary>
        public const string ERR_INVALID_MDS_NAME = "Metadatadrillthruset with same name already exists.";
        public const string ERR_INVALID_MDS_FAILED = "Failed to create new Metadata Drillthru set.";
        public const string ERR_INVALID_UPDATE_MDS_FAILED = "Failed to update Metadata Drillthru set.";
        public const string ERR_INVALID_USERCONTEXT = "Invalid User.";
        public const string ERR_INVALID_SORTCOLUMNS = "No sortcolumns found for the drillthruset.";
        public const string ERR_BADREQUEST = "Bad Request.";
        public const string ERR_DATA_NOT_FOUND = "DATA NOT FOUND";
        public const string ERR_DATA_ALREADY_EXISTS = "DATA ALREADY EXISTS";
        public const string ERR_DRILLTHRUMANAGER_NOT_AVAILABLE = "Drillthru Manager Not available";

        /// <summary>
        /// Maps each error text to the user hint passed as the second argument of
        /// FoundationsException; lookups use the indexer, so throwing with a message that has no
        /// entry would raise KeyNotFoundException instead.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {
            { ERR_INVALID_MDS_NAME , "Please try again with different drillthru set name." },
            { ERR_INVALID_MDS_FAILED, "Please try again after sometime."  },
            { ERR_INVALID_UPDATE_MDS_FAILED, "Please try again after sometime."  },
            { ERR_INVALID_USERCONTEXT, "Please login again."},
            { ERR_INVALID_SORTCOLUMNS, "Please contact IT admin for the configurations."},
            { ERR_BADREQUEST, "Request object is invalid."},
            { ERR_DATA_NOT_FOUND, "Requested data not found"},
            { ERR_DATA_ALREADY_EXISTS, "Data already exists with given name."},
            { ERR_DRILLTHRUMANAGER_NOT_AVAILABLE, "Please try again later."}
        };

        /// <summary>
        /// Builds the edit request for the configurator; fields are set on request.VisualUnit
        /// without creating it, so a new Request_EditSaveVisualUnit must already hold a VisualUnit
        /// object. The creator passes only that VisualUnit on to the data layer.
        /// </summary>
        private static Request_EditSaveVisualUnit GetEditSaveVUForDrillthruSetConfigurator(int newVUId, DTO_User bootstrapUser, DTO_DashBoard systemDashboard)
        {
            Request_EditSaveVisualUnit request = new Request_EditSaveVisualUnit();
            request.VisualUnitId = newVUId;
            request.VisualUnit.VisualUnitId = newVUId;
            request.VisualUnit.Name = "Drill-Thru sets configurator";
            request.VisualUnit.Description = "Drill-Thru sets configurator";
            request.VisualUnit.ViewerType = Utilities.Helper.VisualUnitViewerType.MetadataDrillThruSetConfigurator;
            request.VisualUnit.Preview = "N";
            request.VisualUnit.RefreshInterval = 60;
            request.VisualUnit.PrivacyLock = Utilities.Helper.PrivacyLock.Public;
            request.VisualUnit.AllowDrillThru = "Y";
            request.VisualUnit.UserId = bootstrapUser.Id;
            request.VisualUnit.UpdatedByUserId = bootstrapUser.Id;
            request.dashboardName = systemDashboard.Name;
            return request;
        }

        /// <summary>
        /// Creates a set and its columns inside one TransactionScope; any exception thrown inside
        /// leaves the scope without Complete, so the creation is rolled back. Returns the inserted
        /// set object, or the empty DTO created here when the set row was not inserted.
        /// </summary>
        public static DTO_MetadataDrillThruSet CreateMetadataDrillThruSet(DTO_MetadataDrillThruSet metadataDrillThruSet)
        {
            DTO_MetadataDrillThruSet metaDataDrillThru = new DTO_MetadataDrillThruSet();
            // TransactionScopeOption.Required joins an ambient transaction if one exists, using
            // the read-committed options from CustomTransactionOptions.
            var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            using (TransactionScope transactionScope =
                               new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                //Validate
                metadataDrillThruSet.Name = metadataDrillThruSet.Name.Trim();
                var mdsList = GetAllMds(true);
                // Name and type compare case-insensitively, so an existing set "Sales" of type
                // "Order" blocks a new "sales " of type "ORDER" once it is trimmed.
                var existingMDS = mdsList.Where(x => x.Name.ToLower().Equals(metadataDrillThruSet.Name.ToLower()) && x.DrillThruType.ToLower().Equals(metadataDrillThruSet.DrillThruType.ToLower())).FirstOrDefault();
                // if a metadata drillthru set with this name exists already , throw errod
                if (existingMDS != null)
                {
                    TracerHelper.Info(ERR_INVALID_MDS_NAME, "Platform", "CreateMetadataDrillThruSet");
                    throw new FoundationsException(ERR_INVALID_MDS_NAME, Validation_err_message_hints[ERR_INVALID_MDS_NAME]);
                }

                // set as default mds if the drillthrutype doesnt have any mds attached.
                int isDefaultMDScount = mdsList.Where(x => x.DrillThruType != null && x.DrillThruType.ToLower().Equals(metadataDrillThruSet.DrillThruType.ToLower())).Count();
                if (isDefaultMDScount <= 0)
                {
                    metadataDrillThruSet.isDefault = 1;//setting as default mds
                }
                // Ids are assigned here, not by the store: the highest existing id plus one, so
                // existing ids 3 and 7 give 8, and an empty list gives 0.
                var newMDSId = 0;
                if (mdsList.Count > 0)
                {
                    newMDSId = mdsList.OrderByDescending(x => x.Id).FirstOrDefault().Id + 1;
                }

                // INSERT new METAdATA drillthru set
                if (!string.IsNullOrEmpty(metadataDrillThruSet.DrillThruType) && metadataDrillThruSet.drillThruSetColumns.Count > 0)
                {
                    metaDataDrillThru = new DTO_MetadataDrillThruSet();
                    metaDataDrillThru.Id = newMDSId;
                    metaDataDrillThru.HLSysType = metadataDrillThruSet.HLSysType;
                    metaDataDrillThru.Name = metadataDrillThruSet.Name;
                    metaDataDrillThru.FactGroupName = metadataDrillThruSet.FactGroupName;
                    metaDataDrillThru.DrillThruType = metadataDrillThruSet.DrillThruType;
                    metaDataDrillThru.FromTableQuery = metadataDrillThruSet.FromTableQuery;
                    metaDataDrillThru.isDefault = metadataDrillThruSet.isDefault;
                    metaDataDrillThru.IsSearchAllowed = metadataDrillThruSet.IsSearchAllowed;
                    metaDataDrillThru.IsColumnSearchAllowed = metadataDrillThruSet.IsColumnSearchAllowed;
                    metaDataDrillThru.RenderMode = 1;
                    metaDataDrillThru.CreatedOn = DateTime.Now;
                    metaDataDrillThru.LastUpdatedOn = DateTime.Now;
                    metaDataDrillThru.SortColumns = metadataDrillThruSet.SortColumns;
                    metaDataDrillThru.DefaultAliasName = metadataDrillThruSet.DefaultAliasName;
                    metaDataDrillThru.AdditionalButtons = metadataDrillThruSet.AdditionalButtons;
                    metaDataDrillThru.Visible = metadataDrillThruSet.Visible;
                    var MDSCreatedId = InsertNewMDS(metaDataDrillThru);
                    if (MDSCreatedId <= 0)
                    {
                        TracerHelper.Info(ERR_INVALID_MDS_FAILED, "Platform", "CreateMetadataDrillThruSet");
                        throw new FoundationsException(ERR_INVALID_MDS_FAILED, Validation_err_message_hints[ERR_INVALID_MDS_FAILED]);
                    }
                }
                //
                if (metadataDrillThruSet.drillThruSetColumns != null && metadataDrillThruSet.drillThruSetColumns.Count > 0)
                {

                    List<DTO_MetadataDrillThruColumn> mdsColumns = metadataDrillThruSet.drillThruSetColumns;
                    // Each column gets its resolved field name, the new set id and fresh
                    // timestamps; ToList runs the Select at once, so the assignments happen before
                    // the insert.
                    mdsColumns = mdsColumns.Select(x => { x.FieldName = GetFieldName(x, x.FieldName); x.MetaDataDrillThruSetId = newMDSId; x.CreatedOn = DateTime.Now; x.LastUpdatedOn = DateTime.Now; x.MetaDataDrillThruSetId = newMDSId; return x; }).ToList();
                    var MDSCCreatedFlag = MetadataDrillThruColumnBL.InsertMetadataDrillThruSetColumn(mdsColumns, newMDSId);
                    // Encryption flags are updated right after the insert and before its returned
                    // count is checked; a count of 0 or less then throws inside the scope.
                    MetadataDrillThruColumnBL.UpdateEncryptforMDSCId(mdsColumns);
                    if (MDSCCreatedFlag <= 0)
                    {
                        TracerHelper.Info(ERR_INVALID_MDS_FAILED, "Platform", "CreateMetadataDrillThruSet");
                        throw new FoundationsException(ERR_INVALID_MDS_FAILED, Validation_err_message_hints[ERR_INVALID_MDS_FAILED]);
                    }
                }

                // Metadata foreign keys are refreshed while the scope is still open, just before
                // Complete.
                SchemaInitDAL.UpdateMetaDataFKs();
                transactionScope.Complete();
                TracerHelper.Info("New Metadata drillthru set with name:" + metadataDrillThruSet.Name + " was created successfully", "Platform", "CreateMetadataDrillThruSet");

            }

            return metaDataDrillThru;
        }

        /// <summary>
        /// A set is valid only when type, name, fact group and from-table query are all non-empty
        /// according to Helper.IsNullOrEmpty and it has at least one column; drillThruSetColumns
        /// must not be null, since its Count is read directly.
        /// </summary>
        public static bool ValidMDS(DTO_MetadataDrillThruSet metadataDrillThruSet)
        {
            if (
            Helper.IsNullOrEmpty(metadataDrillThruSet.DrillThruType) ||
            Helper.IsNullOrEmpty(metadataDrillThruSet.Name) ||
            Helper.IsNullOrEmpty(metadataDrillThruSet.FactGroupName) ||
            metadataDrillThruSet.drillThruSetColumns.Count == 0 ||
            Helper.IsNullOrEmpty(metadataDrillThruSet.FromTableQuery)
            )
            {
                return false;
            }

            return true;
        }

        //new function with Error message List as Response
        public static List<MessageResult> newCreateMetadataDrillThruSet(DTO_MetadataDrillThruSet metadataDrillThruSet)
        {
            // Creates a set as CreateMetadataDrillThruSet does, but reports problems as
            // MessageResult entries instead of throwing, with an empty list meaning success. Each
            // early return leaves the scope without Complete, so nothing written before it is
            // kept.
            List<MessageResult> result = new List<MessageResult>();
            var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            using (TransactionScope transactionScope =
                               new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                // Metadata Drillthruset Validation
                if (!ValidMDS(metadataDrillThruSet))
                {
                    result.Add(new MessageResult("Create DrillThru", "MetaDataDrillThruSet Data is Incorrect", Helper.Status.Failed, string.Empty));
                    return result;
                }


                //If a metadata drillthru set with this name exists already , throwing error.
                var mdsList = GetAllMds(true);
                // The same case-insensitive name-and-type duplicate check as in
                // CreateMetadataDrillThruSet, reported as a failure message instead of an
                // exception.
                var existingMDS = mdsList.Where(x => x.Name.ToLower().Equals(metadataDrillThruSet.Name.ToLower()) && x.DrillThruType.ToLower().Equals(metadataDrillThruSet.DrillThruType.ToLower())).FirstOrDefault();

                if (existingMDS != null)
                {
                    TracerHelper.Info(ERR_INVALID_MDS_NAME, "Platform", "newCreateMetadataDrillThruSet");
                    result.Add(new MessageResult("Create DrillThru", ERR_INVALID_MDS_NAME, Helper.Status.Failed, string.Empty));
                    return result;
                }

                // set as default mds if the drillthrutype doesnt have any mds attached.
                int isDefaultMDScount = mdsList.Where(x => x.DrillThruType != null && x.DrillThruType.ToLower().Equals(metadataDrillThruSet.DrillThruType.ToLower())).Count();
                if (isDefaultMDScount <= 0)
                {
                    metadataDrillThruSet.isDefault = 1;//setting as default mds
                }
                var newMDSId = 0;
                if (mdsList.Count > 0)
                {
                    newMDSId = mdsList.OrderByDescending(x => x.Id).FirstOrDefault().Id + 1;
                }

                // INSERT new METAdATA drillthru set
                if (!string.IsNullOrEmpty(metadataDrillThruSet.DrillThruType) && metadataDrillThruSet.drillThruSetColumns.Count > 0)
                {
                    // Unlike CreateMetadataDrillThruSet, the incoming object itself is stamped
                    // with the id, render mode and timestamps and passed to newInsertMDS, so the
                    // caller sees these values afterwards.
                    metadataDrillThruSet.Id = newMDSId;
                    metadataDrillThruSet.RenderMode = 1;
                    metadataDrillThruSet.CreatedOn = DateTime.Now;
                    metadataDrillThruSet.LastUpdatedOn = DateTime.Now;
                    var MDSCreatedId = MetadataDrillThruDAL.newInsertMDS(metadataDrillThruSet);
                    if (MDSCreatedId <= 0)
                    {
                        TracerHelper.Info(ERR_INVALID_MDS_FAILED, "Platform", "newCreateMetadataDrillThruSet");
                        result.Add(new MessageResult("Create DrillThru", ERR_INVALID_MDS_FAILED, Helper.Status.Failed, string.Empty));
                        return result;
                    }
                }

                //Set Default PrimaryKeys for MDSC
                List<int> metaDataIds = metadataDrillThruSet.drillThruSetColumns.Where(e => e.MetaDataId.HasValue).Select(e => e.MetaDataId.Value).ToList();
                if (metaDataIds.Count > 0)
                {
                    var tablePrimaryKeys = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetPrimaryKeysforTables(metaDataIds);
                    var defaultMDSCList = MetadataDrillThruDAL.GetDefaultMDSCEntries(tablePrimaryKeys);
                    defaultMDSCList = defaultMDSCList.Where(x => !metadataDrillThruSet.drillThruSetColumns.Any(y => y.MetaDataId == x.MetaDataId)).ToList();
                    metadataDrillThruSet.drillThruSetColumns = defaultMDSCList.Concat(metadataDrillThruSet.drillThruSetColumns).ToList();
                }

                // INSERT new return object METAdATA drillthru set column
                if (metadataDrillThruSet.drillThruSetColumns != null && metadataDrillThruSet.drillThruSetColumns.Count > 0)
                {

                    List<DTO_MetadataDrillThruColumn> mdsColumns = metadataDrillThruSet.drillThruSetColumns;
                    // The default entries added above get their field names, the new set id and
                    // timestamps here as well.
                    mdsColumns = mdsColumns.Select(x => { x.FieldName = GetFieldName(x, x.FieldName); x.MetaDataDrillThruSetId = newMDSId; x.CreatedOn = DateTime.Now; x.LastUpdatedOn = DateTime.Now; return x; }).ToList();

                    // newInsertMetadataDrillThruSetColumn must return a positive value; 0 or less
                    // adds a failure message and returns before Complete.
                    var MDSCCreatedFlag = MetadataDrillThruColumnBL.newInsertMetadataDrillThruSetColumn(mdsColumns, newMDSId);
                    if (MDSCCreatedFlag <= 0)
                    {
                        TracerHelper.Info(ERR_INVALID_MDS_FAILED, "Platform", "newCreateMetadataDrillThruSet");
                        result.Add(new MessageResult("Create DrillThru", ERR_INVALID_MDS_FAILED, Helper.Status.Failed, string.Empty));
                        return result;
                    }
                }

                SchemaInitDAL.UpdateMetaDataFKs();
                transactionScope.Complete();
                TracerHelper.Info("New Metadata drillthru set with name:" + metadataDrillThruSet.Name + " was created successfully", "Platform", "newCreateMetadataDrillThruSet");

            }

            return result;
        }

        /// <summary>
        /// Keeps a non-empty fieldName as it is; otherwise looks the name up by the column's
        /// MetaDataId, first as the FieldName of the matching metadata row and then as the
        /// ColumnName of the metadata field. The first lookup overwrites the initial "Field Name"
        /// text, so when both lookups find nothing the result is null or empty rather than that
        /// text.
        /// </summary>
        public static string GetFieldName(DTO_MetadataDrillThruColumn x, string fieldName)
        {
            var defaultFieldName = "Field Name";
            Dictionary<string, Object> FieldKeyDictionary = new Dictionary<string, object>();
            //Get FieldName or Display from MetaData Table
            if (Helper.IsNullOrEmpty(fieldName))
            {
                FieldKeyDictionary.Clear();
                FieldKeyDictionary.Add("FieldKey", x.MetaDataId);
                defaultFieldName = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetAllMetaDataValues(FieldKeyDictionary).Select(m => m.FieldName).FirstOrDefault();

                //FieldName not available in MetaData table, then Get FieldName and Display from MetaDataField
                if (Helper.IsNullOrEmpty(defaultFieldName))
                {
                    // A null MetaDataId is looked up as key 0 through GetValueOrDefault.
                    DTO_MetaDataField metaDataField = MetaDataBL.GetMetaDataFieldWithFieldKey(x.MetaDataId.GetValueOrDefault());
                    if (metaDataField is not null)
                        defaultFieldName = metaDataField.ColumnName;
                }
            }
            else
                defaultFieldName = fieldName;

            return defaultFieldName;
        }

        public static List<string> GetDrillThruTypes()
        {
            // Drill-through types come from the metadata data layer, not from the stored sets.
            return Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetDrillThruTypes();
        }

        public static int GetMDSIdUsingFactGroup(string factGroup)
        {
            return MetadataDrillThruDAL.GetMDSIdUsingFactGroup(factGroup);
        }

        public static int GetDrillThruSeIdUsingDrillThruSetName(string drillThruSetName)
        {
            return MetadataDrillThruDAL.GetDrillThruSeIdUsingDrillThruSetName(drillThruSetName);
        }

        /// <summary>
        /// This method gets the list of all mds from DTO_MetadataDrillThruSet table.
        /// </summary>
        /// <returns>List<DTO_MetadataDrillThruSet></returns>
        public static List<DTO_MetadataDrillThruSet> GetAllMds(bool skipDefault = true)
        {
            return MetadataDrillThruDAL.GetAllMds(skipDefault);
        }

        /// <summary>
        /// This method insert a new mds in DTO_MetadataDrillThruSet 
        /// </summary>
        /// <param name="metaDataDrillThru"></param>
        /// <returns>int Id of new created mds</returns>
        public static int InsertNewMDS(DTO_MetadataDrillThruSet metaDataDrillThru)
        {
            return MetadataDrillThruDAL.InsertNewMDS(metaDataDrillThru);
        }

        /// <summary>
        /// This method gets the mds with its metadata criteria
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static DTO_MetadataDrillThruSet GetMetadataDrillThruSet(int id, bool skipDefault = true)
        {
            var requestMDSObject = MetadataDrillThruDAL.GetMetadataDrillThruSet(id, skipDefault);
            // Columns are read only when the set is found; a missing set returns null with no
            // column read.
            if (requestMDSObject != null)
            {
                requestMDSObject.drillThruSetColumns = MetadataDrillThruDAL.GetMetadataDrillThruColumns(id);
            }
            return requestMDSObject;
        }

        public static DTO_MetadataDrillThruSet newGetMetadataDrillThruSet(int id, bool skipDefault = true)
        {
            // Same as GetMetadataDrillThruSet, but both the set and its columns are read through
            // the data layer's "new" methods.
            var requestMDSObject = MetadataDrillThruDAL.newGetMetadataDrillThruSet(id, skipDefault);
            if (requestMDSObject != null)
            {
                requestMDSObject.drillThruSetColumns = MetadataDrillThruDAL.newGetMetadataDrillThruColumns(id);
            }
            return requestMDSObject;
        }

        public static List<DTO_MetadataDrillThruColumn> GetMetadataDrillThruColumnsForMetaDataId(int fieldKey)
        {
            return MetadataDrillThruDAL.GetMetadataDrillThruColumnsForMetaDataId(fieldKey);
        }
        
        //with validation for return code and function taken by datalayer in restructure for tls_metadatadrillthruset 
        public static DTO_MetadataDrillThruSet UpdateMetadataDrillThruSet(DTO_MetadataDrillThruSet requestMDSObject)
        {
            //Update MDS 
            MetadataDrillThruDAL.UpdateMetadataDrillThruSet(requestMDSObject);

            //Get MDS with mds Criteria
            var requestMDSObjectDB = GetMetadataDrillThruSet(requestMDSObject.Id);
            // By this point the set row has already been written and reloaded with its stored
            // columns; a reload with no set or no column list throws ERR_BADREQUEST instead of
            // reconciling columns.
            if ((null != requestMDSObjectDB) && (null != requestMDSObjectDB.drillThruSetColumns))
            {
                //Find Differentials
                List<int> currentMDSCIds = requestMDSObjectDB.drillThruSetColumns.Select(e => e.Id).ToList();
                // Ids are compared as sets: with stored ids 1, 2, 3 and request ids 2, 3, 0,
                // Intersect gives 2 and 3 to update, stored minus request gives 1 to delete, and
                // request minus stored gives 0 to insert.
                List<int> newMDSCIds = requestMDSObject.drillThruSetColumns.Select(e => e.Id).ToList();
                List<int> tobeupdated = new List<int>();
                List<int> tobedeleted = new List<int>();
                List<int> tobeinserted = new List<int>();
                if (currentMDSCIds is not null)
                {
                    tobeupdated = currentMDSCIds.Intersect(newMDSCIds).ToList();
                    tobedeleted = currentMDSCIds.Except(newMDSCIds).ToList();
                }
                if (newMDSCIds is not null)
                {
                    tobeinserted = newMDSCIds.Except(currentMDSCIds).ToList();
                }
                //Do Update
                if (null != requestMDSObjectDB.drillThruSetColumns)
                {
                    var tobeDeletedMDSCObjects = requestMDSObjectDB.drillThruSetColumns.Where(e => tobedeleted.Contains(e.Id)).ToList();
                    // CheckIfMDSCIsPrimaryKeyColumn either throws or returns false, so the delete
                    // runs only when none of the removed columns is a table's primary key.
                    if (!CheckIfMDSCIsPrimaryKeyColumn(tobeDeletedMDSCObjects))
                        MetadataDrillThruColumnBL.DeleteMetadataDrillThruSetColumn(tobeDeletedMDSCObjects);
                }
                if (null != requestMDSObject.drillThruSetColumns)
                {
                    MetadataDrillThruColumnBL.UpdateMetadataDrillThruSetColumn(requestMDSObject.drillThruSetColumns.Where(e => tobeupdated.Contains(e.Id)).ToList(), requestMDSObject.Id);
                    // Where with Contains picks every request column whose id is in the set, so
                    // several new columns that share one id are all inserted, even though Except
                    // lists that id once.
                    MetadataDrillThruColumnBL.InsertMetadataDrillThruSetColumn(requestMDSObject.drillThruSetColumns.Where(e => tobeinserted.Contains(e.Id)).ToList(), requestMDSObject.Id);
                }
                // Encryption flags are refreshed for the whole request column list, covering both
                // the updated and the newly inserted columns.
                MetadataDrillThruColumnBL.UpdateEncryptforMDSCId(requestMDSObject.drillThruSetColumns);
                return requestMDSObject;
            }
            else
            {
                throw new FoundationsException(ERR_BADREQUEST, Validation_err_message_hints[ERR_BADREQUEST]);
            }
        }

        //new function for error message as List of MessageResult
        public static List<MessageResult> newUpdateMetadataDrillThruSet(DTO_MetadataDrillThruSet requestMDSObject)
        {
            // Performs the same id-based reconciliation as UpdateMetadataDrillThruSet and reports
            // problems as MessageResult entries, with an empty list on success. It also validates
            // the set first and merges default primary-key columns as creation does.
            var result = new List<MessageResult>();
            if (!ValidMDS(requestMDSObject))
            {
                result.Add(new MessageResult("Update DrillThru", "MetaDataDrillThruSet Data is Incorrect", Helper.Status.Failed, string.Empty));
                return result;
            }

            //Update MDS 
            var MDSUpdateId = MetadataDrillThruDAL.newUpdateMetadataDrillThruSet(requestMDSObject);
            // The data layer's newUpdateMetadataDrillThruSet signals failure with null.
            if (MDSUpdateId == null)
            {
                result.Add(new MessageResult("Update DrillThru", ERR_INVALID_UPDATE_MDS_FAILED, Helper.Status.Failed, string.Empty));
                return result;
            }

            //Get MDS with mds Criteria
            var requestMDSObjectDB = GetMetadataDrillThruSet(requestMDSObject.Id);

            //Set Default PrimaryKeys for MDSC
            List<int> metaDataIds = requestMDSObject.drillThruSetColumns.Where(e => e.MetaDataId.HasValue).Select(e => e.MetaDataId.Value).ToList();
            if (metaDataIds.Count > 0)
            {
                var tablePrimaryKeys = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetPrimaryKeysforTables(metaDataIds);
                var defaultMDSCList = MetadataDrillThruDAL.GetDefaultMDSCEntries(tablePrimaryKeys);
                defaultMDSCList = defaultMDSCList.Where(x => !requestMDSObject.drillThruSetColumns.Any(y => y.MetaDataId == x.MetaDataId)).ToList();
                requestMDSObject.drillThruSetColumns = defaultMDSCList.Concat(requestMDSObject.drillThruSetColumns).ToList();
            }

            // INSERT new return object METAdATA drillthru set column
            if (requestMDSObject.drillThruSetColumns != null && requestMDSObject.drillThruSetColumns.Count > 0)
            {
                List<DTO_MetadataDrillThruColumn> mdsColumns = requestMDSObject.drillThruSetColumns;
                // Each column, default entries included, gets its resolved field name and fresh
                // timestamps before the comparison.
                mdsColumns = mdsColumns.Select(x => { x.FieldName = GetFieldName(x, x.FieldName); x.CreatedOn = DateTime.Now; x.LastUpdatedOn = DateTime.Now; return x; }).ToList();
            }

            //Find Differentials
            if ((null != requestMDSObjectDB) && (null != requestMDSObjectDB.drillThruSetColumns))
            {
                List<int> currentMDSCIds = requestMDSObjectDB.drillThruSetColumns.Select(e => e.Id).ToList();
                List<int> newMDSCIds = requestMDSObject.drillThruSetColumns.Select(e => e.Id).ToList();
                List<int> tobeupdated = new List<int>();
                List<int> tobedeleted = new List<int>();
                List<int> tobeinserted = new List<int>();
                if (currentMDSCIds is not null)
                {
                    tobeupdated = currentMDSCIds.Intersect(newMDSCIds).ToList();
                    tobedeleted = currentMDSCIds.Except(newMDSCIds).ToList();
                }
                if (newMDSCIds is not null)
                {
                    tobeinserted = newMDSCIds.Except(currentMDSCIds).ToList();
                }
                //Do Update
                if (null != requestMDSObjectDB.drillThruSetColumns)
                {
                    var tobeDeletedMDSCObjects = requestMDSObjectDB.drillThruSetColumns.Where(e => tobedeleted.Contains(e.Id)).ToList();
                    // Unlike UpdateMetadataDrillThruSet, removed columns are not checked against
                    // table primary keys here; a false result from the delete stops the update
                    // with a failure message.
                    var deleteFlag = MetadataDrillThruColumnBL.newDeleteMetadataDrillThruSetColumn(tobeDeletedMDSCObjects);
                    if (!deleteFlag)
                    {
                        result.Add(new MessageResult("Update DrillThru", "Failed to update MetadataDrillThruSetColumn", Helper.Status.Failed, string.Empty));
                        return result;
                    }
                }
                if (null != requestMDSObject.drillThruSetColumns)
                {
                    var updateResult = MetadataDrillThruColumnBL.newUpdateMetadataDrillThruSetColumn(requestMDSObject.drillThruSetColumns.Where(e => tobeupdated.Contains(e.Id)).ToList(), requestMDSObject.Id);
                    // If the update returns false the insert is not attempted; otherwise the
                    // insert must return exactly the number of columns selected for insertion, so
                    // three new columns need a count of 3.
                    if ((!updateResult) || (MetadataDrillThruColumnBL.newInsertMetadataDrillThruSetColumn(requestMDSObject.drillThruSetColumns.Where(e => tobeinserted.Contains(e.Id)).ToList(), requestMDSObject.Id) != (requestMDSObject.drillThruSetColumns.Where(e => tobeinserted.Contains(e.Id)).Count())))
                    {
                        result.Add(new MessageResult("Update DrillThru", "Failed to update MetadataDrillThruSetColumn", Helper.Status.Failed, string.Empty));
                        return result;
                    }
                }

                return result;

            }
            else
            {
                // Reached when the reload finds no set or no column list.
                result.Add(new MessageResult("Update DrillThru", "MetaDataDrillThruSet does not Exist", Helper.Status.Failed, string.Empty));
                return result;
            }
        }
        public static DTO_MetadataDrillThruSet SetDrillthruView(DTO_MetadataDrillThruSet requestMDSObject)
        {
            // Passes the columns and the set id to MetadataDrillThruColumnBL.SetDrillthruView only
            // when the list is non-null; the same object is returned either way.
            if (null != requestMDSObject.drillThruSetColumns)
                MetadataDrillThruColumnBL.SetDrillthruView(requestMDSObject.drillThruSetColumns, requestMDSObject.Id);
            return requestMDSObject;
        }

        // Delete Primary key
        private static bool CheckIfMDSCIsPrimaryKeyColumn(List<DTO_MetadataDrillThruColumn> drillThruSetColumns)
        {
            // Each column is looked up among the metadata tables by table name and primary key
            // name, using ordinal, case-sensitive string equality. The first match throws
            // ERR_BADREQUEST, so a false return means none of the columns is a primary key.
            MetaDataBL metaDataBL = new MetaDataBL();
            var metaDataTables = metaDataBL.GetMetaDataTables();
            foreach (var mdsc in drillThruSetColumns)
            {
                var metaDataTable = metaDataTables.Where(t => t.TableName == mdsc.TableName && t.PrimaryKeyName == mdsc.ColumnName).FirstOrDefault();
                if (metaDataTable is not null)
                    throw new FoundationsException(ERR_BADREQUEST, "One of the column you wish to delete is primary key column. Please add it again and try saving.");
            }
            return false;
        }

        public static bool DeleteMetadataDrillThruSet(int id)
        {
            // Only a non-default set (isDefault 0) with no columns is deleted; a set that still
            // has columns throws, and a default set throws with its drill-through type named in
            // the message. After a successful delete, UpdateDeletedOnForMDSC is called for the
            // same set id.
            var mds = GetMetadataDrillThruSet(id);
            if (mds != null && mds.isDefault == 0)
            {
                if (mds != null && mds.drillThruSetColumns.Count > 0)
                {
                    throw new FoundationsException(ERR_BADREQUEST, "This drillthru set cannot be deleted as it is associated with drillthruset columns");
                }
                var isDeleted = MetadataDrillThruDAL.DeleteMetadataDrillThruSet(id) > 0 ? true : false;
                if (isDeleted)
                {
                    MetadataDrillThruDAL.UpdateDeletedOnForMDSC(id);
                }
                return isDeleted;
            }
            else
            {
                throw new FoundationsException(ERR_BADREQUEST, "This drillthru set cannot be deleted as it is default drillthru set for DrillThruType - " +mds.DrillThruType+ ". Please assign other drillthru set as default drillthru set for DrillthruType " + mds.DrillThruType + " and then delete.");
            }
        }

        /// <summary>
        /// This method gets the next row
        /// </summary>
        /// <param name="reqDrillThruData"></param>
        /// <param name="vu"></param>
        /// <param name="currentuser"></param>
        /// <param name="skipInjectFilter"></param>
        /// <returns></returns>
        public static DTO_AutoNextDrillThru GetNextRow(DrillThruVisualUnitWithId reqDrillThruData, DTO_VisualUnit vu, DTO_User currentuser, bool skipInjectFilter)
        {
            // Finds the row after the current one in drill-through order. Data points become
            // include filters and sort columns become value-present filters. The report is then
            // run to obtain its SQL, a keyset clause replaces the default filter placeholder, and
            // the DataSet overload runs the result.
            DTO_AutoNextDrillThru ret = new DTO_AutoNextDrillThru();
            DDTO_RunVisualUnitResult visualUnitResult = new DDTO_RunVisualUnitResult();
            string sortColumnStr = string.Empty;
            int? qsnext;
            // GetSortColumnStr yields the comma-separated sort entries that feed both the
            // value-present filters here and the keyset clause later.
            DrillthruBL.GetSortColumnStr(reqDrillThruData.drillThruDP?.sortColumns, reqDrillThruData.drillThruSetId, reqDrillThruData.vuId, out qsnext, out sortColumnStr);
            string[] drillthruSortsNext = string.IsNullOrEmpty(sortColumnStr) ? null : sortColumnStr.Split(',');

            // The list is sized to the incoming data point count; a missing drillThruDP or dimDPs
            // gives an empty list and so no data-point filters.
            List<DTO_VisualUnitDrillThruValue> drillThruDPsNext = new List<DTO_VisualUnitDrillThruValue>(reqDrillThruData.drillThruDP?.dimDPs?.Count ?? 0);
            var dimDPsNext = reqDrillThruData.drillThruDP?.dimDPs;
            if (dimDPsNext is not null)
            {
                for (int i = 0; i < dimDPsNext.Count; i++)
                {
                    var d = dimDPsNext[i];
                    var fv = d.val;
                    // Data points whose value is exactly "Aggregate" (ordinal, case-sensitive) are
                    // left out.
                    if (string.Equals(fv, "Aggregate", System.StringComparison.Ordinal)) continue;
                    drillThruDPsNext.Add(new DTO_VisualUnitDrillThruValue { MetaDataId = d.mdId, MetaDataBinId = d.mdBId, FilterValue = fv });
                }
            }


            // Missing axis lists are treated as empty, so the search below simply finds no match.
            var xAxisListNext = vu.XAxisList ?? new List<DTO_VisualUnitDetail>();
            var yAxisListNext = vu.YAxisList ?? new List<DTO_VisualUnitDetail>();

            var patternNext = new Regex(@"([0-9]*)~(.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

            // When the report has no filter list, a new one is assigned to vu; either way the
            // data-point filters are appended to the caller's vu before the clone below is taken.
            var filterableNext = vu.FilterableList ?? (vu.FilterableList = new List<DTO_VisualUnitDetail>(drillThruDPsNext.Count));
            for (int i = 0; i < drillThruDPsNext.Count; i++)
            {
                var dv = drillThruDPsNext[i];

                // Summation rows are not added as filters.
                if (dv.FilterValue == "SUMMATION") continue;

                // Find the matching DTO_VisualUnitDetail by MetaDataId (+ optional bin id match).
                DTO_VisualUnitDetail match = null;
                for (int j = 0; j < xAxisListNext.Count; j++)
                {
                    var dp = xAxisListNext[j];
                    // A detail matches on MetaDataId and bin: bin id 0 matches a detail with no
                    // bin, and any other bin id must equal the detail's bin id. The x axis is
                    // searched first, and the y axis only when nothing matched there.
                    if (dp.MetaDataId == dv.MetaDataId &&
                        (((dv.MetaDataBinId == 0 && dp.MetaDataBin is null) || (dp.MetaDataBin is not null && dv.MetaDataBinId == dp.MetaDataBin.Id))))
                    {
                        match = dp;
                        break;
                    }
                }

                if (match is null)
                {
                    for (int j = 0; j < yAxisListNext.Count; j++)
                    {
                        var dp = yAxisListNext[j];
                        if (dp.MetaDataId == dv.MetaDataId &&
                            (((dv.MetaDataBinId == 0 && dp.MetaDataBin is null) || (dp.MetaDataBin is not null && dv.MetaDataBinId == dp.MetaDataBin.Id))))
                        {
                            match = dp;
                            break;
                        }
                    }
                }

                // Data points with no matching axis detail add no filter.
                if (match is null) continue;


                var fv = dv.FilterValue;
                // A value containing "~" keeps only what follows its first "~": "12~North" gives
                // "North", and because the digit group may be empty, "ab~cd" gives "cd".
                if (fv is not null && fv.IndexOf('~') >= 0)
                {
                    var m = patternNext.Match(fv);
                    if (m.Success) fv = m.Groups[2].Value;
                }

                // The filter copies the matched detail's metadata, aggregate, bin and
                // drill-through settings and wraps the value as [INCLUDE][ANY][value], for example
                // [INCLUDE][ANY][North].
                var f = new DTO_VisualUnitDetail
                {
                    MetaDataId = match.MetaDataId,
                    MetaDataAggregate = match.MetaDataAggregate,
                    MetaData = match.MetaData,
                    MetaDataBin = match.MetaDataBin,
                    DrillThruSetId = match.DrillThruSetId,
                    SingleValueReport = match.SingleValueReport,
                    MeasureSet = match.MeasureSet,
                    AllowDrillThru = match.AllowDrillThru,
                    VisualUnitId = match.VisualUnitId,
                    FilterValue = "[INCLUDE][ANY][" + fv + "]",
                    AxisType = "F",
                    DisplayOrder = match == null ? 0 : 0
                };

                filterableNext.Add(f);
            }

            //Create a clone of the object
            DTO_VisualUnit requestNext = vu.Clone() as DTO_VisualUnit;

            //Add column filters for Drillthru Order By columns to Filter to get the next row.
            if (drillthruSortsNext is not null && drillthruSortsNext.Length > 0)
            {
                // captures the bracket token for each sort entry, regardless of leading sign
                // (handles both `[name]` and `-[name]` formats.)
                var bracketRegex = new Regex(@"\[.*?\]", RegexOptions.Compiled | RegexOptions.CultureInvariant);
                for (int i = 0; i < drillthruSortsNext.Length; i++)
                {
                    string sortStr = drillthruSortsNext[i].Trim();
                    if (sortStr.Length == 0) continue;

                    // The text before the first "." is passed as the sort type; an entry with no
                    // "." passes the whole entry.
                    string[] cols = sortStr.Split('.');

                    string sortType = (cols.Length > 0) ? cols[0] : string.Empty;

                    var m = bracketRegex.Match(sortStr);
                    if (!m.Success) continue;

                    // The bracket token without its brackets is the metadata name, so "t.[OrderId]
                    // desc" gives "OrderId".
                    var metaDataName = m.Value.Substring(1, m.Value.Length - 2);
                    var detail = MetaDataBL.GetMetadataDetails(reqDrillThruData.drillThruSetId, metaDataName, -1, sortType);
                    if (detail is null || string.IsNullOrEmpty(detail.FieldName)) continue;

                    // The filter keeps rows where the sort column has a value: when the current
                    // row's value parses as an int, such as 42, the filter is "> -1"; otherwise,
                    // including when the value is missing or is text such as "East", it is "is not
                    // null".
                    bool blankVSNull = true;
                    if (reqDrillThruData.columnsData is not null &&
                        reqDrillThruData.columnsData.TryGetValue(detail.FieldName, out var existingVal) &&
                        existingVal is not null)
                    {
                        var existingValString = existingVal.ToString();
                        blankVSNull = !int.TryParse(existingValString, out _);
                    }

                    requestNext.FilterableList.Add(new DTO_VisualUnitDetail
                    {
                        MetaDataId = detail.FieldKey,
                        AxisType = "F",
                        DisplayOrder = 0,
                        FilterValue = blankVSNull ? "is not null" : "> -1",
                        FilterDisplayText = blankVSNull ? "is not null" : "> -1",
                        _internal_types_filterlookup = 16
                    });
                }
            }


            var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            requestNext.BuildQuery = true;
            // The report is run with BuildQuery set, and only the result's SqlString and
            // SearchString are used; a missing or empty SqlString returns an empty
            // DTO_AutoNextDrillThru.
            visualUnitResult = VisualUnitBL.RunVisualUnit(currentuser, requestNext, currentuser.Id, true, reqDrillThruData.drillThruDP.meId, 1, 1, reqDrillThruData.drillThruSetId, transactionOptions, 0, 0, reqDrillThruData.drillThruSearchString, false, reqDrillThruData.InputSearchList, true, sortColumnStr, "AutoNext");
            if (visualUnitResult == null || string.IsNullOrEmpty(visualUnitResult.SqlString))
                return new DTO_AutoNextDrillThru();

            // BuildQuery is reset on requestNext once the SQL has been obtained.
            requestNext.BuildQuery = false;
            //Replace the default filter placeholder with the keyset filter for Get Next row
            if (!skipInjectFilter && drillthruSortsNext is not null && drillthruSortsNext.Length <= 2)
            {
                string sqlPart = BuildKeysetFilterSql(drillthruSortsNext, reqDrillThruData);
                if (!string.IsNullOrEmpty(sqlPart))
                {
                    visualUnitResult.SqlString = visualUnitResult.SqlString.Replace("AND ( (1 = 1))", sqlPart);
                }
            }

            // The DataSet overload runs the final SQL with the search string, and the sort string
            // is returned alongside the data.
            ret.DrillThruData = GetNextRow(visualUnitResult.SqlString, visualUnitResult.SearchString);
            ret.SortColumnStr = sortColumnStr;
            return ret;
        }
        // Value formatter for a sort column. Quotes datetimes, leaves integer values bare,
        // single-quotes (with escaping) everything else. Shared by the keyset builders.
        private static string FormatValueForSQL(object value, Helper.HLDataType dataType)
        {
            // Null becomes the bare SQL literal NULL; braces are stripped from every other value
            // before it is formatted.
            if (value == null) return "NULL";

            string valStr = value.ToString().Replace("{", "").Replace("}", "");

            // Date/Time fields — quote FIRST so digit-only datetimes don't get unquoted by the numeric check
            if (dataType == Helper.HLDataType.DateTime)
            {
                // DateTime values try two month/day patterns with AM/PM and then invariant
                // parsing, and are emitted quoted with millisecond precision; a DateTime value
                // that fails all three falls through to the int and string rules below.
                if (
                    DateTime.TryParseExact(valStr, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate) ||
                        DateTime.TryParseExact(valStr, "MM/dd/yyyy h:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate) ||
                        DateTime.TryParse(valStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                {
                    return $"'{parsedDate:yyyy-MM-dd HH:mm:ss.fff}'";
                }
            }

            // Numeric types can be added directly
            if (int.TryParse(valStr, out _))
            {
                return valStr;
            }

            // Escape single quotes and wrap in single quotes for other types
            return $"'{valStr.Replace("'", "''")}'";
        }
        public static DataSet GetNextRow(string drillthruSQL, string searchText)
        {
            return MetadataDrillThruDAL.GetNextRow(drillthruSQL, searchText);
        }
        public static List<DTO_MDSTable> GetFilteredMDS(string mdsName, string factGroup)
        {
            return MetadataDrillThruDAL.GetFilteredMetadataDrillThruSets(mdsName, factGroup);
        }
        private static string FormatValueBasedOnDatatype(object value, Helper.HLDataType dataType)
        {
            // Unlike FormatValueForSQL, a null value gives a null string, dates are parsed with
            // the current culture and keep whole seconds, and numeric and currency values stay
            // bare when they parse as int or decimal.
            if (value == null) return null;

            string valStr = value.ToString().Replace("{", "").Replace("}", "");

            switch (dataType)
            {
                case Helper.HLDataType.DateTime:
                    if (DateTime.TryParse(valStr, out DateTime parsedDate))
                    {
                        return  $"'{parsedDate.ToString("yyyy-MM-dd HH:mm:ss")}'";
                    }
                    return $"'{valStr}'"; // fallback if parsing fails

                case Helper.HLDataType.Numeric:
                case Helper.HLDataType.CurrencyType:
                    if (int.TryParse(valStr, out int _) || decimal.TryParse(valStr, out decimal _))
                    {
                        return valStr;
                    }
                    return $"'{valStr}'"; // fallback if it's not a valid number

                default:
                    return $"'{valStr.Replace("'", "''")}'";
            }
        }
        
        /// <summary>
        /// Determines whether the current row's form is locked by another user, using Lock entity data obtained from the VisualUnit being rendered
        /// </summary>
        public static bool IsCurrentFormLocked(DrillThruVisualUnitWithId reqDrillThruData, DataSet runVU, int startingRowIndex, DTO_User userContext)
        {
            // Returns true when the row must be treated as locked and false when it may be edited.
            // Missing input, no rows or no formName parameter give false early. When the checks
            // reach the end, false is returned only after a lock for userContext has been
            // acquired.
            if (reqDrillThruData is null || runVU is null || runVU.Tables.Count == 0 || runVU.Tables[0].Rows.Count == 0)
                return false;

            var requestString = reqDrillThruData.JavascriptTargetParams ?? string.Empty;
            if (string.IsNullOrWhiteSpace(requestString)) return false;

            string formNameRef = null, dataObjectIdRef = null;

            // JavascriptTargetParams is read as name=value pairs joined by "&". Names compare
            // case-insensitively, and a pair that does not split into exactly two parts, such as
            // one whose value holds "=", is skipped.
            var pairs = requestString.Split('&');
            for (int i = 0; i < pairs.Length; i++)
            {
                var kv = pairs[i].Split('=');
                if (kv.Length != 2) continue;
                var key = kv[0];
                var value = kv[1];
                if (string.Equals(key, "formName", StringComparison.OrdinalIgnoreCase)) formNameRef = value;
                else if (string.Equals(key, "dataObjectId", StringComparison.OrdinalIgnoreCase)) dataObjectIdRef = value;
            }

            if (string.IsNullOrWhiteSpace(formNameRef)) return false;

            var firstTable = runVU.Tables[0];
            // Only the first row of the first table is consulted.
            var row = firstTable.Rows[0];

            // Each $token$ in the form name is replaced by that column's value from the row, or by
            // empty text when the column is absent or null; "Order_$Region$" with Region "East"
            // gives "Order_East". Any "$" still left afterwards is removed.
            var regex = new Regex(@"\$(.*?)\$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
            string actualFormName = formNameRef;
            var matches = regex.Matches(formNameRef);
            if (matches.Count > 0)
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    string token = matches[i].Groups[1].Value;
                    if (string.IsNullOrEmpty(token)) continue;
                    string replacement = string.Empty;
                    if (firstTable.Columns.Contains(token))
                    {
                        var val = row[token];
                        replacement = (val == null || val == DBNull.Value) ? string.Empty : val.ToString();
                    }
                    actualFormName = actualFormName.Replace("$" + token + "$", replacement);
                }
            }

            actualFormName = actualFormName.Replace("$", "");

            // dataObjectId names a column: its "$" signs are removed, and the row's value in that
            // column becomes the object id, or empty text when the column is absent or the value
            // is null.
            var cleanedDataObjectId = (dataObjectIdRef ?? string.Empty).Replace("$", "");
            string dataObjectId = string.Empty;
            if (!string.IsNullOrEmpty(cleanedDataObjectId) && firstTable.Columns.Contains(cleanedDataObjectId))
            {
                var val = row[cleanedDataObjectId];
                dataObjectId = (val == null || val == DBNull.Value) ? string.Empty : val.ToString();
            }

            // An empty form name or object id, or a form name not found among FormsGen2BL.Forms,
            // is treated as locked.
            if (string.IsNullOrWhiteSpace(actualFormName) || string.IsNullOrWhiteSpace(dataObjectId)) return true;

            var formDefinition = FormsGen2BL.Forms.FirstOrDefault(x => x.FormName.Equals(actualFormName, StringComparison.OrdinalIgnoreCase));
            if (formDefinition is null) return true;

            // A named Mutex keyed by table name and object id serializes the check-and-acquire
            // below for that record across threads and processes sharing the mutex namespace. The
            // wait is 250 ms and a timeout counts as locked; an abandoned mutex is owned by this
            // thread after the exception, so it counts as acquired.
            var mutexName = $"{formDefinition.TableName}_{dataObjectId}";
            Mutex mtx = null;
            bool acquired = false;

            try
            {
                mtx = new Mutex(false, mutexName);
                try
                {
                    acquired = mtx.WaitOne(250);
                }
                catch (AbandonedMutexException)
                {
                    acquired = true;
                }

                if (!acquired) return true;

                try
                {
                    var checkLockDetails = FormsGen2LocksBL.GetLockDetails(formDefinition.TableName, dataObjectId);
                    // Locked means a lock exists that is held by another user; a lock already held
                    // by userContext falls through and is taken again with a fresh expiry.
                    if ((checkLockDetails is not null) && (checkLockDetails.LockedById != userContext.Id)) return true;

                    DTO_Locks lockDetails = new DTO_Locks()
                    {
                        Fk_TableName = formDefinition.TableName,
                        Fk_ObjectLocatorId = dataObjectId,
                        LockedById = userContext.Id,
                        LockedAt = DateTime.Now,
                        LockGuid = Guid.NewGuid().ToString()
                    };
                    // The expiry is LockedAt plus the FormsLockTimeOut setting in minutes, with
                    // "3" passed as the default.
                    var lockTimeout = (int)AppSettingBL.GetAppSettingValue("FormsLockTimeOut", "3", true);
                    lockDetails.ExpirationTime = lockDetails.LockedAt.AddMinutes(lockTimeout);

                    FormsGen2LocksBL.AcquireNewLock(userContext, formDefinition.TableName, dataObjectId, formDefinition, ref lockDetails);
                    return false;
                }
                catch (Exception e)
                {
                    // Any failure in the lock check or acquisition is logged and reported as
                    // locked.
                    TracerHelper.Info($"Exception in IsCurrentFormLocked for dataObjectId:{dataObjectId} - {e.Message}", "Platform", "IsCurrentFormLocked");
                    ErrorHandler.AppHandleError(e, userContext.FullName);
                    return true;
                }
            }
            finally
            {
                // ReleaseMutex may only be called by the owning thread, so the mutex is released
                // only when this call acquired it; it is disposed in every case.
                if (acquired)
                {
                    try { mtx?.ReleaseMutex(); }
                    catch (Exception rex) { TracerHelper.Error("IsCurrentFormLocked: exception releasing mutex " + rex, "Platform", "IsCurrentFormLocked"); }
                }
                mtx?.Dispose();
            }
        }

        /// <summary>
        /// Returns the JSON-derived values for ONLY computed sort columns (bracket-containing expressions).
        /// Only bracketed sort columns are considered; plain sort columns are skipped.
        /// JSON key is always "1" (single-record drill-thru).
        /// </summary>
        public static Dictionary<string, object> GetComputedColumnsData(
            DrillThruVisualUnitWithId reqDrillThruData,
            Dictionary<string, object> drillThroughDataAsJSON)
        {
            // Result keys are field names compared ordinally. For example, a sort entry
            // "t.[Amount] desc" resolving to field AMT with row value 12 gives AMT mapped to 12.
            // An entry whose name resolves to no field, or whose field is absent from row "1",
            // adds nothing.
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            if (reqDrillThruData is null || drillThroughDataAsJSON is null || drillThroughDataAsJSON.Count == 0) return result;

            DrillthruBL.GetSortColumnStr(reqDrillThruData.drillThruDP?.sortColumns, reqDrillThruData.drillThruSetId, reqDrillThruData.vuId, out _, out var sortColumnStr);
            if (string.IsNullOrEmpty(sortColumnStr)) return result;

            // Row "1" must be a Dictionary<string, object>; any other shape returns an empty
            // result.
            if (!drillThroughDataAsJSON.TryGetValue("1", out var rowObj) || !(rowObj is Dictionary<string, object> rowDict)) return result;

            var tokens = sortColumnStr.Split(',');
            for (int i = 0; i < tokens.Length; i++)
            {
                var s = tokens[i];
                if (string.IsNullOrWhiteSpace(s)) continue;
                s = s.Trim();

                int dotIdx = s.IndexOf('.');
                // The text before the first "." is the sort type, and it is empty when the entry
                // has no "." or starts with one.
                string sortType = dotIdx > 0 ? s.Substring(0, dotIdx).Trim() : string.Empty;

                // The metadata name is the text between the first "[" and the next "]"; entries
                // without both are skipped.
                int bracketStart = s.IndexOf('[');
                if (bracketStart < 0) continue;
                int bracketEnd = s.IndexOf(']', bracketStart + 1);
                if (bracketEnd < 0) continue;

                string metadataName = s.Substring(bracketStart + 1, bracketEnd - bracketStart - 1);
                var metadataColumn = MetaDataBL.GetMetadataDetails(reqDrillThruData.drillThruSetId, metadataName, -1, sortType);
                if (metadataColumn is null || string.IsNullOrEmpty(metadataColumn.FieldName)) continue;

                if (rowDict.TryGetValue(metadataColumn.FieldName, out var v))
                {
                    result[metadataColumn.FieldName] = v;
                }
            }
            return result;
        }

        // ===================== Autonext (keyset) sort-clause builder =====================
        // 1 col  -> single clause: s0 > v0   (< when the column sorts descending)
        // 2 cols -> compound:      s0 > v0 or (s0 = v0 and s1 > v1 )
        // Returns null when a column or its previous value cannot be resolved.
        private static string BuildKeysetFilterSql(string[] sortColumns, DrillThruVisualUnitWithId req)
        {
            // Needs the current row's values in columnsData; without them, or with no sort
            // entries, no clause is built, and only the first two entries are used. Entries
            // "t.[Region] desc" and "t.[Id]" with values East and 7 give: and (t.[region] < 'East'
            // or (t.[region]='East' and t.[id] > 7 ) ) AND ( (1 = 1)). A single "t.[Id]" gives:
            // and (t.[id] > 7 ) AND ( (1 = 1)).
            if (sortColumns is null || sortColumns.Length == 0 || req?.columnsData is null) return null;

            // Captures the bracket token for each sort entry, regardless of leading sign
            // (handles both `[name]` and `-[name]` formats).
            var bracketRegex = new Regex(@"\[.*?\]", RegexOptions.Compiled | RegexOptions.CultureInvariant);

            var sb = new System.Text.StringBuilder(128);
            sb.Append("and (");
            // With two entries, includeEqualityBlock opens the "or (first = value and" group that
            // AppendSortPairClose closes with its " )"; any false return drops the whole clause.
            if (!AppendSortPair(sb, sortColumns[0], req, bracketRegex, includeEqualityBlock: sortColumns.Length > 1)) return null;
            if (sortColumns.Length > 1)
            {
                if (!AppendSortPairClose(sb, sortColumns[1], req, bracketRegex)) return null;
            }
            sb.Append(" )");
            // The placeholder is appended back, so the SQL still contains it after GetNextRow
            // replaces it with this clause.
            sb.Append(" AND ( (1 = 1)) ");
            return sb.ToString();
        }

        // Builds the keyset clause for one column:
        //   `{raw_col_without_asc_desc} {< | >} {formatted_prev_value}`
        //   and, if includeEqualityBlock, ` or ({raw_col}={formatted_prev_value} and `.
        // Direction: a ` desc` on the query-side name gives `<`, otherwise `>`.
        private static bool AppendSortPair(System.Text.StringBuilder sb, string sortCol,
                                           DrillThruVisualUnitWithId req, Regex bracketRegex,
                                           bool includeEqualityBlock)
        {
            // Returns false, which cancels the whole clause, when the entry is empty, has no
            // bracket token, resolves to no field, or the current row has no non-null value for
            // that field.
            var trimmed = sortCol?.Trim();
            if (string.IsNullOrEmpty(trimmed)) return false;

            var parts = trimmed.Split('.');
            string sortType = parts.Length > 0 ? parts[0] : string.Empty;

            var m = bracketRegex.Match(trimmed);
            if (!m.Success) return false;
            var metadataName = m.Value.Substring(1, m.Value.Length - 2);

            var detail = MetaDataBL.GetMetadataDetails(req.drillThruSetId, metadataName, -1, sortType);
            if (detail is null || string.IsNullOrEmpty(detail.FieldName)) return false;

            if (!req.columnsData.TryGetValue(detail.FieldName, out var raw) || raw is null) return false;
            string formatted = FormatValueForSQL(raw, detail.DataType);

            // The column expression is lower-cased with its direction suffix removed while the
            // value keeps its case, so "T.[Region] DESC" with value East becomes t.[region] <
            // 'East'.
            sb.Append(StripSortDirection(trimmed))
              .Append(IsDescendingSort(trimmed) ? " < " : " > ")
              .Append(formatted);

            if (includeEqualityBlock)
            {
                sb.Append(" or (")
                  .Append(StripSortDirection(trimmed))
                  .Append("=")
                  .Append(formatted)
                  .Append(" and ");
            }

            return true;
        }

        // Second-column close: `{raw} {direction-based-operator} {formatted} )`.
        private static bool AppendSortPairClose(System.Text.StringBuilder sb, string sortCol,
                                                DrillThruVisualUnitWithId req, Regex bracketRegex)
        {
            // Resolves the second entry exactly as AppendSortPair does, then writes only its
            // comparison and the " )" that closes the equality group.
            var trimmed = sortCol?.Trim();
            if (string.IsNullOrEmpty(trimmed)) return false;

            var parts = trimmed.Split('.');
            string sortType = parts.Length > 0 ? parts[0] : string.Empty;

            var m = bracketRegex.Match(trimmed);
            if (!m.Success) return false;
            var metadataName = m.Value.Substring(1, m.Value.Length - 2);

            var detail = MetaDataBL.GetMetadataDetails(req.drillThruSetId, metadataName, -1, sortType);
            if (detail is null || string.IsNullOrEmpty(detail.FieldName)) return false;

            if (!req.columnsData.TryGetValue(detail.FieldName, out var raw) || raw is null) return false;
            string formatted = FormatValueForSQL(raw, detail.DataType);

            sb.Append(StripSortDirection(trimmed))
              .Append(IsDescendingSort(trimmed) ? " < " : " > ")
              .Append(formatted)
              .Append(" )");
            return true;
        }

        // True when the sort entry ends with a ` desc` direction suffix.
        private static bool IsDescendingSort(string sortCol)
        {
            // The check is case-insensitive, so " DESC" counts as well; an entry ending in " asc"
            // or with no suffix sorts ascending and gets ">".
            return sortCol.ToLower().EndsWith(" desc");
        }

        // Lower-cased sort entry with only a trailing ` asc` / ` desc` suffix removed.
        private static string StripSortDirection(string sortCol)
        {
            // "T.[Id] DESC" gives "t.[id]"; the whole entry is lower-cased even when no suffix is
            // removed.
            var lower = sortCol.ToLower();
            if (lower.EndsWith(" desc")) return lower.Substring(0, lower.Length - 5).TrimEnd();
            if (lower.EndsWith(" asc")) return lower.Substring(0, lower.Length - 4).TrimEnd();
            return lower;
        }
    }
}
