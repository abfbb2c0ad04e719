using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Drill-through sets (MetaDataDrillThruSet) and their columns (MetaDataDrillThruSetColumn), which SchemaInitDAL
    /// and MetaDataDAL create; a deleted set or column keeps its row with DeletedOn set.
    /// </summary>
    public class MetadataDrillThruDAL : BaseDAL
    {
        private const string SetColumns = @"[Id], [Name], [HLSysType], [FactGroupName], [DrillThruType], [FromTableQuery], [isDefault], [RenderMode], [AdditionalButtons],
                                            [IsSearchAllowed], [IsColumnSearchAllowed], [Visible], [fk_FactTable], [fk_DrillThruType], [SortColumns], [DefaultAliasName], [CreatedOn], [LastUpdatedOn]";

        private const string ColumnColumns = @"[Id], [Id] AS MDSColumnId, [MetaDataDrillThruSetId], [MetaDataId], [FieldName], [ColumnName], [TableName], [fk_TableName], [DataType], [DisplayOrder],
                                               [hideInDrillThru], [DisplayTruncateColumn], [IsSortable], [EmptyColor], [DisplayFormat], [JavascriptTarget], [JavascriptTargetParams] AS javascriptTargetParams,
                                               [APIContext], [AllowedPrivileges], [storedProcedureToFetchTargetObject], [EncryptforMDSCId], [fk_ocvid], [CreatedOn], [LastUpdatedOn]";

        public static void Initialize()
        {
            // SchemaInitDAL makes both tables, before anything writes to them
        }

        /// <summary>
        /// The sets that are not deleted; only the default set of each drill-through type unless skipDefault.
        /// </summary>
        public static List<DTO_MetadataDrillThruSet> GetAllMds(bool skipDefault)
        {
            return Query<DTO_MetadataDrillThruSet>("SELECT " + SetColumns + " FROM [MetaDataDrillThruSet] WHERE [DeletedOn] IS NULL AND (@skipDefault = 1 OR [isDefault] = 1) ORDER BY [Id]",
                new Dictionary<string, object> { { "skipDefault", skipDefault } });
        }

        public static DTO_MetadataDrillThruSet GetMetadataDrillThruSet(int id, bool skipDefault)
        {
            return Query<DTO_MetadataDrillThruSet>("SELECT " + SetColumns + " FROM [MetaDataDrillThruSet] WHERE [Id] = @id AND [DeletedOn] IS NULL AND (@skipDefault = 1 OR [isDefault] = 1)",
                new Dictionary<string, object> { { "id", id }, { "skipDefault", skipDefault } }).FirstOrDefault();
        }

        public static DTO_MetadataDrillThruSet newGetMetadataDrillThruSet(int id, bool skipDefault)
        {
            return GetMetadataDrillThruSet(id, skipDefault);
        }

        /// <summary>
        /// Records a set under the id that it carries; the rows written.
        /// </summary>
        public static int InsertNewMDS(DTO_MetadataDrillThruSet set)
        {
            return Execute(@"INSERT INTO [MetaDataDrillThruSet] (" + SetColumns + @")
                             VALUES (@id, @name, @hlSysType, @factGroupName, @drillThruType, @fromTableQuery, @isDefault, @renderMode, @additionalButtons,
                                     @isSearchAllowed, @isColumnSearchAllowed, @visible, @fkFactTable, @fkDrillThruType, @sortColumns, @defaultAliasName, @createdOn, @lastUpdatedOn)",
                SetParameters(set));
        }

        public static int newInsertMDS(DTO_MetadataDrillThruSet set)
        {
            return InsertNewMDS(set);
        }

        public static int UpdateMetadataDrillThruSet(DTO_MetadataDrillThruSet set)
        {
            return Execute(@"UPDATE [MetaDataDrillThruSet] SET [Name] = @name, [HLSysType] = @hlSysType, [FactGroupName] = @factGroupName, [DrillThruType] = @drillThruType,
                                 [FromTableQuery] = @fromTableQuery, [isDefault] = @isDefault, [RenderMode] = @renderMode, [AdditionalButtons] = @additionalButtons,
                                 [IsSearchAllowed] = @isSearchAllowed, [IsColumnSearchAllowed] = @isColumnSearchAllowed, [Visible] = @visible, [fk_FactTable] = @fkFactTable,
                                 [fk_DrillThruType] = @fkDrillThruType, [SortColumns] = @sortColumns, [DefaultAliasName] = @defaultAliasName, [LastUpdatedOn] = @lastUpdatedOn
                             WHERE [Id] = @id AND [DeletedOn] IS NULL",
                SetParameters(set, DateTime.Now));
        }

        public static int newUpdateMetadataDrillThruSet(DTO_MetadataDrillThruSet set)
        {
            return UpdateMetadataDrillThruSet(set);
        }

        public static int DeleteMetadataDrillThruSet(int id)
        {
            return Execute("UPDATE [MetaDataDrillThruSet] SET [DeletedOn] = @now WHERE [Id] = @id AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "id", id }, { "now", DateTime.Now } });
        }

        public static int GetMDSIdUsingFactGroup(string factGroup)
        {
            return Query<int?>("SELECT [Id] FROM [MetaDataDrillThruSet] WHERE [FactGroupName] = @factGroup AND [DeletedOn] IS NULL ORDER BY [isDefault] DESC, [Id]",
                new Dictionary<string, object> { { "factGroup", factGroup } }).FirstOrDefault() ?? -1;
        }

        public static int GetDrillThruSeIdUsingDrillThruSetName(string drillThruSetName)
        {
            return Query<int?>("SELECT [Id] FROM [MetaDataDrillThruSet] WHERE [Name] = @name AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "name", drillThruSetName } }).FirstOrDefault() ?? -1;
        }

        /// <summary>
        /// The sets whose name and fact group hold the texts given (an empty text matches all).
        /// </summary>
        public static List<DTO_MDSTable> GetFilteredMetadataDrillThruSets(string mdsName, string factGroup)
        {
            return Query<DTO_MDSTable>(@"SELECT [Id], [Name], [FactGroupName], [DrillThruType], [isDefault], [LastUpdatedOn] FROM [MetaDataDrillThruSet]
                                         WHERE [DeletedOn] IS NULL AND [Name] LIKE @name AND ISNULL([FactGroupName], '') LIKE @factGroup ORDER BY [Name]",
                new Dictionary<string, object> { { "name", "%" + (mdsName ?? string.Empty) + "%" }, { "factGroup", "%" + (factGroup ?? string.Empty) + "%" } });
        }

        /// <summary>
        /// The columns of a set that are not deleted, in display order (a hidden column keeps its place with a negative order).
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> GetMetadataDrillThruColumns(int setId)
        {
            var columns = Query<DTO_MetadataDrillThruColumn>("SELECT " + ColumnColumns + " FROM [MetaDataDrillThruSetColumn] WHERE [MetaDataDrillThruSetId] = @setId AND [DeletedOn] IS NULL ORDER BY ABS([DisplayOrder]), [Id]",
                new Dictionary<string, object> { { "setId", setId } });
            foreach (DTO_MetadataDrillThruColumn column in columns.Where(c => c.ColumnName == null || c.TableName == null || c.DataType == null))
            {
                DTO_MetadataDrillThruColumn field = Query<DTO_MetadataDrillThruColumn>(@"SELECT f.[ColumnName], f.[TableName], p.[DataType]
                                                                     FROM [MetaDataField] f LEFT JOIN [MetaDataPaletteConfiguration] p ON p.[FieldKey] = f.[FieldKey]
                                                                     WHERE f.[FieldKey] = @fieldKey",
                    new Dictionary<string, object> { { "fieldKey", column.MetaDataId } }).FirstOrDefault();
                if (field == null)
                    continue;
                column.ColumnName = column.ColumnName ?? field.ColumnName;
                column.TableName = column.TableName ?? field.TableName;
                column.DataType = column.DataType ?? field.DataType;
            }
            return columns;
        }

        public static List<DTO_MetadataDrillThruColumn> newGetMetadataDrillThruColumns(int setId)
        {
            return GetMetadataDrillThruColumns(setId);
        }

        public static List<DTO_MetadataDrillThruColumn> GetMetadataDrillThruColumnsForMetaDataId(int fieldKey)
        {
            return Query<DTO_MetadataDrillThruColumn>("SELECT " + ColumnColumns + " FROM [MetaDataDrillThruSetColumn] WHERE [MetaDataId] = @fieldKey AND [DeletedOn] IS NULL ORDER BY [MetaDataDrillThruSetId], ABS([DisplayOrder])",
                new Dictionary<string, object> { { "fieldKey", fieldKey } });
        }

        /// <summary>
        /// Hidden columns for the primary keys (table name and key column, run together) of the tables that a set reads.
        /// </summary>
        public static List<DTO_MetadataDrillThruColumn> GetDefaultMDSCEntries(List<string> tablePrimaryKeys)
        {
            var columns = new List<DTO_MetadataDrillThruColumn>();
            foreach (string tablePrimaryKey in tablePrimaryKeys ?? new List<string>())
            {
                columns.AddRange(Query<DTO_MetadataDrillThruColumn>(@"SELECT f.[FieldKey] AS MetaDataId, p.[FieldName], f.[ColumnName], f.[TableName], p.[DataType]
                                                                     FROM [MetaDataField] f INNER JOIN [MetaDataPaletteConfiguration] p ON p.[FieldKey] = f.[FieldKey]
                                                                     WHERE CONCAT(f.[TableName], f.[ColumnName]) = @tablePrimaryKey AND f.[DeletedOn] IS NULL",
                    new Dictionary<string, object> { { "tablePrimaryKey", tablePrimaryKey } }));
            }
            columns.ForEach(column => { column.hideInDrillThru = true; column.fk_ocvid = -1; });
            return columns;
        }

        /// <summary>
        /// Records a column of a set; the column with its new id, or null.
        /// </summary>
        public static DTO_MetadataDrillThruColumn InsertMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {
            column.Id = ExecuteAndReturnIdentity(@"INSERT INTO [MetaDataDrillThruSetColumn] ([MetaDataDrillThruSetId], [MetaDataId], [FieldName], [ColumnName], [TableName], [fk_TableName], [DataType],
                                                       [DisplayOrder], [hideInDrillThru], [DisplayTruncateColumn], [IsSortable], [EmptyColor], [DisplayFormat], [JavascriptTarget], [JavascriptTargetParams],
                                                       [APIContext], [AllowedPrivileges], [storedProcedureToFetchTargetObject], [EncryptforMDSCId], [fk_ocvid], [CreatedOn], [LastUpdatedOn])
                                                   VALUES (@setId, @metaDataId, @fieldName, @columnName, @tableName, @fkTableName, @dataType, @displayOrder, @hide, @truncate, @sortable,
                                                       @emptyColor, @displayFormat, @javascriptTarget, @javascriptTargetParams, @apiContext, @allowedPrivileges, @storedProcedure,
                                                       @encryptforMDSCId, @fkOcvId, @now, @now)",
                ColumnParameters(column));
            return column.Id > 0 ? column : null;
        }

        public static DTO_MetadataDrillThruColumn newInsertMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {
            return InsertMetadataDrillThruSetColumn(column);
        }

        /// <summary>
        /// Writes a column of a set; the column, or null when there is no such column.
        /// </summary>
        public static DTO_MetadataDrillThruColumn UpdateMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {
            int rows = Execute(@"UPDATE [MetaDataDrillThruSetColumn] SET [MetaDataDrillThruSetId] = @setId, [MetaDataId] = @metaDataId, [FieldName] = @fieldName, [ColumnName] = @columnName,
                                     [TableName] = @tableName, [fk_TableName] = @fkTableName, [DataType] = @dataType, [DisplayOrder] = @displayOrder, [hideInDrillThru] = @hide,
                                     [DisplayTruncateColumn] = @truncate, [IsSortable] = @sortable, [EmptyColor] = @emptyColor, [DisplayFormat] = @displayFormat,
                                     [JavascriptTarget] = @javascriptTarget, [JavascriptTargetParams] = @javascriptTargetParams, [APIContext] = @apiContext,
                                     [AllowedPrivileges] = @allowedPrivileges, [storedProcedureToFetchTargetObject] = @storedProcedure, [EncryptforMDSCId] = @encryptforMDSCId,
                                     [fk_ocvid] = @fkOcvId, [LastUpdatedOn] = @now
                                 WHERE [Id] = @id AND [DeletedOn] IS NULL",
                ColumnParameters(column));
            return rows > 0 ? column : null;
        }

        public static DTO_MetadataDrillThruColumn newUpdateMetadataDrillThruSetColumn(DTO_MetadataDrillThruColumn column)
        {
            return UpdateMetadataDrillThruSetColumn(column);
        }

        /// <summary>
        /// Writes the order and visibility of columns in the drill-through grid.
        /// </summary>
        public static void SetDrillthruView(List<DTO_MetadataDrillThruColumn> columns)
        {
            foreach (DTO_MetadataDrillThruColumn column in columns)
            {
                Execute("UPDATE [MetaDataDrillThruSetColumn] SET [DisplayOrder] = @displayOrder, [hideInDrillThru] = @hide, [LastUpdatedOn] = @now WHERE [Id] = @id",
                    new Dictionary<string, object> { { "id", column.Id }, { "displayOrder", column.DisplayOrder }, { "hide", column.hideInDrillThru ?? false }, { "now", DateTime.Now } });
            }
        }

        /// <summary>
        /// Points each column at the column of its set whose value it encrypts into a link: the column of the metadata
        /// named (MetadataIdForEncryptforMDSCId), else the column id that it carries.
        /// </summary>
        public static int UpdateEncryptforMDSCId(List<DTO_MetadataDrillThruColumn> columns)
        {
            int count = 0;
            foreach (DTO_MetadataDrillThruColumn column in columns)
            {
                int? target = column.MetadataIdForEncryptforMDSCId.HasValue
                    ? Query<int?>("SELECT [Id] FROM [MetaDataDrillThruSetColumn] WHERE [MetaDataDrillThruSetId] = @setId AND [MetaDataId] = @metaDataId AND [DeletedOn] IS NULL",
                        new Dictionary<string, object> { { "setId", column.MetaDataDrillThruSetId }, { "metaDataId", column.MetadataIdForEncryptforMDSCId.Value } }).FirstOrDefault()
                    : column.EncryptforMDSCId;
                column.EncryptforMDSCId = target;
                count += Execute("UPDATE [MetaDataDrillThruSetColumn] SET [EncryptforMDSCId] = @target WHERE [Id] = @id",
                    new Dictionary<string, object> { { "id", column.Id }, { "target", target } });
            }
            return count;
        }

        public static int UpdateDeletedOnForSingleMDSC(int columnId)
        {
            return Execute("UPDATE [MetaDataDrillThruSetColumn] SET [DeletedOn] = @now WHERE [Id] = @id AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "id", columnId }, { "now", DateTime.Now } });
        }

        public static int UpdateDeletedOnForMDSC(int setId)
        {
            return Execute("UPDATE [MetaDataDrillThruSetColumn] SET [DeletedOn] = @now WHERE [MetaDataDrillThruSetId] = @setId AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "setId", setId }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// Runs a drill-through query that the report engine built, with the search text as @SearchString.
        /// </summary>
        public static DataSet GetNextRow(string drillthruSQL, string searchText)
        {
            return Query(drillthruSQL, new Dictionary<string, object> { { "SearchString", searchText ?? string.Empty } });
        }

        private static Dictionary<string, object> SetParameters(DTO_MetadataDrillThruSet set, DateTime? lastUpdatedOn = null)
        {
            return new Dictionary<string, object>
            {
                { "id", set.Id }, { "name", set.Name }, { "hlSysType", set.HLSysType }, { "factGroupName", set.FactGroupName }, { "drillThruType", set.DrillThruType },
                { "fromTableQuery", set.FromTableQuery }, { "isDefault", set.isDefault }, { "renderMode", set.RenderMode }, { "additionalButtons", set.AdditionalButtons },
                { "isSearchAllowed", set.IsSearchAllowed }, { "isColumnSearchAllowed", set.IsColumnSearchAllowed ?? true }, { "visible", set.Visible },
                { "fkFactTable", set.fk_FactTable }, { "fkDrillThruType", set.fk_DrillThruType }, { "sortColumns", set.SortColumns }, { "defaultAliasName", set.DefaultAliasName },
                { "createdOn", set.CreatedOn ?? DateTime.Now }, { "lastUpdatedOn", lastUpdatedOn ?? set.LastUpdatedOn ?? DateTime.Now }
            };
        }

        /// <summary>
        /// A column's values to write; the column, table and data type that are not given are left null, for the column's
        /// field to give them (ISNULL(column, field) where the set's columns are read).
        /// </summary>
        private static Dictionary<string, object> ColumnParameters(DTO_MetadataDrillThruColumn column)
        {
            return new Dictionary<string, object>
            {
                { "id", column.Id }, { "setId", column.MetaDataDrillThruSetId }, { "metaDataId", column.MetaDataId }, { "fieldName", column.FieldName },
                { "columnName", NullIfEmpty(column.ColumnName) }, { "tableName", NullIfEmpty(column.TableName) }, { "fkTableName", column.fk_TableName }, { "dataType", NullIfEmpty(column.DataType) },
                { "displayOrder", column.DisplayOrder }, { "hide", column.hideInDrillThru ?? false }, { "truncate", column.DisplayTruncateColumn ?? true },
                { "sortable", column.IsSortable }, { "emptyColor", column.EmptyColor }, { "displayFormat", column.DisplayFormat }, { "javascriptTarget", column.JavascriptTarget },
                { "javascriptTargetParams", column.javascriptTargetParams }, { "apiContext", column.APIContext }, { "allowedPrivileges", column.AllowedPrivileges },
                { "storedProcedure", column.storedProcedureToFetchTargetObject }, { "encryptforMDSCId", column.EncryptforMDSCId }, { "fkOcvId", column.fk_ocvid },
                { "now", DateTime.Now }
            };
        }

        private static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;
    }
}
