using Foundations.CommonPlatform.DataLayer;

namespace Foundations.Tests
{
    /// <summary>
    /// Visits to sites (North 10 + 20 minutes, South 5): the fact and dimension tables and their metadata, the field
    /// Minutes (700, a number) and Site (701, the name of the visit's site). Shared with the program tests.
    /// </summary>
    public static class VisitsData
    {
        public static void Insert()
        {
            BaseDAL.Execute("CREATE TABLE [fact_Visit] ([VisitId] INT PRIMARY KEY, [SiteId] INT, [Minutes] INT)");
            BaseDAL.Execute("CREATE TABLE [dim_Site] ([Id] INT PRIMARY KEY, [Name] NVARCHAR(64))");
            BaseDAL.Execute("INSERT INTO [dim_Site] VALUES (1, 'North'), (2, 'South')");
            BaseDAL.Execute("INSERT INTO [fact_Visit] VALUES (1, 1, 10), (2, 1, 20), (3, 2, 5)");
            BaseDAL.Execute("INSERT INTO [MetaDataTable] ([TableName], [PrimaryKeyName], [AliasName], [TableType]) VALUES ('fact_Visit', 'VisitId', 'fv', 'Fact'), ('dim_Site', 'Id', 'ds', 'Dimension')");
            BaseDAL.Execute(@"INSERT INTO [MetaDataField] ([FieldKey], [ColumnName], [TableName], [FactTableName], [FactTableJoinKey], [FactGroupName])
                              VALUES (700, 'Minutes', 'fact_Visit', 'fact_Visit', 'VisitId', 'Visits'), (701, 'Name', 'dim_Site', 'fact_Visit', 'SiteId', 'Visits')");
            BaseDAL.Execute("INSERT INTO [MetaDataPaletteConfiguration] ([FieldKey], [CategoryName], [FieldName], [DataType]) VALUES (700, 'Visits', 'Minutes', 'Number'), (701, 'Visits', 'Site', 'String')");
            ValtaTo.DataLayer.SchemaInitDAL.UpdateMetaDataFKs();
        }
    }
}
