using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// App dimensions: reference-data tables that administrators edit on screen (AppDimension), with their columns (AppDimensionField).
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
