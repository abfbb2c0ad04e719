
/*
 * Business-layer service over the metadata catalog: palette configurations keyed by FieldKey, the
 * field rows that map those keys to table columns, tables, table relations, fact groups,
 * drill-through types, filters, bins and closure sets. Most members pass through to MetaDataDAL
 * and add validation, audit entries and FoundationsException errors whose hint texts come from
 * Validation_err_message_hints. Writes that add catalog rows go through WithMetaDataFKs, which
 * refreshes the fk_ id columns that later reads join on. Initialize must run before anything else:
 * it stores the default database used for contexts and connection lookups, creates SSOClaimsMap,
 * and starts the background workers for cardinality, non-nullable fact columns, search-list
 * dependencies and custom filters. The static fields, including the threads, the SSO claim cache
 * and the database name, are shared by every instance.
 */
using global::ValtaTo.CommonPlatform;
using global::ValtaTo.DataLayer;
using global::ValtaTo.DataTransferObjects;
using global::ValtaTo.Utilities;
namespace ValtaTo.BusinessLayer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Transactions;
    using Foundations.CommonPlatform.DataLayer;
    using static global::ValtaTo.Utilities.Helper;

    /// <summary>
    /// Holds no instance state, so creating a new MetaDataBL inside static helpers just gives
    /// access to the instance methods; all shared data lives in the static fields.
    /// </summary>
    public class MetaDataBL
    {
        /// <summary>
        /// Connection name or string for the configuration database. It stays null until Initialize
        /// assigns it, and GetConnectionStringForDB, CreateAPIMetaData and the FoundationsContext
        /// blocks all read it.
        /// </summary>
        private static string defaultDatabase = null;

        /// <summary>
        /// Error codes used both as the code argument of FoundationsException and as keys into
        /// Validation_err_message_hints; changing a value here changes what callers receive as the
        /// error code.
        /// </summary>
        public const string ERR_INVALID_METADATA_FIELD_KEY = "INVALID METADATA FIELD KEY";
        public const string ERR_METADATA_NOT_FOUND = "ERR METADATA NOT FOUND";
        public const string ERR_DATA_NOT_SAVED = "DATA NOT SAVED";
        public const string ERR_METADATA_INVALID_INPUT = "METADATA INVALID INPUT";
        public const string ERR_METADATA_BAD_REQUEST = "METADATA WITH BAD DATA";
        public const string ERR_INVALID_METADATA_FIELD_ID = "INVALID METADATA FIELD ID";
        public const string ERR_METADATA_ALREADY_EXISTS = "METADATA ALREADY EXISTS";
        public const string ERR_FETCHING_ATTRIBUTES = "ERROR FETCHING USER ATTRIBUTES";
        public const string ERR_FETCHING_ATTRIBUTES_VALUES = "ERROR FETCHING USER ATTRIBUTES VALUES";
        public const string ERR_INVALID_DETAILS_OR_URL = "ERROR FETCHING DETAILS OR INVALID URL";

        /// <summary>
        /// Maps each error code above to a user-facing hint. Lookups use the indexer, so a code
        /// that is not a key here raises KeyNotFoundException instead of the intended
        /// FoundationsException.
        /// </summary>
        public static Dictionary<string, String> Validation_err_message_hints = new Dictionary<string, String>
                                                                                    {
                                                                                        {
                                                                                            ERR_INVALID_METADATA_FIELD_KEY,
                                                                                            "Key provided is not a valid key."
                                                                                        },
                                                                                        {
                                                                                            ERR_METADATA_NOT_FOUND,
                                                                                            "Requested metadata does not exist, please verify the key."
                                                                                        },
                                                                                        {
                                                                                            ERR_DATA_NOT_SAVED,
                                                                                            "Could not create meta data object, unexpected error occoured."
                                                                                        },
                                                                                        {
                                                                                            ERR_METADATA_INVALID_INPUT,
                                                                                            "Meta data input is not valid."
                                                                                        },
                                                                                        {
                                                                                            ERR_METADATA_BAD_REQUEST,
                                                                                            "The request has some bad data/input. Please provide correct data."
                                                                                        },
                                                                                        {
                                                                                            ERR_INVALID_METADATA_FIELD_ID,
                                                                                            "Id provided is not a valid Id."
                                                                                        },
                                                                                        {
                                                                                            ERR_METADATA_ALREADY_EXISTS,
                                                                                            "Metadata object already exists."
                                                                                        },
                                                                                        {
                                                                                            ERR_FETCHING_ATTRIBUTES,
                                                                                            "Sorry, Unable to fetch User Attributes."
                                                                                        },
                                                                                        {
                                                                                            ERR_FETCHING_ATTRIBUTES_VALUES,
                                                                                            "Sorry, Unable to fetch User Attributes Values."
                                                                                        },
                                                                                        {
                                                                                                                                                       ERR_INVALID_DETAILS_OR_URL,
                                                                                            "The data with given details does not exists. Please provide the valid input OR Please check the URL."
                                                                                        }
                                                                                    };

        /// <summary>
        /// Returns null when the DAL finds no table of that name; relations are attached only to a
        /// found table, one extra DAL query for it.
        /// </summary>
        public DTO_MetaDataTable GetMetaDataTable(string tableName)
        {
            var metaDataTable = MetaDataDAL.GetMetaDataTable(tableName);
            if (metaDataTable != null)
            {
                metaDataTable.MetaDataTableRelation = this.GetMetaDataTableRelation(tableName);
            }

            return metaDataTable;
        }
            /// <summary>
            /// Unlike the drill-through type and fact group creators, returns the DAL result
            /// directly without the WithMetaDataFKs refresh.
            /// </summary>
            public static DTO_MetaDataCategory  CreateMetadataCategory(DTO_MetaDataCategory category)
		{

            return MetaDataDAL.CreateMetadataCategory(category);
		}

        /// <summary>
        /// The new drill-through type is returned only after the fk_ columns that name it have been
        /// refreshed, so reads made right after this call already join on its id.
        /// </summary>
        public static DTO_MetaDataDrillThruType CreateMetadataDrillThruType(DTO_MetaDataDrillThruType drillthrutype)
        {

            return WithMetaDataFKs(MetaDataDAL.CreateMetadataDrillThruType(drillthrutype));
        }

        /// <summary>
        /// What was just added to the metadata, once the fields, tables, relations and drill-through sets that name it by name
        /// have its id (their fk_ columns), which the reads join on; during the bootstrap, which makes the tables, it fills
        /// them once at its end.
        /// </summary>
        private static T WithMetaDataFKs<T>(T added)
        {
            // Outside bootstrap every add triggers a full fk_ refresh, so batch paths such as
            // CreateMetadataInbulk call this once at the end instead of once per row.
            if (!AppSettingBL.IsBootstrapping)
                SchemaInitDAL.UpdateMetaDataFKs();
            return added;
        }
        /// <summary>
        /// Relations are fetched by table name, so the name passed must match the one the relation
        /// rows were stored under.
        /// </summary>
        private List<DTO_MetaDataTableRelation> GetMetaDataTableRelation(string tableName)
        {
            return MetaDataDAL.GetMetaDataTableRelation(tableName);
        }
        /// <summary>
        /// Same pattern as the drill-through type: create first, then refresh fk_ columns before
        /// returning the new group.
        /// </summary>
        public static DTO_MetaDataFactGroup CreateMetadataFactGroup(DTO_MetaDataFactGroup factgroup)
        {
            return WithMetaDataFKs(MetaDataDAL.CreateMetadataFactGroup(factgroup));
        }


        /// <summary>
        /// Loads every table, then issues one relation query per table, so the number of DAL calls
        /// grows with the number of tables; a null list is returned unchanged.
        /// </summary>
        public List<DTO_MetaDataTable> GetMetaDataTables()
        {
            List<DTO_MetaDataTable> metaDataTables = MetaDataDAL.GetMetaDataTables();
            if (metaDataTables != null)
            {
                metaDataTables.ForEach(x =>
                {
                    x.MetaDataTableRelation = this.GetMetaDataTableRelation(x.TableName);
                });
            }

            return metaDataTables;
        }

        /// <summary>
        /// Same DAL list as GetMetaDataTables but without attaching relations, avoiding the
        /// per-table relation queries.
        /// </summary>
        public List<DTO_MetaDataTable> GetMDTables()
        {
            List<DTO_MetaDataTable> metaDataTables = MetaDataDAL.GetMetaDataTables();
            return metaDataTables;
        }

        public List<string> GetMDTColumns(string table)
        {
            return MetaDataDAL.GetMDTColumns(table);
        }


        /// <summary>
        /// Returns whatever the DAL returns for the key; no not-found check is made here.
        /// </summary>
        public DTO_MetaDataPaletteConfiguration GetMetaDataPaletteConfiguration(int key)
        {
            DTO_MetaDataPaletteConfiguration metaDataPaletteConfiguration = MetaDataDAL.GetMetaDataPaletteConfiguration(key);

            return metaDataPaletteConfiguration;
        }

        /// <summary>
        /// With the default null the DAL decides which tables count toward the maximum key.
        /// </summary>
        public static int getMaxMetaDataFieldKey(string tableName = null)
        {
            return MetaDataDAL._getMaxMetaDataFieldKeyInTable(tableName);
        }


        /// <summary>
        /// Passes 0 as the key to exclude, so any existing row with this field name makes the
        /// result true.
        /// </summary>
        public static bool CheckMetaDataExistsByFieldName(string fieldName)
        {
            return MetaDataDAL.CheckIfFieldNameExistsInMetadata(fieldName, 0) > 0;
        }

        /// <summary>
        /// Order matters: the database name is stored before the DAL is initialized, the default
        /// match bin is prepared, then the workers start; any exception is logged and rethrown so
        /// the host sees a failed startup.
        /// </summary>
        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            try
            {
                MetaDataBL.defaultDatabase = defaultDatabase;
                MetaDataDAL.Initialize(moreinfo, defaultDatabase);
                MetaDataDAL.PrePopulateDefaultMatchBin();
                // The null checks on the static thread fields mean a second Initialize call reuses
                // the running threads instead of starting duplicates.
                if (UpdateCardinalityThread == null)
                {
                    UpdateCardinalityThread = new Thread(UpdateCardinalityProcessor);
                    UpdateCardinalityThread.Start();
                }
                if (UpdateFactColumnNullableThread == null)
                {
                    UpdateFactColumnNullableThread = new Thread(UpdateNonNullableColumn);
                    UpdateFactColumnNullableThread.Start();
                }

                // Created here instead of at declaration; GetMetaDataFromSSOProvider reads Count
                // on it, so that method needs Initialize to have run.
                if (SSOClaimsMap == null) SSOClaimsMap = new ConcurrentDictionary<string, List<int>>();

                bool val;
                // The EnableTimezone setting defaults to "No", which converts to false, so
                // location metadata is created only when the setting is switched on.
                val = ValtaTo.Utilities.Helper.ConvertToBool(Foundations.CommonPlatform.DataLayer.AppSettingDAL.AppSettingValue("EnableTimezone", "No", false));
                if (val==true)
                {
                    MetaDataDAL.CreateLocationMetadata();
                }
                // Runs synchronously on the caller's thread, but PopulateClosureSet catches its
                // own exceptions, so a closure failure is reported by critical email and does not
                // abort Initialize.
                PopulateClosureSet();
                // Started as a task because InsertCustomFilters blocks on
                // WaitForCriticalBootStrap; running it inline would stall Initialize until
                // bootstrap finishes.
                System.Threading.Tasks.Task taskA = new System.Threading.Tasks.Task(() => InsertCustomFilters());
                taskA.Start();
                if (SearchListResultThread == null)
                {
                    // Same null guard as the other workers, so the search-list dependency builder
                    // is started at most once per process.
                    SearchListResultThread = new Thread(MetaDataDAL.CreateHLSearchListResultsDependencies);
                    SearchListResultThread.Start();
                }

            }
            catch (Exception e)
            {
                ValtaTo.Utilities.ErrorHandler.AppHandleError(e, "exception in MetadataBL Initialize: ", "", "");
                throw e;
            }
        }
        /// <summary>
        /// Kept in static fields only so Initialize can tell whether each worker has already been
        /// started.
        /// </summary>
        private static Thread UpdateCardinalityThread;
        private static Thread UpdateFactColumnNullableThread;
        private static Thread SearchListResultThread;
        /// <summary>
        /// Cache of SSO claim string to the metadata ids mapped to it; filled lazily by
        /// GetMetaDataFromSSOProvider and never cleared afterwards in this class.
        /// </summary>
        private static ConcurrentDictionary<string, List<int>> SSOClaimsMap = null;

        /// <summary>
        /// Idempotent seeding helper: adds a palette entry only if no row has this FieldName, then
        /// adds a field row only if none exists for the resulting key. The returned task is already
        /// completed; no work runs asynchronously.
        /// </summary>
        public static System.Threading.Tasks.Task InsertMetadata(string mpcCategoryName, string mpcFieldName, HLDataType mpcDatatype, bool mpcboolMeasurable,bool mpcFilterable,
                                         string mdfColumnName, string mdfTableName, string mdfDrillThruType, bool mdfDrillThruDefault, string mdfFactTableJoinKey, string mdfFactTableName, string mdfFactGroupName)
        {
            DTO_MetaDataPaletteConfiguration mdPalComp = new DTO_MetaDataPaletteConfiguration();
            DTO_MetaDataField mdField = new DTO_MetaDataField();
            MetaDataBL MetaBL = new MetaDataBL();
            // The existence check is by field name alone, so an existing palette with the same
            // name in another category also counts as present.
            var entry_exist = SchemaInitDAL.check_row_exist("MetaDataPaletteConfiguration", "FieldName", mpcFieldName);
            if (!entry_exist)
            {
                mdPalComp.CategoryName = mpcCategoryName;
                mdPalComp.FieldName = mpcFieldName;
                mdPalComp.DataType = mpcDatatype;
                mdPalComp.DisplayInPalette = false;
                mdPalComp.Available = true;
                mdPalComp.Filterable = mpcFilterable;
                mdPalComp.Measurable = mpcboolMeasurable;
                // New palette entries are hidden from the palette and placed with category order
                // 999, after categories with smaller orders.
                mdPalComp.CategoryDisplayOrder = 999;
                mdPalComp.FieldDesc = "";

                // CreateMetadataPaletteConfiguration assigns a fresh FieldKey itself, so the key
                // is not known here and is read back on the next step.
                var a = MetaBL.CreateMetadataPaletteConfiguration(mdPalComp);
            }
            // The key is looked up under the category "System" regardless of mpcCategoryName, so
            // the field row is linked to the System palette entry with this name.
            int fieldkey = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", mpcFieldName);

            // Field rows are checked by FieldKey, so rerunning the seed for an already linked key
            // leaves the existing column mapping untouched.
            var field_exist = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldkey.ToString());
            if (!field_exist)
            {
                mdField.FieldKey = fieldkey;
                mdField.ColumnName = mdfColumnName;
                mdField.TableName = mdfTableName;
                mdField.AliasName = null;   //For System test bench params without alias 
                mdField.FactTableJoinKey = mdfFactTableJoinKey;
                mdField.FactTableName = mdfFactTableName;
                mdField.DrillThruDefault = mdfDrillThruDefault;
                mdField.DrillThruType = mdfDrillThruType;
                mdField.FactGroupName = mdfFactGroupName;

                // Goes through the validating path, which throws PreconditionFailed on bad input
                // and refreshes fk_ columns after the insert.
                var b = MetaBL.CreateMetaDataField(mdField);
            }

            return System.Threading.Tasks.Task.FromResult("created");
        }

        public string GetPrimaryKeyColumnForTable(string tableName)
        {
            return MetaDataDAL.GetPrimaryKeyColumnForTable(tableName); // For Pagination
        }

        /// <summary>
        /// Idempotent relation seed; existence is tested on TableName alone, so once any relation
        /// row exists for the table, no further relation is added for it.
        /// </summary>
        public static void InsertMetadataTableRelation(string mdtrTableName, string mdtrFK_Name, string mdtrRelatedTableName)
        {
            DTO_MetaDataTableRelation mdTableRelation = new DTO_MetaDataTableRelation();
            MetaDataBL MetaBL = new MetaDataBL();
            var entry_exist = SchemaInitDAL.check_row_exist("MetaDataTableRelation", "TableName", mdtrTableName);
            if (!entry_exist)
            {
                mdTableRelation.TableName = mdtrTableName;
                mdTableRelation.FK_Name = mdtrFK_Name;
                mdTableRelation.RelatedTableName = mdtrRelatedTableName;
                // The relation is created through AuditBL, not through
                // CreateAPIMetaDataTableRelation, so no WithMetaDataFKs refresh follows it.
                var a = BusinessLayer.AuditBL.CreateMetaDataTableRelation(mdTableRelation);
            }
        }

        /// <summary>
        /// Seeds the Activity fact table and the dim_ActivityType dimension into MetaDataTable,
        /// each only when no row with that name exists.
        /// </summary>
        public static void InsertMetadataTableForActivity()
        {
            DTO_MetaDataTable mdTable = new DTO_MetaDataTable();
            MetaDataBL MetaBL = new MetaDataBL();
            var entry_exist = SchemaInitDAL.check_row_exist("MetaDataTable", "TableName", "Activity");
            if (!entry_exist)
            {
                mdTable.TableName = "Activity";
                mdTable.PrimaryKeyName = "Id";
                mdTable.AliasName = "actvt";
                mdTable.TableType = "Fact";
                // GetMetaDataTableWithTableName inserts the entry; the same DTO is reused for the
                // second table, and every property set here is overwritten there.
                var a = MetaDataBL.GetMetaDataTableWithTableName(mdTable);
            }

            var entry_exist1 = SchemaInitDAL.check_row_exist("MetaDataTable", "TableName", "dim_ActivityType");
            if (!entry_exist1) {
                mdTable.TableName = "dim_ActivityType";
                mdTable.PrimaryKeyName = "_key";
                mdTable.AliasName = "da";
                mdTable.TableType = "Dimension";
                var a = MetaDataBL.GetMetaDataTableWithTableName(mdTable);
            }
        }

        /// <summary>
        /// Creates a MetaDataTable row through create_metadataTableEntry and returns the DAL
        /// result, without checking for an existing name or refreshing fk_ columns.
        /// </summary>
        public static DTO_MetaDataTable GetMetaDataTableWithTableName(DTO_MetaDataTable mdt)
        {
            DTO_MetaDataTable tableTemp = MetaDataDAL.create_metadataTableEntry(mdt);
            return tableTemp;
        }

        /// <summary>
        /// Registers five filter templates after bootstrap: two date filters and three free-text
        /// filters. Each SQL text carries the placeholders [AliasName1], [[ColumnName1]] and
        /// [val1], which must be replaced with the column and user value before use.
        /// </summary>
        private static System.Threading.Tasks.Task InsertCustomFilters()
        {
            AppSettingBL.WaitForCriticalBootStrap();

            // The range runs from today minus (weekday - 1) days to today plus (7 - weekday) days,
            // always seven dates. With DATEPART(WEEKDAY) = 4 it covers today-3 through today+3;
            // which day is 1 follows the server's DATEFIRST setting.
            DTO_FilterValue FilterValue = new DTO_FilterValue()
                                              {
                                                  DataType = HLDataType.Date,
                                                  FilterCondition = "IGNORE",
                                                  DisplayText = "this week",
                                                  Available = true,
                                                  KeyValue = "-1",
                                                  DisplayOrder = 13,
                                                  SqlFilterCondition =@"[AliasName1].[[ColumnName1]] >= CONVERT(DATE, DATEADD(DAY, 1-DATEPART(WEEKDAY, CURRENT_TIMESTAMP), CURRENT_TIMESTAMP)) and [AliasName1].[[ColumnName1]] <= CONVERT(DATE, DATEADD(DAY, 7 - DATEPART(WEEKDAY, CURRENT_TIMESTAMP), CURRENT_TIMESTAMP)) " 
                                              };
            MetaDataDAL.InsertCustomFilters(FilterValue);

            // Matches dates strictly after today plus [val1] days: with [val1] = 3 on the 10th,
            // only dates from the 14th onward pass.
            FilterValue = new DTO_FilterValue()
                              {
                                  DataType = HLDataType.Date,
                                  FilterCondition = "IGNORE",
                                  DisplayText = "Skip [HLNUMBER] days from today and then onwards",
                                  Available = true,
                                  KeyValue = "-1",
                                  DisplayOrder = 60,
                                  SqlFilterCondition = @"([AliasName1].[[ColumnName1]] > convert(date,dateadd(dd,[val1],getdate())))"
                              };
            MetaDataDAL.InsertCustomFilters(FilterValue);

            // Exact equality on the text; the value is placed inside quotes in the SQL text, so a
            // quote in [val1] would end the literal.
            FilterValue = new DTO_FilterValue()
            {
                DataType = HLDataType.FreeText,
                FilterCondition = "IGNORE",
                DisplayText = "is [HLTEXT]",
                Available = true,
                KeyValue = "-1",
                DisplayOrder = 10,
                SqlFilterCondition = @"[AliasName1].[[ColumnName1]] = '[val1]'"
            };
            MetaDataDAL.InsertCustomFilters(FilterValue);

            // CHARINDEX returns the 1-based position of [val1] in the column or 0 when absent, so
            // > 0 means the text occurs somewhere.
            FilterValue = new DTO_FilterValue()
            {
                DataType = HLDataType.FreeText,
                FilterCondition = "IGNORE",
                DisplayText = "contain [HLTEXT]",
                Available = true,
                KeyValue = "-1",
                DisplayOrder = 20,
                SqlFilterCondition = @"CHARINDEX('[val1]', [AliasName1].[[ColumnName1]]) > 0"
            };
            MetaDataDAL.InsertCustomFilters(FilterValue);

            // The inverse of contains: a position of 0 means the text is absent; a NULL column
            // makes CHARINDEX NULL, so such rows match neither filter.
            FilterValue = new DTO_FilterValue()
            {
                DataType = HLDataType.FreeText,
                FilterCondition = "IGNORE",
                DisplayText = "not contain [HLTEXT]",
                Available = true,
                KeyValue = "-1",
                DisplayOrder = 30,
                SqlFilterCondition = @"CHARINDEX('[val1]', [AliasName1].[[ColumnName1]]) = 0"
            };
            MetaDataDAL.InsertCustomFilters(FilterValue);

            return System.Threading.Tasks.Task.FromResult("created");
        }

        /// <summary>
        /// Throws the invalid-field-id error with its hint when the DAL returns null, so callers
        /// never receive null from this method.
        /// </summary>
        public DTO_MetaDataField GetMetaDataField(int fieldId)
        {
            var _metadataObject = MetaDataDAL.GetMetaDataField(fieldId);
            if (_metadataObject != null)
            {

                return _metadataObject;
            }
            else
            {
                throw new FoundationsException(ERR_INVALID_METADATA_FIELD_ID, Validation_err_message_hints[ERR_INVALID_METADATA_FIELD_ID]);
            }
        }

        public List<DTO_MetaDataPaletteConfiguration> GetMetaDataPaletteConfigurations()
        {
            return MetaDataDAL.GetMetaDataPaletteConfigurations();
        }

        /// <summary>
        /// Loads every field and filters in memory by table name, comparing lower-cased strings, so
        /// "Orders" and "ORDERS" select the same rows.
        /// </summary>
        public List<DTO_MetaDataField> GetMetaDataFieldsForTable(string tableName)
        {
            List<DTO_MetaDataField> metadataFields = MetaDataDAL.GetMetaDataFields();
            metadataFields = metadataFields.Where(m => m.TableName.ToLower().Equals(tableName.ToLower())).ToList();

            return metadataFields;
        }

        /// <summary>
        /// Builds a DTO only; nothing is saved. ConvertToString runs before Trim, so names are
        /// trimmed of outer spaces.
        /// </summary>
        public static DTO_MetaData  CreateMetadata(int fieldkey, string categoryname, string fieldname)
		{

		DTO_MetaData MetaComp=new DTO_MetaData();
		MetaComp.FieldKey = fieldkey;
		MetaComp.CategoryName = categoryname.ConvertToString().Trim();
		MetaComp.FieldName = fieldname.ConvertToString().Trim();
            return MetaComp;
		}

        /// <summary>
        /// Upserts each item: FieldId &gt; 0 updates the existing field row, otherwise a new field
        /// row is created; when CreatePaletteConfiguration is set the matching palette row is
        /// created or updated too. Items are changed in place, so the returned list carries the
        /// assigned keys.
        /// </summary>
        public static List<DTO_Metadata_MetaDataField> CreateMetadataInbulk(List<DTO_Metadata_MetaDataField> metadatas)
        {

            foreach (var item in metadatas)
            {
                if (item.FieldId > 0)
                {
                    // An existing field that arrives without a key gets a new one, so the update
                    // writes a key that no palette row has yet.
                    if (item.FieldKey == 0)
                    {
                        item.FieldKey = MetaDataBL.GetNewMetadataFieldKey();
                    }
                    DTO_MetaDataField dtoMetadataField = MapMDMDFtoMDFdto(item);
                    var response = MetaDataDAL.UpdateMetaDataField(dtoMetadataField);
                    if (item.CreatePaletteConfiguration)
                    {
                        DTO_MetaDataPaletteConfiguration dtoMetadataPalat = MapMDMDFtoMDdto(item);
                        // A zero count means no palette row holds this key yet, which is always
                        // the case for a key just assigned above, so that path creates the palette
                        // row.
                        if (MetaDataDAL.CheckIfFieldKeyExistsInMetadata(item.FieldKey) == 0)
                        {
                            MetaDataDAL.create_metadataEntry(dtoMetadataPalat);
                        }
                        else
                        {
                            MetaDataDAL.UpdateMetaData(dtoMetadataPalat);
                        }
                    }
                }
                else
                {
                    // New rows always get a fresh key; any FieldKey sent by the caller is
                    // discarded.
                    item.FieldKey = MetaDataBL.GetNewMetadataFieldKey();
                    DTO_MetaDataField dtoMetadataField = MapMDMDFtoMDFdto(item);
                    var response = MetaDataDAL.create_metadataField(dtoMetadataField);
                    if (item.CreatePaletteConfiguration)
                    {
                        DTO_MetaDataPaletteConfiguration dtoMetadataPalat = MapMDMDFtoMDdto(item);
                        var response1 = MetaDataDAL.create_metadataEntry(dtoMetadataPalat);
                    }

                }
            }
            // A single fk_ refresh covers the whole batch instead of one per row.
            return WithMetaDataFKs(metadatas);
        }

        /// <summary>
        /// Converts the combined API item into a palette DTO, replacing every null flag with false
        /// and every null number with its default.
        /// </summary>
        private static DTO_MetaDataPaletteConfiguration MapMDMDFtoMDdto(DTO_Metadata_MetaDataField metaDataAPIDTO)
        {
            // DisplayRows null or 0 becomes 10; FunctionNameText null or empty becomes an empty
            // string, otherwise trimmed; FunctionName stays null when null, else trimmed. ScaleId
            // and Cardinality use GetValueOrDefault, so a missing value becomes 0.
            DTO_MetaDataPaletteConfiguration dtoMetaData1 = new DTO_MetaDataPaletteConfiguration()
            {
                FieldKey = metaDataAPIDTO.FieldKey,
                FieldName = metaDataAPIDTO.FieldName,
                FieldDesc = metaDataAPIDTO.FieldDesc,
                CategoryName = metaDataAPIDTO.CategoryName,
                DataType = EnumParse<HLDataType>(metaDataAPIDTO.DataType),
                DisplayInPalette = metaDataAPIDTO.DisplayInPalette ?? false,
                ScaleId = (Int32)metaDataAPIDTO.ScaleId.GetValueOrDefault(),
                RankOrganizer = metaDataAPIDTO.RankOrganizer ?? 0,
                FunctionNameText = metaDataAPIDTO.FunctionNameText.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.FunctionNameText.Trim(),
                CategoryDisplayOrder = metaDataAPIDTO.CategoryDisplayOrder,
                FieldDisplayOrder = metaDataAPIDTO.FieldDisplayOrder,
                ShowInUserSettings = metaDataAPIDTO.ShowInUserSettings ?? false,
                ShowUserSettingsFilter = metaDataAPIDTO.ShowUserSettingsFilter ?? false,
                AddNewVUDefault = metaDataAPIDTO.AddNewVUDefault ?? false,
                Available = metaDataAPIDTO.Available ?? false,
                Measurable = metaDataAPIDTO.Measurable ?? false,
                Filterable = metaDataAPIDTO.Filterable ?? false,
                FunctionName = metaDataAPIDTO.FunctionName?.Trim(),
                DisplayRows = metaDataAPIDTO.DisplayRows == null || metaDataAPIDTO.DisplayRows == 0 ? 10 : metaDataAPIDTO.DisplayRows.Value,
                Cardinality = metaDataAPIDTO.Cardinality.GetValueOrDefault(),
                IsPii = metaDataAPIDTO.IsPii ?? false,
            };

            return dtoMetaData1;
        }

        /// <summary>
        /// Plain property copy into a field DTO with no defaults, so nulls in the API item stay
        /// null in the stored field.
        /// </summary>
        private static DTO_MetaDataField MapMDMDFtoMDFdto(DTO_Metadata_MetaDataField item)
        {

            DTO_MetaDataField dtoMetadataField = new DTO_MetaDataField()
            {

                AliasName = item.AliasName,
                ColumnName = item.ColumnName,
                DimensionTableJoinKey = item.DimensionTableJoinKey,
                DrillThruDefault = item.DrillThruDefault,
                DrillThruType = item.DrillThruType,
                FactFilter = item.FactFilter,
                FactGroupName = item.FactGroupName,
                FactTableJoinKey = item.FactTableJoinKey,
                FactTableName = item.FactTableName,
                FieldId = item.FieldId,
                FieldKey = item.FieldKey,
                Get_FilterfromFact = item.Get_FilterfromFact,
                IsFactColNonNullable = item.IsFactColNonNullable,
                SqlFilter = item.SqlFilter,
                TableName = item.TableName

            };

            return dtoMetadataField;

        }


        /// <summary>
        /// Rejects a table name that already has a MetaDataTable row; a new table is followed by an
        /// fk_ refresh so relations and fields naming it pick up its id.
        /// </summary>
        public DTO_MetaDataTable CreateAPIMetaDataTable(DTO_MetaDataTable table, string connectionString)
        {
            var metaDataTemp = MetaDataDAL.GetMetaDataTable(table.TableName);
            if (metaDataTemp == null)
            {
                // FOUNDATIONS: Tableentry not exist already
                return WithMetaDataFKs(MetaDataDAL.create_metadataTableEntry(table));
            }
            else
            {
                throw new FoundationsException(ERR_METADATA_ALREADY_EXISTS, "The given table name already exists in database.");
            }
        }

        /// <summary>
        /// Loads fields with their palette entries attached and narrows them with the optional
        /// conditions; a null list from the DAL is returned as is.
        /// </summary>
        public List<DTO_MetaDataField> GetMetaDataFields(MetaDataCondition conditionObject)
        {

            List<DTO_MetaDataField> fields = MetaDataDAL.GetMetaDataFieldsWithMetadata();

            if (fields != null)
            {
                fields = FilterFieldsBasedOnConditions(fields, conditionObject);
            }
            return fields;
        }
        /// <summary>
        /// Conditions apply one after another, so several conditions combine as AND; unknown
        /// condition types are ignored and a null condition object leaves the list unchanged.
        /// </summary>
        private List<DTO_MetaDataField> FilterFieldsBasedOnConditions(List<DTO_MetaDataField> fields, MetaDataCondition conditionObject)
        {
            if (conditionObject != null)
            {
                foreach (Conditions condition in conditionObject.conditions)
                {
                    switch (condition.conditionType)
                    {
                        case "searchString":
                            // Only the first value of conditionData is used. Fields without a
                            // palette entry match on column or table name; fields with one match
                            // only on the palette field name, all compared lower-cased after
                            // trimming the search text.
                            string searchString = condition.conditionData.FirstOrDefault();
                            if (!searchString.IsNullOrEmpty())
                            {
                                fields = fields.Where(
                                    m =>
                                    m.MetaData == null
                                        ? m.ColumnName.ToLower().Contains(searchString.ToLower().Trim())
                                              || m.TableName.ToLower().Contains(searchString.ToLower().Trim())
                                        : m.MetaData.FieldName.ToLower().Contains(searchString.ToLower().Trim())).ToList();
                            }
                            break;
                        case "factGroup":
                            // A missing value stays null, and a string never equals null, so the
                            // condition then removes every field. Fact groups named "ignore" in
                            // any case are always excluded; "sales" matches "Sales".
                            string drillThruType = condition.conditionData.FirstOrDefault();
                            drillThruType = drillThruType == null ? (string)null : drillThruType.ToLower();
                            fields =
                                fields.Where(m => !string.IsNullOrEmpty(m.FactGroupName) && m.FactGroupName.ToLower().Equals(drillThruType)
                                                  && !m.FactGroupName.ToLower().Equals("ignore")).ToList();
                            break;
                        default:
                            break;
                    }
                }
            }

            return fields;
        }


        /// <summary>
        /// Deletion order: refuse if any drill-through column uses the key, refuse if more than one
        /// field row shares it, delete the field row, then delete the palette row. The method
        /// returns the palette deletion result.
        /// </summary>
        public Boolean DeleteMetaDataField(int fieldKey)
        {

            List<DTO_MetadataDrillThruColumn> items = MetadataDrillThruBL.GetMetadataDrillThruColumnsForMetaDataId(fieldKey);

            if (items != null && items.Count > 0)
            {
                // The message lists the drill-through set ids and the field names of the blocking
                // columns, comma-separated, so the caller can see what to detach first.
                throw new FoundationsException(ERR_METADATA_BAD_REQUEST, "The given field key cannot be deleted as it is used Drillthru set with Id(s): "
                    + string.Join(",", items.Select(e => (int?)e.MetaDataDrillThruSetId)) + " for Field Name(s): " + string.Join(",", items.Select(e => e.FieldName)));
            }

            // Deleting by key when several field rows share it would remove or orphan more than
            // intended, so the request is refused instead.
            int count = MetaDataDAL.CheckIfMoreThanOneFieldKeyExists(fieldKey);
            if (count > 1)
            {
                throw new FoundationsException(ERR_METADATA_BAD_REQUEST, "The given field key cannot be deleted as there exists more that one record with the same key.");
            }


            // The palette row is deleted only after the field row delete succeeds; a failed field
            // delete throws bad request and leaves both rows.
            bool response = MetaDataDAL.DeleteMetaDataField(fieldKey);
            if (response)
            {
                return MetaDataDAL.DeleteMetaDataPaletteConfiguration(fieldKey);
            }
            else
            {
                throw new FoundationsException(ERR_METADATA_BAD_REQUEST, Validation_err_message_hints[ERR_METADATA_BAD_REQUEST]);
            }
        }

        /// <summary>
        /// Passes straight to the DAL with no existence check or validation; the connection string
        /// argument does not take part.
        /// </summary>
        public DTO_MetaDataTable UpdateAPIMetaDataTable(DTO_MetaDataTable table, string connectionString)
        {
            return MetaDataDAL.update_metadataTableEntry(table);
        }


        /// <summary>
        /// Validation messages are turned into a PreconditionFailed exception carrying the hint
        /// texts (Item2), not the error texts; a null DAL result becomes InternalServerError.
        /// </summary>
        public DTO_MetaDataField CreateMetaDataField(DTO_MetaDataField metaDataAPIDTO, DTO_User userContext = null, string connectionString = null)
        {

            List<Tuple<string, string>> validationResults = ValidateMetaDataField(metaDataAPIDTO);
            if (validationResults.Count > 0)
            {
                throw new FoundationsException(System.Net.HttpStatusCode.PreconditionFailed, "Meta data field input is not valid.", validationResults.Select(x => x.Item2).ToList());
            }

            // The fk_ refresh runs before the null check, so it also happens when the DAL reports
            // that nothing was saved.
            var response = WithMetaDataFKs(MetaDataDAL.create_metadataField(metaDataAPIDTO));

            if (response != null)
            {
                if (userContext != null)
                {
                    var auditString = String.Format(" {0} has created metadata field with values - {1}", AuditBL.GetAuditStringForUser(userContext), metaDataAPIDTO.ToString());
             }

                return response;
            }
            else
            {
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, ERR_DATA_NOT_SAVED, Validation_err_message_hints[ERR_DATA_NOT_SAVED]);
            }
        }

        /// <summary>
        /// No validation happens here; only a null DAL result is treated as failure.
        /// </summary>
        public DTO_MetaDataField UpdateMetadataField(DTO_MetaDataField field, DTO_User userContext, string sqlConnectString = null)
        {
            DTO_MetaDataField response = MetaDataDAL.UpdateMetaDataField(field);

            if (response != null)
            {
                var auditString = String.Format("{0} has updated metadata with values - {1}", AuditBL.GetAuditStringForUser(userContext), field.ToString());
                return response;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, ERR_DATA_NOT_SAVED, Validation_err_message_hints[ERR_DATA_NOT_SAVED]);
            }
        }



        /// <summary>
        /// Helper method to tell whether counts of individual variables need be taken. Some computations will double count if variable counts are considered.
        /// </summary>
        /// <param name="dtype">Datatype of variable</param>
        /// <returns>whether variable counts need be taken</returns>
        public static Boolean IsPersonalizable(HLDataType dtype)
        {
            // Only Numeric and Text return true; every other data type, including Date and Binary,
            // returns false.
            if (dtype == HLDataType.Numeric || dtype == HLDataType.Text ) return true; else return false;
        }

        /// <summary>
        /// Uses the same Numeric-or-Text rule as IsPersonalizable, decided from thisitem.DataType
        /// alone.
        /// </summary>
        public static Boolean IsCountable_havingclause(List<DTO_MetaData> allmetadatainreport, DTO_MetaData thisitem)
        {
            if (thisitem.DataType == HLDataType.Numeric || thisitem.DataType == HLDataType.Text) return true; else return false;
        }


        public static List<DTO_MeasureSet> GetMeasureSets(DTO_User userContext)
        {
            return MetaDataDAL.GetMeasureSets(userContext);
        }

        /// <summary>
        /// Providers get the list including entries hidden from the palette, and those entries are
        /// marked with the field-validation-error CSS class so the UI can show them as unavailable.
        /// userContext must not be null.
        /// </summary>
        public static Response_GetMetaDataMeasureList GetMetaDataMeasureList(DTO_User userContext)
        {
            Response_GetMetaDataMeasureList response = new Response_GetMetaDataMeasureList();
            response.MetaDataList = MetaDataDAL.GetMetaDataMeasureList(userContext, userContext.UserTypeNum == UserType.Provider);

            //add special css class to unavailable list item
            if (userContext.UserTypeNum == UserType.Provider)
            {
                response.MetaDataList.ForEach(item => item.additionalClasses += !item.DisplayInPalette ? " field-validation-error " : "");
            }


            // Success is set unconditionally; DAL failures surface as exceptions, not as a status.
            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }



        /// <summary>
        /// Same drill-through guard as DeleteMetaDataField, but only the palette row is removed and
        /// no duplicate-key check is made.
        /// </summary>
        public Boolean DeleteMetaDataPaletteConfiguration(int fieldKey)
        {
            List<DTO_MetadataDrillThruColumn> items = MetadataDrillThruBL.GetMetadataDrillThruColumnsForMetaDataId(fieldKey);

            if (items != null && items.Count > 0)
            {
                throw new FoundationsException(ERR_METADATA_BAD_REQUEST, "The given field key cannot be deleted as it is used Drillthru set with Id(s): "
                    + string.Join(",", items.Select(e => (int?)e.MetaDataDrillThruSetId)) + " for Field Name(s): " + string.Join(",", items.Select(e => e.FieldName)));
            }

            return MetaDataDAL.DeleteMetaDataPaletteConfiguration(fieldKey);

        }

        private bool CheckIfMoreThanOneFieldKeyExists(int fieldKey)
        {
            return MetaDataDAL.CheckIfMoreThanOneFieldKeyExists(fieldKey) > 1 ? true : false;
        }

        /// <summary>
        /// Method to get the metadata dimension list
        /// </summary>
        /// <param name="userContext"> containing user details</param>
        /// <returns>Response_GetMetaDataDimensionList</returns>
        public static Response_GetMetaDataDimensionList GetMetaDataDimensionList(DTO_User userContext)
        {
            // Follows the measure list pattern: the provider flag widens the DAL query, and hidden
            // entries are then tagged for providers.
            Response_GetMetaDataDimensionList response = new Response_GetMetaDataDimensionList();
            response.MetaDataList = MetaDataDAL.GetMetaDataDimensionList(userContext, userContext.UserTypeNum == UserType.Provider);
            
            //add special css class to unavailable list item
            if (userContext.UserTypeNum == UserType.Provider)
            {
                response.MetaDataList.ForEach(item => item.additionalClasses += !item.DisplayInPalette ? " field-validation-error " : "");
            }


            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }

        /// <summary>
        /// Compose qualified table name from the given dynamic database connection string.
        /// If isQualifiedTableName is FALSE return the tableName passed from client.
        /// </summary>
        /// <param name="connectionString">connection string.</param>
        /// <param name="tableName">table name</param>
        /// <param name="isQualifiedTableName">return the table name with schema name.</param>
        /// <returns>qualified table name</returns>
        public string GetQualifiedTableName(string connectionString, string tableName, bool isQualifiedTableName)
        {
            // With isQualifiedTableName set, an empty connection string falls back to the first
            // configured connection string; a table "Orders" on data source "srv" with schema
            // "dbo" becomes "srv.dbo.Orders", and an empty table name returns an empty string.
            if (isQualifiedTableName)
            {
                connectionString = IsNullOrEmpty(connectionString) ? connectionString = ConfigurationManager.ConnectionStrings[0].ToString() : connectionString;

                return IsNullOrEmpty(tableName) ? string.Empty : string.Format("{0}.{1}.{2}", MetaDataDAL.GetDataSoureName(connectionString), MetaDataDAL.GetDbSchema(connectionString), tableName);
            }
            else
            {
                return tableName;
            }
        }

        public static List<string> GetAllFactGroups()
        {
            return MetaDataDAL.GetAllFactGroups();
        }
        public static List<string> GetAllDrillThruType()
        {
            return MetaDataDAL.GetAllDrillThruType();
        }

        public static List<string> GetAllFromTableQuery()
        {
            return MetaDataDAL.GetAllFromTableQuery();
        }


        public static Response_GetMetaDataFilterableList GetMetaDataFilterableList(DTO_User userContext)
        {
            Response_GetMetaDataFilterableList response = new Response_GetMetaDataFilterableList();
            // Same provider handling as the measure and dimension lists, applied to filterable
            // entries.
            response.MetaDataList = MetaDataDAL.GetMetaDataFilterableList(userContext, userContext.UserTypeNum == UserType.Provider);
            //add special css class to unavailable list item
            if (userContext.UserTypeNum == UserType.Provider)
            {
                response.MetaDataList.ForEach(item => item.additionalClasses += !item.DisplayInPalette ? " field-validation-error " : "");
            }

            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }

        public static DTO_GetMetaDataUserAttributesList GetMetaDataUserAttributesList()
        {
            DTO_GetMetaDataUserAttributesList response = new DTO_GetMetaDataUserAttributesList();
            response.MetaDataList = MetaDataDAL.GetMetaDataUserAttributesList();
            return response;
        }


        /// <summary>
        /// For the two security metadata ids read from IncludeSecurityMetadata and
        /// ExcludeSecurityMetadata, each value's KeyValue is treated as an HLOperation and its
        /// display text is replaced by the security description. Int32.Parse throws if either
        /// setting is not numeric.
        /// </summary>
        public static List<DTO_MetaDataValue> GetValueList(int Id, HLMetaDataValueType MetaDataValueType, string FilterValueText, string AdditionalCondition)
        {

            List<DTO_MetaDataValue> valuelist = MetaDataDAL.GetMetaDataValueList(Id, MetaDataValueType, FilterValueText, AdditionalCondition);
            if (Id == Int32.Parse(AppSettingBL.GetAppSetting("IncludeSecurityMetadata", "73", false)) ||
                Id == Int32.Parse(AppSettingBL.GetAppSetting("ExcludeSecurityMetadata", "73", false)))
            {
                var RuntimeSecurityList = FeatureSecurityDAL.RuntimeSecurityList;
                valuelist.ForEach(item =>
                {
                    DTO_FeatureSecurity secitem = new DTO_FeatureSecurity();
                    // TryGetValue overwrites secitem with null when the operation is unknown, so
                    // the null check keeps the original DisplayDesc for values without a security
                    // entry.
                    RuntimeSecurityList.TryGetValue((HLOperation)item.KeyValue, out secitem);
                    if (secitem != null)
                    {
                        item.DisplayDesc = secitem.SecDescription;
                    }
                }
                );
            }
            return valuelist;
        }


        /// <summary>
        /// Returns the DAL count for the same id, type and filter text that GetValueList uses,
        /// without the additional condition.
        /// </summary>
        public static int GetValueListCount(int Id, HLMetaDataValueType MetaDataValueType, string FilterValueText)
        {
            Response_GetMetaDataValueList response = new Response_GetMetaDataValueList();

           
            MetaDataDAL dal = new MetaDataDAL();

            return MetaDataDAL.GetMetaDataValueListCount(Id, MetaDataValueType, FilterValueText);

        }

        public static DTO_MetaData GetMetaData(int fieldkey)
        {

            DTO_MetaData valuelist = MetaDataDAL.GetMetaData(fieldkey);

            return valuelist;
        }

        /// <summary>
        /// skipAvailable defaults to true and is passed through; how it narrows the rows is decided
        /// in the DAL.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataByCategoryName(string CategoryName, Boolean skipAvailable = true)
        {

            List<DTO_MetaData> valuelist = MetaDataDAL.GetMetaDataByCategoryName(CategoryName, skipAvailable);

            return valuelist;
        }

        /// <summary>
        /// A computed metadata field gets a single default aggregate "None" with no SQL function;
        /// other fields get the DAL list for the given DataType. The metadata is looked up by
        /// MetadataId, so an id with no palette row ends in a null reference.
        /// </summary>
        public static List<DTO_MetaDataAggregate> GetAggregateList(HLDataType DataType, int MetadataId, string CategoryName)
        {
            List<DTO_MetaDataAggregate> aggregatelist = new List<DTO_MetaDataAggregate>();

            DTO_MetaData metadataObject = GetMetaData(MetadataId);
            if (Helper.IsComputed(metadataObject.FunctionNameText))
            {
                DTO_MetaDataAggregate item = new DTO_MetaDataAggregate();
                item.AggregateFunction = "None";
                item.DataType = HLDataType.Computed;
                item.Default = true;
                item.SqlAggregateFunction = null;
                aggregatelist.Add(item);
            }
            else
            {
                aggregatelist = MetaDataDAL.GetMetaDataAggregateList(DataType);
                // In the elastic category, Binary keeps only average and total, and String keeps
                // only total, compared lower-cased; other types keep the full list.
                if (CategoryName.ToLower().Equals("elastic"))
                {
                    if (DataType == HLDataType.Binary)
                    {
                        aggregatelist = aggregatelist.Where(x => x.AggregateFunction.ToLower().Equals("average") || x.AggregateFunction.ToLower().Equals("total")).ToList();
                    }
                    else if (DataType == HLDataType.String)
                    {
                        aggregatelist = aggregatelist.Where(x => x.AggregateFunction.ToLower().Equals("total")).ToList();
                    }
                }
            }
            return aggregatelist;

        }

        /// <summary>
        /// Adds a "- none -" option with Id 0 when bins exist and the field is not a Date; it
        /// becomes the default only if no real bin is. Bins [A not default, B default] give
        /// none.Default = false; [A, B] both not default give none.Default = true.
        /// </summary>
        public static List<DTO_MetaDataBin> GetMetaDataBinList(int MetaDataId)
        {
            DTO_MetaData metadataObject = GetMetaData(MetaDataId);
            List<DTO_MetaDataBin> binlist = MetaDataDAL.GetMetaDataBinList(MetaDataId);            
            bool defaultFound = false;

            foreach (var item in binlist)
            {
                // Once a default bin is seen, defaultFound stays true for the rest of the loop.
                defaultFound = (!defaultFound) ? item.Default : defaultFound;
            }
            //add the none option only if there are bins
            if (binlist.Count > 0 && metadataObject.DataType != HLDataType.Date)
            {

                DTO_MetaDataBin item = new DTO_MetaDataBin();
                item.Id = 0;
                item.Name = "- none -";
                item.Description = "Do not apply binning";
                item.Default = !defaultFound;
                item.BinType = BinType.None;
                item.SqlDataType = SqlDataType.None;
                item.FieldNameSuffix = "";
                item.SortOrder = SortOrder.Ascending;
                item.DataType = HLDataType.Unknown;
                item.CanDrillThru = "Y";

                binlist.Add(item);

            }

            return binlist;

        }

        public List<DTO_MetaData> GetMetaDataForTable(string tableName)
        {

            // The two false flags are passed through unchanged; their effect is decided in the
            // DAL.
            return MetaDataDAL.GetMetaDataForTable(tableName, false, false);

        }

        /// <summary>
        /// Method to get the Filter SearchLIst for given metadataId value
        /// </summary>
        /// <param name="request"> Filter SearchLIst  Metadata Values request</param>
        /// <param name="userContext"> containing user details</param>
        /// <returns>Filter SearchLIst Metadata object</returns>
        public static DTO_FilterListMetaDataValue GetFilterSearchListMetaDataValue(DTO_FilterSearchListMetaDataValue request, DTO_User userContext)
        {
            // Text fields report their stored cardinality as totalRows and cap the list at
            // DisplayRows. Cardinality 500 and DisplayRows 50 with no search text: the DAL is
            // asked for 50 rows and totalRows is 500. With search text matching 7 values, the DAL
            // is asked for all, and totalRows and the list are both 7.
            DTO_FilterListMetaDataValue response = new DTO_FilterListMetaDataValue();
            MetaDataDAL dal = new MetaDataDAL();
            //Check the cardinality
            int totalRows = 0;
            int actualTotalRows = -1;
            List<DTO_FilterValue> btc = new List<DTO_FilterValue>();
            Dictionary<string, object> sqlFilters = new Dictionary<string, object>();
            sqlFilters.Clear();
            sqlFilters.Add("FieldKey", request.metaDataId);
            var metaData = MetaDataDAL.GetAllMetaDataValues(sqlFilters).FirstOrDefault();
            // DataType is parsed again through EnumParse, so the comparison works on the
            // normalized enum value.
            if (Helper.EnumParse<HLDataType>(metaData.DataType) == HLDataType.Text)
            {
                totalRows = metaData.Cardinality;
                // A negative cardinality means it has not been computed; it is recomputed now for
                // this key only, and a result of -1 or less keeps the stored value.
                if (metaData.Cardinality < 0)
                {
                var val = UpdateCardinality(request.metaDataId);
                if(val>-1)
                         totalRows = val;
            }

                actualTotalRows = metaData.DisplayRows;
                if (string.IsNullOrEmpty(request.filterValueText))
                {
                    response.MetaDataValues = dal.GetFilterSearchListMetaDataValue(request.metaDataId, request.filterValueText, request.filterValues, actualTotalRows, ref btc);
                }
                else
                {
                    response.MetaDataValues = dal.GetFilterSearchListMetaDataValue(request.metaDataId, request.filterValueText, request.filterValues, -1, ref btc);
                }
            }
            else
            {
                // Non-text fields have no cardinality, so the DAL returns all matches and the
                // count of btc serves as both the limit and the total.
                response.MetaDataValues = dal.GetFilterSearchListMetaDataValue(request.metaDataId, request.filterValueText, request.filterValues, -1, ref btc);
                actualTotalRows = btc.Count;
                totalRows = btc.Count;
            }


            // Any search text overrides the cardinality, because the total must then describe the
            // filtered matches.
            if (!string.IsNullOrEmpty(request.filterValueText))
            {
                totalRows = btc.Count;
            }
            // btc is filled by the DAL through ref, and the returned list is capped at
            // actualTotalRows.
            response.searchListValues = btc.Take(actualTotalRows).ToList();
            response.totalRows = totalRows;
            return response;
        }

        /// <summary>
        /// Builds one string dictionary per drill-through column of the set, rendering nullable
        /// flags as their text or an empty string; an unknown set gives an empty list.
        /// </summary>
        public static List<Dictionary<string, string>> getMDSColumnsRenderMetadataJSON(int drillThruSetId, int measureId)
        {
            ValtaTo.DataTransferObjects.DDTO_DrillThruSet drillThruSet = VisualUnitDrillThruDAL.GetDrillThruSet(drillThruSetId, measureId);
            if (drillThruSet == null)
            {
                return new List<Dictionary<string, string>>();
            }

            List<Dictionary<string, string>> output = new List<Dictionary<string, string>>();
            List<ValtaTo.DataTransferObjects.DTO_MetadataDrillThruColumn> mdstcList = MetaDataDAL.GetMetaDataDrillThruColumns(drillThruSet.Id);
            foreach (ValtaTo.DataTransferObjects.DTO_MetadataDrillThruColumn mdstc in mdstcList)
            {
                Dictionary<string, string> renderMDJson = new Dictionary<string, string>();
                renderMDJson["javascriptTarget"] = mdstc.JavascriptTarget;
                renderMDJson["javascriptTargetParams"] = mdstc.javascriptTargetParams;
                renderMDJson["hideInDrillThru"] = mdstc.hideInDrillThru == null ? string.Empty : mdstc.hideInDrillThru.Value.ToString();
                renderMDJson["EncryptforMDSCId"] = mdstc.EncryptforMDSCId == null ? string.Empty : mdstc.EncryptforMDSCId.Value.ToString();
                renderMDJson["MDSColumnId"] = mdstc.MDSColumnId.ToString();
                renderMDJson["OCVId"] = mdstc.fk_ocvid.ToString();
                renderMDJson["AllowedPrivileges"] = mdstc.AllowedPrivileges;
                renderMDJson["EmptyColor"] = mdstc.EmptyColor;
                renderMDJson["MetadataId"] = mdstc.MetaDataId.ToString();
                renderMDJson["DisplayTruncateColumn"] = mdstc.DisplayTruncateColumn.ToString();
                renderMDJson["dataType"] = mdstc.DataType;
                renderMDJson["DisplayFormat"] = mdstc.DisplayFormat;
                // Passes the entries built so far, so a repeated field name gets a numeric suffix
                // and the column keys in the output stay distinct.
                renderMDJson["columnName"] = GetCustomFieldName(output, mdstc.FieldName);
                output.Add(renderMDJson);
            }

            return output;
        }
        /// <summary>
        /// Counts earlier entries whose columnName equals FieldName ignoring case and appends that
        /// count: for two columns both named "Name", the first keeps "Name" and the second becomes
        /// "Name1".
        /// </summary>
        public static String GetCustomFieldName(List<Dictionary<string, string>> renderMetadata, string FieldName)
        {
            int count = renderMetadata.Where(x => x.ContainsKey("columnName") && x["columnName"].ToLower().Equals(FieldName.ToLower())).Count();
            return count == 0 ? FieldName : (FieldName + count.ToString());
        }
        public static Dictionary<string, object> getMDSRenderMetadataJSON(int drillThruSetId, int measureId)
        {
            return MetaDataDAL.getMDSRenderMetadataJSON(drillThruSetId, measureId);
        }
        public static string getFK_NamebyTableandRelatedTableName(string table, string RelatedTable)
        {
            return MetaDataDAL.getFK_NamebyTableandRelatedTableName(table, RelatedTable);
        }


        public static string getPrimaryKey(string contextTable)
        {
            return MetaDataDAL.getPrimaryKey(contextTable);
        }

        public static string getPrimaryFormTable(string section)
        {
            return MetaDataDAL.getPrimaryFormTable(section);
        }

        /// <summary>
        /// Convert a MetaData object (assumed to be valid) to a response suitable for REST API consumption
        /// Everything is completely mapped
        /// </summary>
        public static List<DTO_MetaData> GetMetadatasForAPI(DTO_User userContext, string type, MetaDataCondition metaDataCondition)
        {
            // Joins palette rows to non-deleted field rows, then narrows by visibility, type and
            // conditions; the filters build a deferred query that runs only at the final ToList.
            List<DTO_MetaData> responseMetaDataList = new List<DTO_MetaData>();
            List<String> measureCategories = new List<string>();
            Dictionary<string, object> sqlFilters = new Dictionary<string, object>();
            try
            {
                // A palette with several field rows appears once per row in the join; the Distinct
                // at the end collapses those repeats.
                var metaDataJoinList = from m in MetaDataDAL.GetAllMetaDataValues(sqlFilters)
                                       join mf in MetaDataDAL.GetMetaDataFields() on m.FieldKey equals mf.FieldKey
                                       where mf.DeletedOn == null
                                       select new { metadataPalette = m, metadataField = mf };

                // "raw" skips visibility filtering entirely; providers see every available entry,
                // other users only available entries also shown in the palette.
                if (type != "raw")
                {
                    if (userContext.UserTypeNum == UserType.Provider)
                    {
                        metaDataJoinList = metaDataJoinList.Where(m => m.metadataPalette.Available);

                    }
                    else
                    {
                        metaDataJoinList = metaDataJoinList.Where(m => m.metadataPalette.Available && m.metadataPalette.DisplayInPalette);
                    }
                }

                // A null or empty type skips the switch, so the result is the same as "all".
                if (!string.IsNullOrEmpty(type))
                {
                    switch (type)
                    {
                        case "measures":
                            metaDataJoinList = metaDataJoinList.Where(m => m.metadataPalette.Measurable);
                            measureCategories = new List<string>() { "M" };
                            break;
                        case "filters":
                            metaDataJoinList = metaDataJoinList.Where(m => m.metadataPalette.Filterable);
                            measureCategories = new List<string>() { "F" };
                            break;
                        case "stratifies":
                            // Stratifies keeps every data type except String.
                            metaDataJoinList = metaDataJoinList.Where(m => !(m.metadataPalette.DataType == HLDataType.String));
                            measureCategories = new List<string>() { "X", "Y" };
                            break;
                        case "all":
                            break;
                        case "raw":
                            break;
                        default:
                            // Thrown inside the try, so callers get it rewrapped by the catch
                            // below with "Unknown Filter" as its first argument.
                            throw new FoundationsException("Unknown Filter", "");
                    }

                }

                if (metaDataCondition != null)
                {

                    if (metaDataCondition.conditions != null)
                    {
                        foreach (Conditions condition in metaDataCondition.conditions)
                        {
                            switch (condition.conditionType)
                            {
                                case "searchString":
                                    string searchString = condition.conditionData.FirstOrDefault();
                                    if (!searchString.IsNullOrEmpty())
                                    {
                                        // Unlike FilterFieldsBasedOnConditions, this search is
                                        // case-sensitive and trims only the field name, not the
                                        // search text.
                                        metaDataJoinList = metaDataJoinList.Where(m => m.metadataPalette.FieldName.Trim().Contains(searchString));
                                    }
                                    break;
                                case "wide":
                                    List<string> measureCategoriesTemp = condition.conditionData;
                                    if (measureCategoriesTemp.Count > 0)
                                    {
                                        // Wide keeps entries whose trimmed category name is in the
                                        // list; an empty list applies no filter.
                                        metaDataJoinList = metaDataJoinList.Where(m => measureCategoriesTemp.Contains(m.metadataPalette.CategoryName.Trim()));
                                    }
                                    break;
                                case "narrow":
                                    List<string> factGroupsTemp = condition.conditionData;
                                    // Narrow keeps palettes whose key belongs to a field in one of
                                    // the listed fact groups, matched exactly and
                                    // case-sensitively; the inner query runs again for every
                                    // candidate.
                                    var factGroup = (from m in MetaDataDAL.GetMetaDataFields()
                                                     where factGroupsTemp.Contains(m.FactGroupName)
                                                     select m.FieldKey);

                                    metaDataJoinList = metaDataJoinList.Where(s => factGroup.Contains(s.metadataPalette.FieldKey));
                                    break;
                                case "factGroup":
                                    string factGroupName = condition.conditionData.FirstOrDefault();
                                    // Factgroup matches case-insensitively on the first value and
                                    // never matches the "ignore" group.
                                    var metadataFields = (from m in MetaDataDAL.GetMetaDataFields()
                                                          where !string.IsNullOrEmpty(m.FactGroupName) && m.FactGroupName.ToLower().Equals(factGroupName.ToLower())
                                                          && !m.FactGroupName.ToLower().Equals("ignore")
                                                          select m.FieldKey);

                                    metaDataJoinList = metaDataJoinList.Where(s => metadataFields.Contains(s.metadataPalette.FieldKey));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                }


                if (metaDataJoinList != null)
                {
                    // The let clause appends the CSS class as a side effect while the query is
                    // enumerated, tagging hidden entries for providers; ordering is by category
                    // order, then field order.
                    var metaDataList = from m in metaDataJoinList
                                       let cssClass = userContext.UserTypeNum == UserType.Provider && !m.metadataPalette.DisplayInPalette ? m.metadataPalette.additionalClasses += " field-validation-error " : ""
                                       orderby m.metadataPalette.CategoryDisplayOrder, m.metadataPalette.FieldDisplayOrder
                                       select m;

                    responseMetaDataList =
                        metaDataList.Select(x => x.metadataPalette).Distinct().ToList();
                }



            }
            catch (Exception ex)
            {
                // Every failure, including data access errors, becomes a FoundationsException
                // whose first argument is the original message.
                throw new FoundationsException(ex.Message, "Error while accessing MetaData");
            }


            return responseMetaDataList;
        }

        /// <summary>
        /// Returns available, measurable palette entries whose field rows are not deleted, have a
        /// fact group (name or id other than -1), a fact table id other than -1 and a drill-through
        /// type id set and not -1. Non-provider users additionally see only entries shown in the
        /// palette.
        /// </summary>
        public static  List<DTO_MetaData> GetMetadatasForMDSTool(DTO_User userContext)
        { 
            List<DTO_MetaData> responseMetaDataList = new List<DTO_MetaData>();
            Dictionary<string, object> sqlFilters = new Dictionary<string, object>();

            try
            {
                sqlFilters.Clear();

                // Meta data category and Measures which are also Filters
                var metaDataJoinList = from m in MetaDataDAL.GetAllMetaDataValues(sqlFilters)
                                       join mf in MetaDataDAL.GetMetaDataFields() on m.FieldKey equals mf.FieldKey
                                       where mf.DeletedOn == null && (!string.IsNullOrEmpty(mf.FactGroupName) || mf.Fk_FactGroupId != -1) && mf.fk_FactTable != -1 
                                            &&  mf.Fk_DrillThruTypeId!=null && mf.Fk_DrillThruTypeId != -1
                                       select new { metadataPalette = m, metadataField = mf };

                if (userContext.UserTypeNum == UserType.Provider)
                {
                    metaDataJoinList = metaDataJoinList.Where(m => m.metadataPalette.Available && m.metadataPalette.Measurable);

                }
                else
                {
                    metaDataJoinList = metaDataJoinList.Where(m => m.metadataPalette.Available && m.metadataPalette.Measurable && m.metadataPalette.DisplayInPalette);
                }

                if (metaDataJoinList != null)
                {
                    metaDataJoinList = metaDataJoinList.OrderBy(m => m.metadataPalette.CategoryDisplayOrder).ThenBy(m => m.metadataPalette.FieldDisplayOrder);

                    responseMetaDataList = metaDataJoinList.Select(x => x.metadataPalette).Distinct().ToList();
                }

                //get complete meta data info 
                var completeMetadatalist = metaDataJoinList.ToList();

                //Meta data category and Measures which are also Filters
                if (responseMetaDataList != null)
                {
                    // Each entry is enriched in place: data type normalized, category trimmed,
                    // both name lists reset, and its default filters loaded, which costs one DAL
                    // call per entry.
                    responseMetaDataList.ForEach(x =>
                    {
                        x.DataType = EnumParse<HLDataType>(x.DataType);
                        x.ComputedCategoryName = new List<string>();
                        x.FactGroupName = new List<string>();
                        x.CategoryName = x.CategoryName.ConvertToString().Trim();                     

                        x.DefaultFilters = GetDefaultFilterForFieldKey(x.FieldKey);

                        // Computed entries collect the category of every metadata key named in
                        // FunctionName as <m>digits</m>. FunctionName "<m>12</m>/<m>15</m>" adds
                        // the categories of keys 12 and 15, each once, after the entry's own
                        // category.
                        if (!string.IsNullOrEmpty(x.FunctionNameText) && x.FunctionNameText.Equals("Computed"))
                        {
                            x.ComputedCategoryName.Add(x.CategoryName);


                            Regex regex = new Regex("<m>[0-9]+</m>");
                            // Find matches.
                            MatchCollection matches = regex.Matches(x.FunctionName);

                            foreach (Match match in matches)
                            {

                                // Pulls the digits out of the tag, so "<m>12</m>" yields key 12.
                                var IdStr = Regex.Match(match.Value, @"\d+").Value;
                                int Id = ConvertToInt32(IdStr);
                                sqlFilters.Clear();
                                sqlFilters.Add("FieldKey", Id);
                                var objMetadata = MetaDataDAL.GetAllMetaDataValues(sqlFilters).FirstOrDefault();

                                if (!(x.ComputedCategoryName.Contains(objMetadata.CategoryName.ConvertToString().Trim())))
                                {
                                    x.ComputedCategoryName.Add(objMetadata.CategoryName.ConvertToString().Trim());
                                }

                                // Finds the entry's own field row, not the referenced key's, so
                                // every match applies the same fact group and drill-through
                                // values.
                                var thisMetadataObject = completeMetadatalist.Where(y => y.metadataField.FieldKey == x.FieldKey).Select(z => z.metadataField)
                                    .Distinct().FirstOrDefault();
                                if (!string.IsNullOrEmpty(thisMetadataObject.FactGroupName))
                                {
                                    if (!(x.FactGroupName.Contains(thisMetadataObject.FactGroupName)))
                                    {
                                        x.FactGroupName.Add(thisMetadataObject.FactGroupName);
                                    }
                                }

                                x.DrillThruType = thisMetadataObject.DrillThruType;
                                x.Fk_DrillThruTypeId = thisMetadataObject.Fk_DrillThruTypeId;
                                x.FactTableName = thisMetadataObject.FactTableName;
                                x.fk_FactTable = thisMetadataObject.fk_FactTable;

                            }
                        }
                        else
                        {
                            // Plain entries get their own category as their only computed
                            // category, then the fact group and drill-through details of their own
                            // field row.
                            x.CategoryName = x.CategoryName.ConvertToString().Trim();
                            x.ComputedCategoryName.Add(x.CategoryName.ConvertToString().Trim());
                            //finding this metadadata 's factgroupnames so as to add them to the parent metadata object
                            var thisMetadataObject = completeMetadatalist.Where(y => y.metadataField.FieldKey == x.FieldKey).Select(z => z.metadataField)
                                .Distinct().FirstOrDefault();
                            if (!string.IsNullOrEmpty(thisMetadataObject.FactGroupName))
                            {
                                if (!(x.FactGroupName.Contains(thisMetadataObject.FactGroupName)))
                                {
                                    x.FactGroupName.Add(thisMetadataObject.FactGroupName);
                                }
                            }

                            x.DrillThruType = thisMetadataObject.DrillThruType;
                            x.Fk_DrillThruTypeId = thisMetadataObject.Fk_DrillThruTypeId;
                            x.FactTableName = thisMetadataObject.FactTableName;
                            x.fk_FactTable = thisMetadataObject.fk_FactTable;
                        }

                        // Applied after enrichment so providers can tell hidden entries apart in
                        // the tool.
                        if (userContext.UserTypeNum == UserType.Provider)
                        {
                            x.additionalClasses += !x.DisplayInPalette ? " field-validation-error " : "";
                        }
                    });

                }
            }
            catch (Exception ex)
            {
                throw new FoundationsException(ex.Message, "Error while accessing MetaData");
            }

            return responseMetaDataList;
        }

        /// <summary>
        /// Recomputes cardinality for filterable Text palettes, all of them when metaDataKey is 0
        /// or just one. For each field whose table and column exist in the configuration database
        /// or in the configured data database, the DAL count is written to the palette's
        /// Cardinality. The return value is the last count computed, 0 when none ran; exceptions
        /// are traced and not rethrown.
        /// </summary>
        private static int UpdateCardinality(int metaDataKey = 0)
        {
            int totalCount = 0;
            try
            {
                Dictionary<string, object> sqlFilters = new Dictionary<string, object>();

                using (FoundationsContext ctx = new FoundationsContext(defaultDatabase))
                {
                    sqlFilters.Clear();
                    sqlFilters.Add("Filterable", "Y");
                    sqlFilters.Add("DataType", HLDataType.Text.ToString());
                    var metaDatas = (from m in MetaDataDAL.GetAllMetaDataValues(sqlFilters)
                                     select m);

                    // Narrowing happens after the DAL load, so a single-key call still loads all
                    // filterable Text palettes first.
                    if (metaDataKey > 0)
                    {
                        metaDatas = metaDatas.Where(x => x.FieldKey == metaDataKey);
                    }

                    if (metaDatas != null)
                    {
                        var metaDataList = metaDatas.ToList();
                        if (metaDataList != null && metaDataList.Count > 0)
                        {
                            metaDataList.ForEach(x =>
                            {
                                // Loads the full field list once per palette and picks the first
                                // row with the same key.
                                var metaDataField = MetaDataDAL.GetMetaDataFields().Where(m => m.FieldKey == x.FieldKey).FirstOrDefault();
                                if(metaDataField != null)
                                {
                                    if (!string.IsNullOrEmpty(metaDataField.TableName) && !string.IsNullOrEmpty(metaDataField.ColumnName))
                                    {
                                        string columnName = metaDataField.ColumnName;
                                        string tableName = metaDataField.TableName;
                                        // A DataDatabaseName of "Not Available", compared
                                        // lower-cased, means no separate data database is
                                        // configured.
                                        string dataDBName = (string)AppSettingBL.GetAppSettingValue("DataDatabaseName", "Not Available", false);

                                        // The table counts as present if it exists in the
                                        // configuration database, or else in the data database
                                        // when that database is configured and exists.
                                        var tableExist = SchemaInitHelper.check_table_exist(tableName) || (
                                            (!string.IsNullOrEmpty(dataDBName) && !dataDBName.ToLower().Equals("not available")) ?
                                                (SchemaInitDAL.check_table_exist_in_DB(dataDBName, tableName) &&
                                                    SchemaInitDAL.check_database_exists(dataDBName)) : false);
                                        if (tableExist)
                                        {
                                            var columnExist = SchemaInitHelper.check_column_exist(tableName, columnName) || (
                                            (!string.IsNullOrEmpty(dataDBName) && !(dataDBName.ToLower().Equals("not available"))) ? SchemaInitHelper.check_column_exist(tableName, columnName, dataDBName) : false);
                                            if (columnExist)
                                            {
                                                // Assigned before the palette is saved, so
                                                // totalCount ends up holding the count of the last
                                                // field processed.
                                                totalCount = MetaDataDAL.getTotalCount(columnName, tableName);
                                                sqlFilters.Clear();
                                                sqlFilters.Add("FieldKey", metaDataField.FieldKey);
                                                var metaDataRecord = MetaDataDAL.GetMetaDataPaletteConfiguration(metaDataField.FieldKey);
                                                metaDataRecord.Cardinality = totalCount;
                                                MetaDataDAL.UpdateMetaData(metaDataRecord);
                                            }
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Info("Exception in UpdateCardinality method: " + ex.Message, "Platform", "UpdateCardinality");
            }

            return totalCount;
        }

        /// <summary>
        /// Runs forever on its own thread after critical bootstrap. UpdateCardinalityHours is
        /// reread each cycle, so a change applies after the current sleep ends; 6 gives 6 *
        /// 3,600,000 = 21,600,000 ms. The millisecond product is int arithmetic, so it fits only
        /// for up to 596 hours.
        /// </summary>
        public static void UpdateCardinalityProcessor()
        {
            AppSettingBL.WaitForCriticalBootStrap();
            while (true)
            {
                int cardinalityHours = (int)AppSettingBL.GetAppSettingValue("UpdateCardinalityHours", "24", false);
                try
                {
                    UpdateCardinality();
                    System.Threading.Thread.Sleep(cardinalityHours * 60 * 60 * 1000); //would update cardinality once every 24 hours by default.
                }
                catch (Exception e)
                {
                    // Failures are traced and reported, then the loop waits the full interval
                    // before retrying.
                    TracerHelper.Info("Exception in Updating Cardinality Processor Thread: " + e.Message, "Platform", "UpdateCardinalityProcessor");
                    ErrorHandler.AppHandleError(e, "Exception in Updating Cardinality Processor Thread: ", "", "");
                    System.Threading.Thread.Sleep(cardinalityHours * 60 * 60 * 1000);
                }
            }
        }
        /// <summary>
        /// Once the cache has any entry it is returned as is, so later changes in the DAL are not
        /// seen until the process restarts. Rows (a,5), (a,7), (b,5) build a → [5, 7] and b → [5].
        /// </summary>
        public static ConcurrentDictionary<string, List<int>> GetMetaDataFromSSOProvider()
        {
            if (SSOClaimsMap.Count > 0)
                return SSOClaimsMap;
            else
            {
                List<DTO_MetaDataSSOProvider> ms = MetaDataDAL.GetMetaDataFromSSOProvider();
                List<int> md = null;
                foreach (var mssh in ms)
                {
                    string claimString = mssh.val_ClaimString;
                    int metadataid = mssh.MetadataId;
                    if (!SSOClaimsMap.ContainsKey(claimString))
                    {
                        // A claim is first added with a null list; TryUpdate below then swaps in
                        // the filled list, comparing against the value just read.
                        SSOClaimsMap.TryAdd(claimString, null);
                        md = new List<int>();
                    }
                    else
                    {
                        // For a known claim, md is the list already stored, so the Add below
                        // extends it in place.
                        SSOClaimsMap.TryGetValue(claimString, out md);
                    }
                    md.Add(metadataid);
                    List<int> mdOld;
                    if (SSOClaimsMap.TryGetValue(claimString, out mdOld))
                        SSOClaimsMap.TryUpdate(claimString, md, mdOld);
                }
                return SSOClaimsMap;
            }
        }
        /// <summary>
        /// Resolves the database name to a connection string, then lists its user tables from
        /// SysObjects where xtype is 'U'.
        /// </summary>
        public List<string> GetTables(string database)
        {
            List<string> tableList = new List<string>();
            database = GetConnectionStringForDB(database);
            String sql = "Select name from SysObjects where xtype='U'";
            using (FoundationsContext databaseContext = new FoundationsContext(database))
            {
                tableList = BaseDAL.Query<string>(databaseContext, sql, new Dictionary<string, object>());
            }

            return tableList;
        }

        /// <summary>
        /// "default" (exact, lower case) returns the stored default database; any other name must
        /// match a Name from UtilityBL.GetAllDatabases exactly, and its connection string is
        /// returned. An unmatched name, including null or empty, throws the database-not-found
        /// error.
        /// </summary>
        private static string GetConnectionStringForDB(string database)
        {
            var defaultDB = defaultDatabase;
            if (!IsNullOrEmpty(database) && database == "default")
            {
                return defaultDatabase;
            }
            var dbsFromUtilityDatabase = UtilityBL.GetAllDatabases();
            if (dbsFromUtilityDatabase != null && dbsFromUtilityDatabase.Where(s => s.Name == database).Count() > 0)
            {
                database = (IsNullOrEmpty(database) || (database.ToLower() == "default")) ? defaultDatabase : (dbsFromUtilityDatabase.Where(s => s.Name == database).FirstOrDefault()).ConnectionString;
                return database;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, "ERR DATABASE NOT FOUND", UtilityBL.Validation_err_message_hints["ERR DATABASE NOT FOUND"]);
            }
        }

        public List<string> GetTableFields(string tableName, string database)
        {
            List<string> fieldList = new List<string>();
            if (!string.IsNullOrEmpty(tableName))
            {
                database = GetConnectionStringForDB(database);
                FoundationsContext databaseContext = new FoundationsContext(database);
                string sql = GetSQLForTableOrSynonym(tableName, database);
                fieldList = BaseDAL.Query<string>(databaseContext, sql, new Dictionary<string, object>() { { "tableName", tableName } });
            }

            return fieldList;
        }

        /// <summary>
        /// Same as the overload above, but runs through BaseDAL.Query's own connection instead of a
        /// resolved database.
        /// </summary>
        public List<string> GetTableFields(string tableName)
        {
            List<string> fieldList = new List<string>();
            if (!string.IsNullOrEmpty(tableName))
            {
                string sql = GetSQLForTableOrSynonym(tableName, string.Empty);
                fieldList = BaseDAL.Query<string>(sql, new Dictionary<string, object>() { { "tableName", tableName } });
            }

            return fieldList;
        }


        /// <summary>
        /// A physical table is read from INFORMATION_SCHEMA; otherwise, when a data database is
        /// configured and holds the table, its sys catalog is read, and only rows for a synonym of
        /// that name in the current database come back. Anything else throws NotFound.
        /// </summary>
        private string GetSQLForTableOrSynonym(string tableName, string database)
        {
            String sql;
            string dataDb = (string)AppSettingBL.GetAppSettingValue("DataDatabaseName", "", false);
            // Lower-cased so the "not available" test ignores case; the lowered name is also what
            // gets placed into the SQL text.
            dataDb = string.IsNullOrEmpty(dataDb) ? string.Empty : dataDb.ToLower();
            if (CheckIfTableExists(tableName))
            {
                sql = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName";
                TracerHelper.Info("Get the columns from the physical " + tableName, "Platform", "GetSQLForTableOrSynonym");
            }
            else if (!dataDb.Equals("not available"))
            {
                if (CheckIfTableExistsinDataDb(tableName, dataDb))
                { //GEt the Table columns from the data table
                    sql = string.Format(@"Select c.Name as ColumName
                                from {0}.sys.tables t
                                join {0}.sys.columns c 
                                    on c.Object_Id = t.Object_Id
                                where t.Name = @tablename
                                        and exists (Select 1 from sys.synonyms
                                                        where [name]=@tablename)", dataDb);
                    TracerHelper.Info("Get the columns from the synonym " + tableName + "with data DB " + dataDb, "Platform", "GetSQLForTableOrSynonym");
                }
                else
                { //Table name does not exist in any database.
                    throw new FoundationsException(HttpStatusCode.NotFound, ERR_METADATA_NOT_FOUND, "Metadata Table Not found in any of the CONFIG or DATA Database");
                }
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, ERR_METADATA_NOT_FOUND, "Metadata Table Not found in any of the CONFIG or DATA Database");
            }
            return sql;
        }

        private string CheckIfTableNameIsSynonym(string tableName)
        {
            return MetaDataDAL.CheckIfTableNameIsSynonym(tableName);
        }

        private bool CheckIfTableExists(string tableName)
        {
            return MetaDataDAL.CheckIfTableExists(tableName) > 0 ? true : false;
        }

        private bool CheckIfTableExistsinDataDb(string tableName, string dataDB)
        {
            return MetaDataDAL.CheckIfTableExistsinDataDb(tableName, dataDB) > 0 ? true : false;
        }

        /// <summary>
        /// Runs the create-or-update and its audit in one read-committed transaction; an exception
        /// before Complete rolls the work back. A nonzero FieldKey with an existing row updates it,
        /// anything else creates a new entry. Returns the input DTO on success and null when the
        /// input is null.
        /// </summary>
        public DTO_MetaDataPaletteConfiguration CreateAPIMetaData(DTO_MetaDataPaletteConfiguration metadataPalette, DTO_User userContext, string connectionString = "")
        {
            int result = 0;
            var response = string.Empty;
            connectionString = IsNullOrEmpty(connectionString) ? MetaDataBL.defaultDatabase : connectionString;
            if (metadataPalette != null)
            {
                TransactionOptions options = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();

                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, options))
                {
                    var metaData = MetaDataDAL.GetMetaDataPaletteConfiguration(metadataPalette.FieldKey);

                    // Empty function names become null before the copy, so the update keeps the
                    // stored values instead of blanking them.
                    SanitizeInputData(metadataPalette);
                    if (metadataPalette.FieldKey != 0 && metaData != null)
                    {
                        // An audit text is produced only when IsPii changes: false to true gives
                        // "updated PII data for 'X' from 'False' to 'True'."; other edits leave
                        // the text empty and write no audit here.
                        response = metaData.IsPii != metadataPalette.IsPii ? string.Format("updated PII data for '{0}' from '{1}' to '{2}'.", metaData.FieldName, metaData.IsPii, metadataPalette.IsPii) : string.Empty;
                        result = UpdateMetadataEntries(metadataPalette, metaData, userContext) == null ? 0 : 1;
                    }
                    else
                    {
                        // Creation always writes a PII audit line, with the create audit inside
                        // CreateMetadataPaletteConfiguration as well when a user is given.
                        response = string.Format("created PII data for '{0}' with value '{1}'", metadataPalette.FieldName, metadataPalette.IsPii);
                        result = CreateMetadataPaletteConfiguration(metadataPalette, userContext) == null ? 0 : 1;
                    }

                    if (!string.IsNullOrEmpty(response))
                    {
                        AuditBL.AddAudit(userContext, AuditType.MetaDataEdited,
                           string.Format(" {0} has {1}", AuditBL.GetAuditStringForUser(userContext), response));
                    }

                    // Commits the palette write and the audit entry together.
                    scope.Complete();
                }

            }

            return result > 0 ? metadataPalette : null;
        }


        public static int GetNewMetadataFieldKey()
        {
            return MetaDataDAL.GetNewMetaDataFieldKey();
        }


        /// <summary>
        /// Copies the incoming values onto the stored row through BoxMetaDataObject, which
        /// validates them first, then saves the stored row and returns the DAL result.
        /// </summary>
        private DTO_MetaDataPaletteConfiguration UpdateMetadataEntries(DTO_MetaDataPaletteConfiguration metaDataAPIDTO, DTO_MetaDataPaletteConfiguration metaData, DTO_User userContext)
        {
            BoxMetaDataObject(metaDataAPIDTO, ref metaData);
            var response = MetaDataDAL.UpdateMetaData(metaData);

            if (response != null)
            {
                var auditString = String.Format("{0} has updated metadata with values - {1}", AuditBL.GetAuditStringForUser(userContext), metaDataAPIDTO.ToString());
                return response;
            }
            else
            {
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, ERR_DATA_NOT_SAVED, Validation_err_message_hints[ERR_DATA_NOT_SAVED]);
            }
        }

        /// <summary>
        /// Always overwrites FieldKey with a new key on the caller's object, which is why
        /// CreateAPIMetaData can return the input DTO carrying the assigned key. An audit is
        /// written only when a user context is supplied.
        /// </summary>
        public DTO_MetaDataPaletteConfiguration CreateMetadataPaletteConfiguration(DTO_MetaDataPaletteConfiguration metaDataAPIDTO, DTO_User userContext = null)
        {

            metaDataAPIDTO.FieldKey = GetNewMetadataFieldKey();
            var response = MetaDataDAL.create_metadataEntry(metaDataAPIDTO);

            if (response != null)
            {
                if (userContext != null)
                {
                    var auditString = String.Format(" {0} has created metadata with values - {1}", AuditBL.GetAuditStringForUser(userContext), metaDataAPIDTO.ToString());
                    AuditBL.AddAudit(userContext, AuditType.MetaDataCreated, auditString);
                }

                return response;
            }
            else
            {
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, ERR_DATA_NOT_SAVED, Validation_err_message_hints[ERR_DATA_NOT_SAVED]);
            }
        }



        public static bool CheckIfFieldNameExistsInMetadata(string fieldName, int fieldKey)
        {
            return MetaDataDAL.CheckIfFieldNameExistsInMetadata(fieldName, fieldKey) > 0 ? true : false;
        }


        /// <summary>
        /// Checks field and category names for null, blank and special characters; Item1 holds the
        /// error text and Item2 the hint that callers pass on. The field name is trimmed before the
        /// checks, the category name is not.
        /// </summary>
        public List<Tuple<string, string>> ValidateMetaData(DTO_MetaDataPaletteConfiguration metaDataAPIDTO)
        {

            List<Tuple<string, string>> errors = new List<Tuple<string, string>>();


            if (metaDataAPIDTO.FieldName != null)
            {
                if (HelperBL.IsEmptyOrAllSpaces(metaDataAPIDTO.FieldName.Trim()))
                {
                    errors.Add(new Tuple<string, string>("Field name should not be empty.", "Please provide valid field name."));
                }
				
				if (HelperBL.IsSpecialCharacter(metaDataAPIDTO.FieldName.Trim()))
                {
                    errors.Add(new Tuple<string, string>("Field name should not have special character.", "Please provide valid field name."));
                }
            }
            else
            {
                errors.Add(new Tuple<string, string>("Field name should not be null.", "Please provide valid field name."));
            }

            if (metaDataAPIDTO.CategoryName != null)
            {
                if (HelperBL.IsEmptyOrAllSpaces(metaDataAPIDTO.CategoryName))
                {
                    errors.Add(new Tuple<string, string>("Category should not be empty.", "Please provide valid category name."));
                }

                if (HelperBL.IsSpecialCharacter(metaDataAPIDTO.CategoryName))
                {
                    errors.Add(new Tuple<string, string>("Category name should not have special character.", "Please provide valid category name."));
                }
            }
            else
            {
                errors.Add(new Tuple<string, string>("Category name should not be null.", "Please provide valid category name."));
            }

            return errors;
        }




        /// <summary>
        /// Leaves the stored row unchanged when the incoming key is 0. Otherwise it validates and
        /// copies: null strings keep the stored text, while flags, ScaleId, RankOrganizer,
        /// Cardinality and IsPii are always overwritten. Invalid input throws PreconditionFailed
        /// with the hints.
        /// </summary>
        private void BoxMetaDataObject(DTO_MetaDataPaletteConfiguration metaDataAPIDTO, ref DTO_MetaDataPaletteConfiguration metaData)
        {
            if (metaDataAPIDTO != null)
            {
                if (metaDataAPIDTO.FieldKey == 0)
                {
                    return;
                }
                List<Tuple<string, string>> validationResults = ValidateMetaData(metaDataAPIDTO);

                if (validationResults.Count == 0)
                {
                    // The key is known to be nonzero here, so the incoming key is the one kept.
                    metaData.FieldKey = metaDataAPIDTO.FieldKey == 0 ? metaData.FieldKey : metaDataAPIDTO.FieldKey;
                    metaData.FieldName = metaDataAPIDTO.FieldName ?? metaData.FieldName;
                    metaData.FieldDesc = metaDataAPIDTO.FieldDesc ?? metaData.FieldDesc;
                    metaData.CategoryName = metaDataAPIDTO.CategoryName ?? metaData.CategoryName;
                    metaData.DataType = EnumParse<HLDataType>(metaDataAPIDTO.DataType);
                    metaData.DisplayInPalette = metaDataAPIDTO.DisplayInPalette;
                    metaData.Available = metaDataAPIDTO.Available;
                    metaData.Measurable = metaDataAPIDTO.Measurable;
                    metaData.Filterable = metaDataAPIDTO.Filterable;
                    metaData.FunctionNameText = metaDataAPIDTO.FunctionNameText != null ? metaDataAPIDTO.FunctionNameText.Trim() : metaData.FunctionNameText;
                    metaData.CategoryDisplayOrder = metaDataAPIDTO.CategoryDisplayOrder ?? metaData.CategoryDisplayOrder;
                    metaData.FieldDisplayOrder = metaDataAPIDTO.FieldDisplayOrder ?? metaData.FieldDisplayOrder;
                    metaData.ShowInUserSettings = metaDataAPIDTO.ShowInUserSettings;
                    metaData.ShowUserSettingsFilter = metaDataAPIDTO.ShowUserSettingsFilter;
                    metaData.AddNewVUDefault = metaDataAPIDTO.AddNewVUDefault;
                    metaData.ScaleId = (Int32)metaDataAPIDTO.ScaleId;
                    metaData.RankOrganizer = metaDataAPIDTO.RankOrganizer;
                    metaData.FunctionName = metaDataAPIDTO.FunctionName != null ? metaDataAPIDTO.FunctionName.Trim() : metaData.FunctionName;
                    // A DisplayRows of 0 becomes 50 here, while the bulk mapper turns 0 into 10.
                    metaData.DisplayRows = metaDataAPIDTO.DisplayRows == 0 ? 50 : metaDataAPIDTO.DisplayRows;
                    metaData.Cardinality = metaDataAPIDTO.Cardinality;
                    metaData.IsPii = metaDataAPIDTO.IsPii;
                    metaData.Fk_CategoryId = metaDataAPIDTO.Fk_CategoryId;
                }
                else
                {
                    throw new FoundationsException(System.Net.HttpStatusCode.PreconditionFailed, "Meta data input is not valid.", validationResults.Select(x => x.Item2).ToList());
                }
            }
        }

        /// <summary>
        /// Turns empty strings into null so BoxMetaDataObject's null fallbacks keep the stored
        /// function names; whitespace-only text is kept as sent.
        /// </summary>
        private void SanitizeInputData(DTO_MetaDataPaletteConfiguration metaDataAPIDTO)
        {
            metaDataAPIDTO.FunctionName = String.IsNullOrEmpty(metaDataAPIDTO.FunctionName) ? null : metaDataAPIDTO.FunctionName;
            metaDataAPIDTO.FunctionNameText = String.IsNullOrEmpty(metaDataAPIDTO.FunctionNameText) ? null : metaDataAPIDTO.FunctionNameText;
        }

        /// <summary>
        /// An empty filter dictionary loads every palette row; category names are returned
        /// untrimmed, so names differing only in spaces stay separate.
        /// </summary>
        public List<string> GetAPICategories()
        {
            List<string> categories;
            Dictionary<string, object> sqlFilters = new Dictionary<string, object>();
            sqlFilters.Clear();
            categories = MetaDataDAL.GetAllMetaDataValues(sqlFilters).Select(md => md.CategoryName).Distinct().ToList();

            return categories;
        }

        /// <summary>
        /// Get All drillthrutype from metaData
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllDrillThruTypes(string searchValue)
        {
            // Lists the distinct drill-through types of non-deleted fields that have one; a search
            // value limits them to fields whose fact group equals it, ignoring case.
            List<string> types = new List<string>();
            using (FoundationsContext databaseContext = new FoundationsContext(defaultDatabase))
            {
                var metadataFieldValues = (from m in MetaDataDAL.GetMetaDataFields()
                                      where m.DeletedOn == null && m.DrillThruType != null
                                      select m
                              ).Distinct();

                if (!IsNullOrEmpty(searchValue))
                {
                    metadataFieldValues = metadataFieldValues.Where(m => m.FactGroupName != null && m.FactGroupName.ToLower().Equals(searchValue.ToLower()));
                }

                if (metadataFieldValues != null)
                {
                    types = metadataFieldValues.Select(m => m.DrillThruType).Distinct().ToList();
                }

            }

            return types;
        }

        /// <summary>
        /// Get All NonNullable tables from MetaDataTables
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllNonNullTableTypeFactTables()
        {
            // Fact tables from the DAL list, compared lower-cased, leaving out the computed,
            // bpcomputed and singlevaluereport tables. Any failure is traced and rethrown as a
            // generic bad-request error.
            List<string> types = new List<string>();
            using (FoundationsContext databaseContext = new FoundationsContext(defaultDatabase))
            {
                try
                {
                    var metadataFieldValues = (from m in MetaDataDAL.GetNonNullTableTypeMetaDataTables()
                                               where m.TableType.ToLower().Equals("fact") && !m.TableName.ToLower().Equals("computed") && !m.TableName.ToLower().Equals("bpcomputed") &&
                                                     !m.TableName.ToLower().Equals("singlevaluereport")
                                               select m.TableName
                                 ).Distinct();

                    if (metadataFieldValues != null)
                    {
                        types = metadataFieldValues.ToList();
                    }

                }
                catch (Exception ex)
                {
                    TracerHelper.Info("Exception in GetAllFactTables Thread: " + ex.Message, "Platform", "GetAllNonNullTableTypeFactTables");
                    throw new FoundationsException(ERR_METADATA_BAD_REQUEST, Validation_err_message_hints[ERR_METADATA_BAD_REQUEST]);
                }
            }

            return types;
        }

        /// <summary>
        /// Get All fact groups for a given fact table
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllFactGroups(string factTableName)
        {
            // Fact groups of non-deleted fields, excluding "ignore"; a table name keeps fields
            // whose FactTableName or TableName equals it, ignoring case, so both fact and
            // dimension rows contribute.
            List<string> factGroups = new List<string>();
            using (FoundationsContext databaseContext = new FoundationsContext(defaultDatabase))
            {
                var metadataFieldValues = (from m in MetaDataDAL.GetMetaDataFields()
                                      where m.DeletedOn == null && m.FactGroupName != null && !(m.FactGroupName.ToLower().Equals("ignore"))
                                      select m
                   );

                if (!IsNullOrEmpty(factTableName))
                {
                    factTableName = factTableName.ToLower();
                    metadataFieldValues = metadataFieldValues.Where(a => (a.FactTableName != null && a.FactTableName.ToLower().Equals(factTableName)) || a.TableName.ToLower().Equals(factTableName));
                }

                if (metadataFieldValues != null)
                {
                    factGroups = metadataFieldValues.Select(m => m.FactGroupName).Distinct().ToList();
                }
            }

            return factGroups;
        }


        public static DTO_MetaDataField GetMetaDataFieldWithFieldKey(int fieldKey)
        {
            DTO_MetaDataField metaDataField = MetaDataDAL.GetMetaDataFieldWithFieldKey(fieldKey);

            return metaDataField;
        }

        /// <summary>
        /// GetPersonalizationInfo calls this with MetaDataId -1; what that value selects is decided
        /// in the DAL.
        /// </summary>
        public static Response_GetMetaDataImplicitfilters GetPersonalizationFilters(int MetaDataId , int roleid)
		{
            MetaDataDAL dal = new MetaDataDAL();
		Response_GetMetaDataImplicitfilters response=new Response_GetMetaDataImplicitfilters();		
		response.ImplicitFilterlist = dal.getimplicitfilter(MetaDataId,roleid);
		response.Status.OperationStatus = MessageStatus.StatusType.Success;
		return response;
		}

        public static Response_GetMetaDataImplicitfilters GetImplicitfilterbyTblName(string tablename, int roleid)
        {
            MetaDataDAL dal = new MetaDataDAL();
            Response_GetMetaDataImplicitfilters response = new Response_GetMetaDataImplicitfilters();
            response.ImplicitFilterlist = dal.GetImplicitfilterbyTblName(tablename, roleid);
            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }
        /// <summary>
        /// Worker thread: waits for bootstrap and one more minute, then once a day marks fields
        /// whose fact join column is NOT NULL with a default. When a data database is configured
        /// and exists, column details come from its information_schema; otherwise an empty query
        /// string is passed and the DAL chooses the source.
        /// </summary>
        public static void UpdateNonNullableColumn()
        {
            AppSettingBL.WaitForCriticalBootStrap();
            System.Threading.Thread.Sleep(1 * 60 * 1000);
            while (true)
            {
                try
                {
                    // The third argument here is true, unlike the other DataDatabaseName reads in
                    // this class, which pass false.
                    var dataDB = (string)AppSettingBL.GetAppSettingValue("DataDatabaseName", "Not Available", true);


                    string uniondataSQL = string.Empty;
                    var metadata = MetaDataDAL.GetMetadatasUsingFactTable();
                    if (metadata != null && metadata.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(dataDB) && !dataDB.ToLower().Equals("not available"))
                        {
                            if (SchemaInitDAL.check_database_exists(dataDB))
                            {
                                uniondataSQL = string.Format(@"select  c.Is_Nullable,COLUMN_DEFAULT
                                                                from {0}.information_schema.tables t join {0}.information_schema.columns c
                                                                on t.Table_Name = c.Table_Name
                                                                where t.table_name = @tablename and c.column_name=@colname", dataDB);
                            }
                            else
                            {
                                TracerHelper.Info("Invalid DataDatabaseName in Appsettings table: " + dataDB, "Platform", "UpdateNonNullableColumn");
                            }
                        }

                        metadata.ForEach(x =>
                        {
                            var colDetails = MetaDataDAL.GetColumnDetails(x.FactTableName, x.FactTableJoinKey, uniondataSQL);
                            // Only columns reporting Is_Nullable "NO" with a non-empty default,
                            // and fields not already flagged, are updated, so each field is
                            // written at most once.
                            if (colDetails != null && colDetails.Is_Nullable.ToUpper().Equals("NO") && !string.IsNullOrEmpty(colDetails.Column_Default) && !x.IsFactColNonNullable)
                            {
                                MetaDataDAL.UpdateFactColNonNullable(x.FactTableName, x.FactTableJoinKey);
                            }
                        });
                    }

                    System.Threading.Thread.Sleep(1 * 24 * 60 * 60 * 1000); //Sleep for 24 hours;
                }
                catch (Exception e)
                {
                    TracerHelper.Info("Exception in UpdateFactColumnNullable Thread: " + e.Message, "Platform", "UpdateNonNullableColumn");
                    ErrorHandler.AppHandleError(e, "Exception in UpdateFactColumnNullable method: ", "", "");
                    // After a failure the worker waits a full day before the next attempt.
                    System.Threading.Thread.Sleep(1 * 24 * 60 * 60 * 1000);
                }
            }
        }

        /// <summary>
        /// Method to fetch the personalization info for a give user id and roleid.
        /// </summary>
        /// <param name="roleId">Role Id.</param>
        /// <param name="user">user</param>
        /// <returns></returns>
        public static Dictionary<string, List<string>> GetPersonalizationInfo(int roleId, DTO_User user)
        {
            // Pairs the role's implicit filters with the user's attributes by metadata id and maps
            // each attribute's field name to its display texts. Filters {5, 9} with attribute (5,
            // "Region", [East, West]) give {"Region": [East, West]}. A null attribute list counts
            // as empty.
            try
            {
                string personalizationUserAttributes = "";

                List<DTO_ImplicitFilter> implicitFilters = MetaDataBL.GetPersonalizationFilters(-1, roleId).ImplicitFilterlist;
                List<DTO_UserAttribute> attributes = user.GetUserAttributes();
                if (attributes == null) attributes = new List<DTO_UserAttribute>();
                // SelectMany forms every filter-attribute pair, so the work grows with filters
                // times attributes before the id match trims it.
                var temp = implicitFilters.SelectMany(filter => attributes,
                            (filter, attribute) => new { filter, attribute })
                            .Where(a => a.filter.metadataid == a.attribute.MetaDataId)
                            .Select(a => new { filterString = a.attribute.FieldName, values = a.attribute.displaytextandkeyset != null ? a.attribute.displaytextandkeyset.Select(r => r.DisplayText) : new List<string>() })
                            .ToList();

                Dictionary<string, List<string>> filterDetails = new Dictionary<string, List<string>>();
                foreach (var filter in temp)
                {
                    // When two matches share a field name, the first one's values are kept.
                    if (!filterDetails.ContainsKey(filter.filterString))
                    {
                        filterDetails.TryAdd(filter.filterString, filter.values.ToList());
                    }
                }

                return filterDetails;
            }
            catch (Exception e)
            {
                // The user's address is written to the trace alongside the message before the
                // exception is rethrown.
                TracerHelper.Info("Exception in GetPersonalizationInfo for user : " + user.EmailAddress, "Platform", "GetPersonalizationInfo");
                TracerHelper.Info("Exception in GetPersonalizationInfo: " + e.Message, "Platform", "GetPersonalizationInfo");
                ErrorHandler.AppHandleError(e, "Exception in GetPersonalizationInfo method for user : " + user.EmailAddress, "", "");
                throw e;
            }

        }

        public static DTO_MetaData GetMetadataDetails(int drillthruSetId, string columnName, int metadataId = -1, string aliasname = "")
        {
            return MetaDataDAL.GetMetadataDetails(drillthruSetId, columnName, metadataId, aliasname);
        }

        /// <summary>
        /// Column and table names are checked only when present, so null passes. A fact table with
        /// join key "-1" fails, because the UI sends "-1" when no key was chosen; an alias with
        /// special characters also fails.
        /// </summary>
        public List<Tuple<string, string>> ValidateMetaDataField(DTO_MetaDataField metadataField)
        {

            List<Tuple<string, string>> errors = new List<Tuple<string, string>>();


            if (metadataField.ColumnName != null)
            {
                if (HelperBL.IsEmptyOrAllSpaces(metadataField.ColumnName.Trim()))
                {
                    errors.Add(new Tuple<string, string>("Column name should not be empty.", "Please provide valid column name."));
                }
            }


            if (metadataField.TableName != null)
            {
                if (HelperBL.IsEmptyOrAllSpaces(metadataField.TableName.Trim()))
                {
                    errors.Add(new Tuple<string, string>("Table name should not be empty.", "Please provide valid Table name."));
                }

                if (metadataField.FactTableName != null && !string.IsNullOrEmpty(metadataField.FactTableName.Trim()) &&
                    metadataField.FactTableJoinKey != null && metadataField.FactTableJoinKey =="-1") //FOUNDATIONS: There is no case where the FactTableJoinKey will be null. It comes from UI. 
                {
                    errors.Add(new Tuple<string, string>("Fact table join key should not be empty.", "Please provide valid fact table join key."));
                }

            }
            

            if (metadataField.AliasName != null)
            {	
                if (HelperBL.IsSpecialCharacter(metadataField.AliasName))
                {
                    errors.Add(new Tuple<string, string>("Category name should not have special character.", "Please provide valid category name."));
                }
            }


            return errors;
        }

        public static List<DTO_MetaDataFactGroup> GetMetaDataFactGroups()
        {
            return MetaDataDAL.GetMetaDataFactGroups();
        }
        public static List<DTO_MetaDataDrillThruType> GetMetaDataDrillThruTypes()
        {
            return MetaDataDAL.GetMetaDataDrillThruTypes();
        }

        /// <summary>
        /// Entries with a filter id get that stored filter, which may be null. Others get a filter
        /// built from FilterValue, marked INCLUDE when its SQL text contains "INCLUDE"
        /// (case-sensitive) and IGNORE otherwise, always available with display order 1.
        /// </summary>
        public static List<DTO_MetaDataMapDefaultFilter> GetDefaultFilterForFieldKey(int fieldKey)
        {
            List<DTO_MetaDataMapDefaultFilter> listDefaultFilters = MetaDataDAL.GetDefaultFilterForFieldKey(fieldKey);
            if (listDefaultFilters != null) {
                foreach (var df in listDefaultFilters)
                {
                    if (df.MetaDataFilterId.HasValue)
                    {
                        df.Filter = GetMetaDataFilter(df.MetaDataFilterId.Value);
                    }
                    else
                    {
                        DTO_MetaDataFilter f = new DTO_MetaDataFilter();
                        f.DataType = df.FilterValue.FilterDataType;
                        f.DisplayText = df.FilterValue.FilterDisplayValue;
                        f.SQLFilterCondition = df.FilterValue.FilterValue;
                        f.FilterOptions = df.FilterValue.FilterOptions;
                        f.FilterCondition = df.FilterValue.FilterValue.Contains("INCLUDE") ? "INCLUDE" : "IGNORE";
                        f.Available = true;
                        f.DisplayOrder = 1;
                        df.Filter = f;
                    }
                }
            }
            return listDefaultFilters;
        }
        
        public static List<DTO_MetaDataCategory> GetMetaDataCategories()
        {
            return MetaDataDAL.GetMetaDataCategories();
        }

        /// <summary>
        /// The relation is created and the fk_ columns refreshed before the caller sees it.
        /// </summary>
        public static DTO_MetaDataTableRelation CreateAPIMetaDataTableRelation(DTO_MetaDataTableRelation table)
        {
            return WithMetaDataFKs(MetaDataDAL.CreateAPIMetaDataTableRelation(table));
        }

        public static DTO_MetaDataFilter GetMetaDataFilter(int filterId)
        {
            List<DTO_MetaDataFilter> metaDataFilter = MetaDataDAL.GetMetaDataFilter(filterId);

            // The first filter the DAL returns, or null when there are none.
            return (metaDataFilter != null && metaDataFilter.Count > 0) ? metaDataFilter.FirstOrDefault() : null;
        }

        #region ClosureSet

        /// <summary>
        /// First resets the three preconfigured parents, then for each closure candidate from the
        /// DAL validates its table and loads its closure data into the map, sending a critical
        /// email for a table that fails. Exceptions are traced and emailed but not rethrown, so
        /// Initialize carries on.
        /// </summary>
        private static void PopulateClosureSet()
        {
            try
            { 
                //Get list of preconfigured Metadata values
                List<int> closureData = new List<int>() { 14, (int)AppSettingBL.GetAppSettingValue("LocationMetadata", "110", false), (int)AppSettingBL.GetAppSettingValue("ProviderId", "3065", false) };

                //Getting all the parents (fieldkeys) whose closuresets are already set. 
                List<DTO_MetaData> metadataWithClosureSet = new List<DTO_MetaData>();

                //Setting default values for closureSet parent attribute.
                closureData.ForEach(fieldKey =>
                {
                    // The three keys are the literal 14 and the values of the LocationMetadata and
                    // ProviderId settings, each with its own default.
                    ClosureSetUnitTest(fieldKey);
                });

                List<DTO_MetaData> unTestedMetaData = MetaDataDAL.GetMetaDataForClosureSets(true);
                foreach(DTO_MetaData md in unTestedMetaData)
                {
                    //Check if the table related to the metadata has valid Id and Parent attribute
                    bool unitTestResult = MetaDataDAL.ClosureMetadataValidation(md.SqlTableName1) == 1 ? true : false; 

                    if (unitTestResult)
                    {
                        //Get list of table or closure data for the given metadata
                        metadataWithClosureSet = MetaDataDAL.GetMetaDataForClosureSets(false, md.SqlTableName1);
                        //Fill the ClosureMapData of the given parent metadata
                        MetaDataDAL.AddToClosureMap(md.FieldKey, metadataWithClosureSet);
                    }
                    else
                    {
                        string msg = "ClosureSet Validation failed for metadataId:" + md.FieldKey.ToString();
                        ErrorHandler.SendCriticalEmail("CriticalError - MetadataClosureSet Validation", msg);
                    }
                }                
            }
            catch(Exception ex)
            {
                string msg = "Exception in PopulateClosureSet Initialization" + ex.Message;
                TracerHelper.Info(msg, "Platform", "PopulateClosureSet");
                ErrorHandler.SendCriticalEmail("CriticalError - Exception in MetadataBL/PopulateClosureSet method", msg);
            }
        }

        /// <summary>
        /// Clears isClosureSetParent on every entry listed in the key's closure table, then sets it
        /// on the key itself. Setting the parent last means it ends up flagged even if it appears
        /// among the entries just cleared. A missing palette row is traced and reported by critical
        /// email.
        /// </summary>
        private static void ClosureSetUnitTest(int fieldKey)
        {
            List <DTO_MetaData> metaData = MetaDataDAL.GetMetaDataWithColumnDetails(fieldKey);
            // With no column details, an empty DTO with FieldKey 0 is used, so the key check fails
            // and no entries are cleared (unless the key itself is 0).
            DTO_MetaData singleMD = metaData.Count > 0 ? metaData.FirstOrDefault() : new DTO_MetaData();
            List<DTO_MetaData> mdTemp = singleMD.FieldKey == fieldKey ? MetaDataDAL.GetMetaDataForClosureSets(false, singleMD.SqlTableName1) : new List<DTO_MetaData>();

            mdTemp.ForEach(metadata =>
            {
                DTO_MetaDataPaletteConfiguration child =  MetaDataDAL.GetMetaDataPaletteConfiguration(metadata.FieldKey);
                child.isClosureSetParent = false;
                MetaDataDAL.UpdateMetaData(child);
            });

            DTO_MetaDataPaletteConfiguration parentMD = MetaDataDAL.GetMetaDataPaletteConfiguration(fieldKey);
            if (parentMD != null)
            {
                parentMD.isClosureSetParent = true;
                MetaDataDAL.UpdateMetaData(parentMD);
            }
            else
            {
                string msg = "ClosureSet unit test was failed for FieldKey:" + fieldKey.ToString();
                TracerHelper.Info(msg, "Platform", "ClosureSetUnitTest");
                ErrorHandler.SendCriticalEmail("CriticalError - ClosureSetUnitTest exception", msg);
            }
                       
        }

        public static List<DTO_MetaData> GetClosureListForMetadata(int mkey)
        {
            return MetaDataDAL.GetClosureListForMetadata(mkey);
        }

        #endregion
    }
}
