using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// App dimensions: reference-data tables that administrators edit on screen (AppDimension), with their columns (AppDimensionField),
    /// the rows of those tables, and the data mapper tools (DataMapperTools: stored procedures run with a JSON payload).
    /// </summary>
    public class AppDimensionDAL : BaseDAL
    {
        public static void Initialize(string defaultDatabase)
        {
            SchemaInitHelper.check_create_table("AppDimension", @"CREATE TABLE [AppDimension] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Guid] NVARCHAR(64) NOT NULL,
                [Name] NVARCHAR(256) NOT NULL,
                [Description] NVARCHAR(512) NULL,
                [TableName] NVARCHAR(256) NOT NULL,
                [FilterSQL] NVARCHAR(MAX) NULL,
                [SortBySQL] NVARCHAR(MAX) NULL,
                [Available] BIT NOT NULL DEFAULT (1),
                [AccessType] INT NOT NULL DEFAULT (0),
                [DisplayRows] INT NOT NULL DEFAULT (0),
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("AppDimensionField", @"CREATE TABLE [AppDimensionField] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [AppDimensionId] INT NOT NULL,
                [FieldName] NVARCHAR(256) NOT NULL,
                [FieldDescription] NVARCHAR(512) NULL,
                [FieldOrder] INT NOT NULL DEFAULT (0),
                [FieldType] NVARCHAR(64) NOT NULL,
                [Available] NVARCHAR(1) NOT NULL DEFAULT ('Y'),
                [PrimaryKey] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [ViewableInUI] NVARCHAR(1) NOT NULL DEFAULT ('Y'),
                [Editable] NVARCHAR(1) NOT NULL DEFAULT ('Y'),
                [Sortable] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [AllowEmptyOrNullValue] NVARCHAR(1) NOT NULL DEFAULT ('Y'),
                [AllowDuplicates] NVARCHAR(1) NOT NULL DEFAULT ('Y'),
                [UpdateFilters] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [Computed] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [ComputeSQL] NVARCHAR(MAX) NULL,
                [ComputeSQLExt] NVARCHAR(MAX) NULL,
                [DefaultValue] NVARCHAR(256) NULL,
                [FetchSQL] NVARCHAR(MAX) NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("DataMapperTools", @"CREATE TABLE [DataMapperTools] (
                [key] INT IDENTITY(1,1) PRIMARY KEY,
                [Value] NVARCHAR(256) NOT NULL,
                [Description] NVARCHAR(1024) NULL,
                [HelpText] NVARCHAR(MAX) NULL,
                [StoredProc] NVARCHAR(256) NOT NULL,
                [UserType] INT NOT NULL DEFAULT (0))");
        }

        private const string AppDimensionColumns = "[Id], [Guid], [Name], [Description], [TableName], [FilterSQL], [SortBySQL], [Available], [AccessType], [DisplayRows], [LastUpdatedOn]";

        /// <summary>
        /// The data mapper tools, all of them, or for a user those of the user's type.
        /// </summary>
        public List<DTO_DataMapperTool> GetAvailableDataMapperTools(DTO_User userContext)
        {
            return Query<DTO_DataMapperTool>("SELECT [key], [Value], [Description], [HelpText], [StoredProc], [UserType] FROM [DataMapperTools]"
                + (userContext == null ? "" : " WHERE [UserType] = @userType") + " ORDER BY [key]",
                new Dictionary<string, object> { { "userType", userContext == null ? 0 : (int)userContext.UserTypeNum } });
        }

        /// <summary>
        /// Runs the tool's stored procedure with the payload; its result sets.
        /// </summary>
        public object AppDataMapperToolAction(string storedProc, string json)
        {
            return Query("EXEC [" + storedProc + "] @json = @json", new Dictionary<string, object> { { "json", json } });
        }

        public List<DTO_AppDimension> GetAllAppDimensions(DTO_User userContext)
        {
            return Query<DTO_AppDimension>("SELECT " + AppDimensionColumns + " FROM [AppDimension] WHERE [Available] = 1 ORDER BY [Name]");
        }

        public DTO_AppDimension GetAppDimensionByGuid(Guid guid)
        {
            return Query<DTO_AppDimension>("SELECT " + AppDimensionColumns + " FROM [AppDimension] WHERE [Guid] = @guid",
                new Dictionary<string, object> { { "guid", guid.ToString() } }).FirstOrDefault();
        }

        public static int DisableDimension(string name)
        {
            return Execute("UPDATE [AppDimension] SET [Available] = 0 WHERE [Name] = @name", new Dictionary<string, object> { { "name", name } });
        }

        /// <summary>
        /// Marks the app dimension changed now.
        /// </summary>
        public int UpdateAppDimension(long id)
        {
            return Execute("UPDATE [AppDimension] SET [LastUpdatedOn] = @now WHERE [Id] = @id", new Dictionary<string, object> { { "now", DateTime.Now }, { "id", id } });
        }

        private const string FieldColumns = @"[Id], [AppDimensionId], [FieldName], [FieldDescription], [FieldOrder], [FieldType], [Available], [PrimaryKey], [ViewableInUI], [Editable], [Sortable],
                                              [AllowEmptyOrNullValue], [AllowDuplicates], [UpdateFilters], [Computed], [ComputeSQL], [ComputeSQLExt], [DefaultValue], [FetchSQL], [LastUpdatedOn]";

        /// <summary>
        /// The fields of the app dimension, in their order.
        /// </summary>
        public List<DTO_AppDimensionField> GetAppDimensionFields(Guid guid)
        {
            return Query<DTO_AppDimensionField>("SELECT " + FieldColumns + @" FROM [AppDimensionField]
                                                 WHERE [AppDimensionId] = (SELECT [Id] FROM [AppDimension] WHERE [Guid] = @guid) ORDER BY [FieldOrder], [Id]",
                new Dictionary<string, object> { { "guid", guid.ToString() } });
        }

        public DTO_AppDimensionField GetAppDimensionField(long id)
        {
            return Query<DTO_AppDimensionField>("SELECT " + FieldColumns + " FROM [AppDimensionField] WHERE [Id] = @id", new Dictionary<string, object> { { "id", id } }).FirstOrDefault();
        }

        /// <summary>
        /// The distinct values of a column of the dimension's table (Id and Value).
        /// </summary>
        public DataSet GetAppDimensionFieldPulldownValues(string tableName, string fieldName)
        {
            return Query("SELECT DISTINCT [" + fieldName + "] AS Id, [" + fieldName + "] AS Value FROM [" + tableName + "] ORDER BY [" + fieldName + "]");
        }

        /// <summary>
        /// Whether another row (not the one given) of the dimension's table holds the value in the column.
        /// </summary>
        public bool IsAppDimensionFieldValueExists(string tableName, string fieldName, string value, string key, int rowId)
        {
            return Query<int>("SELECT COUNT(*) FROM [" + tableName + "] WHERE [" + fieldName + "] = @value AND [" + key + "] <> @rowId",
                new Dictionary<string, object> { { "value", value }, { "rowId", rowId } }).First() > 0;
        }

        /// <summary>
        /// A page of the dimension's rows (its filter, its sort or the key's order) and how many rows there are.
        /// </summary>
        public Tuple<DataSet, int> GetAppDimensionRows(DTO_AppDimension dimension, string key, int pageNumber, int pageSize)
        {
            return Page(dimension.TableName, string.IsNullOrEmpty(dimension.FilterSQL) ? "1 = 1" : dimension.FilterSQL,
                string.IsNullOrEmpty(dimension.SortBySQL) ? "[" + key + "]" : dimension.SortBySQL, null, pageNumber, pageSize);
        }

        /// <summary>
        /// A page of the dimension's rows whose shown fields hold the search text, sorted by the field given (or as the dimension sorts), and how many there are.
        /// </summary>
        public Tuple<DataSet, int> GetAppDimensionRowsByFilter(DTO_AppDimension dimension, string tableName, List<DDTO_AppDimensionField> fields, string key, string filterSQL,
            string searchText, string sortDir, string sortField, int displayRows, int pageNumber, int pageSize)
        {
            string where = string.IsNullOrEmpty(filterSQL) ? "1 = 1" : filterSQL;
            if (!string.IsNullOrEmpty(searchText) && fields.Count > 0)
                where = "(" + where + ") AND (" + string.Join(" OR ", fields.Where(f => !f.Computed).Select(f => "[" + f.Name + "] LIKE @search").DefaultIfEmpty("1 = 1")) + ")";
            string orderBy = !string.IsNullOrEmpty(sortField) ? "[" + sortField.Replace("]", "]]") + "] " + (sortDir == "desc" ? "DESC" : "ASC")
                : string.IsNullOrEmpty(dimension.SortBySQL) ? "[" + key + "]" : dimension.SortBySQL;
            return Page(tableName, where, orderBy, "%" + searchText + "%", pageNumber, displayRows > 0 ? displayRows : pageSize);
        }

        private static Tuple<DataSet, int> Page(string tableName, string where, string orderBy, string search, int pageNumber, int pageSize)
        {
            var parameters = new Dictionary<string, object> { { "search", search }, { "skip", Math.Max(pageNumber - 1, 0) * pageSize }, { "take", pageSize } };
            DataSet rows = Query("SELECT * FROM [" + tableName + "] WHERE " + where + " ORDER BY " + orderBy + " OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY", parameters);
            int count = Query<int>("SELECT COUNT(*) FROM [" + tableName + "] WHERE " + where, parameters).First();
            return Tuple.Create(rows, count);
        }

        public DataSet GetAppDimensionRow(string tableName, int rowId, string key)
        {
            return Query("SELECT * FROM [" + tableName + "] WHERE [" + key + "] = @rowId", new Dictionary<string, object> { { "rowId", rowId } });
        }

        /// <summary>
        /// A row's value of the column before it is edited, as text.
        /// </summary>
        public string GetAppDimOldValue(string tableName, string fieldName, int rowId, string key)
        {
            return Helper.GetDataRowFieldValue(Helper.GetDataSetRows(Query("SELECT [" + fieldName + "] FROM [" + tableName + "] WHERE [" + key + "] = @rowId",
                new Dictionary<string, object> { { "rowId", rowId } })).Cast<DataRow>().FirstOrDefault(), fieldName);
        }

        /// <summary>
        /// Runs a field's fetch SQL; its first value.
        /// </summary>
        public object fetchFieldBySQL(string fetchSQL)
        {
            DataRow row = Helper.GetDataSetRows(Query(fetchSQL)).Cast<DataRow>().FirstOrDefault();
            return row == null || row[0] == DBNull.Value ? null : row[0];
        }

        /// <summary>
        /// Writes a new row of the dimension's table from the fields' values (a computed field's SQL, when it has one); the rows written.
        /// </summary>
        public int AddAppDimensionRow(string tableName, List<DDTO_AppDimensionField> fields, string key, DTO_User userContext)
        {
            var parameters = new Dictionary<string, object>();
            List<string> values = fields.Select((field, i) => FieldValue(field, "v" + i, parameters)).ToList();
            return Execute("INSERT INTO [" + tableName + "] (" + string.Join(", ", fields.Select(f => "[" + f.Name + "]")) + ") VALUES (" + string.Join(", ", values) + ")", parameters);
        }

        /// <summary>
        /// Writes the fields' values to the row; the rows written.
        /// </summary>
        public int EditAppDimensionRow(string tableName, int rowId, List<DDTO_AppDimensionField> fields, string key, DTO_User userContext)
        {
            var parameters = new Dictionary<string, object> { { "rowId", rowId } };
            List<string> sets = fields.Select((field, i) => "[" + field.Name + "] = " + FieldValue(field, "v" + i, parameters)).ToList();
            return Execute("UPDATE [" + tableName + "] SET " + string.Join(", ", sets) + " WHERE [" + key + "] = @rowId", parameters);
        }

        private static string FieldValue(DDTO_AppDimensionField field, string name, Dictionary<string, object> parameters)
        {
            if (field.Computed && !string.IsNullOrEmpty(field.ComputedValue))
                return field.ComputedValue;
            object value = field.Value;
            if (string.IsNullOrEmpty(field.Value))
                value = null;
            else if (field.DataType == DbType.Boolean)
                value = Helper.ConvertToBool(field.Value);
            else if (field.DataType == DbType.Int32)
                value = Helper.ConvertToInt32(field.Value);
            else if (field.DataType == DbType.Decimal)
                value = Convert.ToDecimal(field.Value, System.Globalization.CultureInfo.InvariantCulture);
            parameters[name] = value;
            return "@" + name;
        }

        /// <summary>
        /// Where visual units' filters on the table's field show its old value as a whole value (the text, or a value in
        /// its brackets between "; " or "__"), shows its new value; the filters changed.
        /// </summary>
        public int UpdateVUDetail_Filter_DimensionUpdate(string tableName, int rowId, DDTO_AppDimensionField field, string key)
        {
            if (string.IsNullOrEmpty(field.OldValue))
                return 0;
            Regex oldValue = new Regex(@"(?<=^|\[|; |__)" + Regex.Escape(field.OldValue) + @"(?=$|\]|; |__)");
            DataTable filters = Query(@"SELECT [Id], [FilterDisplayText] FROM [VisualUnitDetail] WHERE [MetaDataId] IN
                                        (SELECT [FieldKey] FROM [MetaDataField] WHERE [TableName] = @tableName AND [ColumnName] = @columnName)",
                new Dictionary<string, object> { { "tableName", tableName }, { "columnName", field.Name } }).Tables[0];
            int changed = 0;
            foreach (DataRow filter in filters.Rows)
            {
                string text = Helper.ConvertToString(filter["FilterDisplayText"]);
                string newText = oldValue.Replace(text, match => field.Value ?? string.Empty);
                if (newText != text)
                    changed += Execute("UPDATE [VisualUnitDetail] SET [FilterDisplayText] = @text WHERE [Id] = @id",
                        new Dictionary<string, object> { { "text", newText }, { "id", filter["Id"] } });
            }
            return changed;
        }

        /// <summary>
        /// Records the app dimension (by its guid) with its fields, unless it is there already; its id.
        /// </summary>
        public static int CreateAppDimension(DTO_AppDimension dimension)
        {
            int? id = Query<int?>("SELECT [Id] FROM [AppDimension] WHERE [Guid] = @guid", new Dictionary<string, object> { { "guid", dimension.Guid } }).FirstOrDefault();
            if (id.HasValue)
                return id.Value;
            int dimensionId = ExecuteAndReturnIdentity(@"INSERT INTO [AppDimension] ([Guid], [Name], [Description], [TableName], [FilterSQL], [SortBySQL], [Available], [AccessType], [DisplayRows], [LastUpdatedOn])
                                                        VALUES (@guid, @name, @description, @tableName, @filterSQL, @sortBySQL, @available, @accessType, @displayRows, @now)",
                new Dictionary<string, object>
                {
                    { "guid", dimension.Guid }, { "name", dimension.Name }, { "description", dimension.Description }, { "tableName", dimension.TableName },
                    { "filterSQL", dimension.FilterSQL }, { "sortBySQL", dimension.SortBySQL }, { "available", dimension.Available },
                    { "accessType", dimension.AccessType }, { "displayRows", dimension.DisplayRows }, { "now", DateTime.Now }
                });
            foreach (DTO_AppDimensionField field in dimension.AppDimensionFields ?? new List<DTO_AppDimensionField>())
            {
                Execute(@"INSERT INTO [AppDimensionField] ([AppDimensionId], [FieldName], [FieldDescription], [FieldOrder], [FieldType], [Available], [PrimaryKey], [ViewableInUI], [Editable], [Sortable],
                                                           [AllowEmptyOrNullValue], [AllowDuplicates], [UpdateFilters], [Computed], [ComputeSQL], [ComputeSQLExt], [DefaultValue], [FetchSQL], [LastUpdatedOn])
                          VALUES (@dimensionId, @fieldName, @fieldDescription, @fieldOrder, @fieldType, @available, @primaryKey, @viewableInUI, @editable, @sortable,
                                  @allowEmpty, @allowDuplicates, @updateFilters, @computed, @computeSQL, @computeSQLExt, @defaultValue, @fetchSQL, @now)",
                    new Dictionary<string, object>
                    {
                        { "dimensionId", dimensionId }, { "fieldName", field.FieldName }, { "fieldDescription", field.FieldDescription }, { "fieldOrder", field.FieldOrder },
                        { "fieldType", field.FieldType.ToString() }, { "available", field.Available ?? "Y" }, { "primaryKey", field.PrimaryKey ?? "N" },
                        { "viewableInUI", field.ViewableInUI ?? "Y" }, { "editable", field.Editable ?? "Y" }, { "sortable", field.Sortable ?? "N" },
                        { "allowEmpty", field.AllowEmptyOrNullValue ?? "Y" }, { "allowDuplicates", field.AllowDuplicates ?? "Y" }, { "updateFilters", field.UpdateFilters ?? "N" },
                        { "computed", field.Computed ?? "N" }, { "computeSQL", field.ComputeSQL }, { "computeSQLExt", field.ComputeSQLExt },
                        { "defaultValue", field.DefaultValue }, { "fetchSQL", field.FetchSQL }, { "now", DateTime.Now }
                    });
            }
            return dimensionId;
        }
    }
}
