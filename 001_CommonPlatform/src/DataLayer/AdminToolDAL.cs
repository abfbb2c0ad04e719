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
    /// Admin tools (AdminTools): stored procedures that administrators run from the screen, with the parameters that SQL Server
    /// lists for each (INFORMATION_SCHEMA.PARAMETERS).
    /// </summary>
    public class AdminToolDAL : BaseDAL
    {
        private const string ToolColumns = "[Id], [Guid], [ToolSPName], [ToolDescription], [AccessType], [DiscoverHelpText], [DisplayName]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("AdminTools", @"CREATE TABLE [AdminTools] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Guid] NVARCHAR(64) NOT NULL,
                [ToolSPName] NVARCHAR(256) NOT NULL,
                [ToolDescription] NVARCHAR(MAX) NULL,
                [AccessType] INT NOT NULL DEFAULT (1),
                [DiscoverHelpText] NVARCHAR(MAX) NULL,
                [DisplayName] NVARCHAR(256) NULL)");
        }

        public List<DTO_AdminTool> GetAllAdminTools(DTO_User userContext)
        {
            return Query<DTO_AdminTool>("SELECT " + ToolColumns + " FROM [AdminTools] ORDER BY [DisplayName], [ToolSPName]");
        }

        /// <summary>
        /// The tool with its procedure's parameters, in order; null when there is none.
        /// </summary>
        public DTO_AdminTool GetAdminToolByGuid(Guid guid, DTO_User userContext)
        {
            DTO_AdminTool tool = Query<DTO_AdminTool>("SELECT " + ToolColumns + " FROM [AdminTools] WHERE [Guid] = @guid", new Dictionary<string, object> { { "guid", guid.ToString() } }).FirstOrDefault();
            if (tool != null)
                tool.ParamList = Query("SELECT PARAMETER_NAME, DATA_TYPE, ORDINAL_POSITION FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_NAME = @procedure AND PARAMETER_MODE = 'IN' ORDER BY ORDINAL_POSITION",
                    new Dictionary<string, object> { { "procedure", tool.ToolSPName } }).Tables[0].Rows.Cast<DataRow>()
                    .Select(row => new DTO_AdminToolParam { Name = (string)row["PARAMETER_NAME"], Position = Convert.ToInt32(row["ORDINAL_POSITION"]), DataType = ToDbType((string)row["DATA_TYPE"]) }).ToList();
            return tool;
        }

        private static DbType ToDbType(string sqlType)
        {
            switch (sqlType.ToLowerInvariant())
            {
                case "bit": return DbType.Boolean;
                case "int": case "smallint": case "tinyint": return DbType.Int32;
                case "bigint": return DbType.Int64;
                case "decimal": case "numeric": case "money": return DbType.Decimal;
                case "float": case "real": return DbType.Double;
                case "date": case "datetime": case "datetime2": case "smalldatetime": return DbType.DateTime;
                default: return DbType.String;
            }
        }

        /// <summary>
        /// Runs the tool's procedure with the parameters' values (null where asked); its result sets.
        /// </summary>
        public DataSet RunAdminProcedure(string procedure, List<DTO_AdminToolParam> parameters)
        {
            var values = parameters.ToDictionary(p => "p" + p.Position, p => p.IsNull || p.Value == null ? null : p.DataType == DbType.Boolean ? p.Value == "1" : (object)p.Value);
            return Query("EXEC [" + procedure + "] " + string.Join(", ", parameters.Select(p => p.Name + " = @p" + p.Position)), values);
        }
    }
}
