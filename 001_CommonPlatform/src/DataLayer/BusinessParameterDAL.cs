using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace Foundations.CommonPlatform.DataLayer
{
    /// <summary>
    /// Business parameters (BusinessParameters): named values, for a department or a user, that targets of visual
    /// units take instead of a fixed value, valid until a date. A deleted parameter keeps its row with DeletedOn set.
    /// </summary>
    public class BusinessParameterDAL : BaseDAL
    {
        private const string ParameterColumns = @"bp.[Id], bp.[Guid], bp.[Name], bp.[Description], bp.[DataType], bp.[BPValue], bp.[Scope], bp.[Scope] AS _Scope, bp.[SourceId],
                                                  bp.[ForDepartmentId], bp.[ForUserId], bp.[ValidUntil], bp.[IsSecured], bp.[CreatedOn], bp.[LastUpdatedOn], u.[FirstName], u.[LastName],
                                                  CASE bp.[Scope] WHEN 2 THEN su.[DisplayName] ELSE bp.[SourceName] END AS SourceName, bp.[DataType] AS _DataType,
                                                  su.[DisplayName] AS UserFullName, bp.[SourceName] AS DepartmentName,
                                                  CASE bp.[Scope] WHEN 1 THEN 'Department' WHEN 2 THEN 'User' ELSE 'Unknown' END AS ScopeName";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("BusinessParameters", @"CREATE TABLE [BusinessParameters] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Guid] NVARCHAR(64) NOT NULL,
                [Name] NVARCHAR(128) NOT NULL,
                [Description] NVARCHAR(512) NULL,
                [DataType] INT NOT NULL,
                [BPValue] NVARCHAR(256) NULL,
                [Scope] INT NOT NULL DEFAULT (0),
                [SourceId] INT NOT NULL DEFAULT (-1),
                [SourceName] NVARCHAR(256) NULL,
                [ForDepartmentId] INT NULL,
                [ForUserId] INT NULL,
                [ValidUntil] DATETIME NULL,
                [IsSecured] BIT NOT NULL DEFAULT (0),
                [CreatedBy] INT NOT NULL,
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL,
                [DeletedOn] DATETIME NULL)");
        }

        public List<DTO_BusinessParameter> GetBusinessParameterById(int id)
        {
            return Select("bp.[Id] = @id", new Dictionary<string, object> { { "id", id } });
        }

        public List<DTO_BusinessParameter> GetAllBusinessParameters()
        {
            return Select("1 = 1", new Dictionary<string, object>());
        }

        public static List<DTO_BusinessParameter> GetBusinessParameterByGuid(string guid)
        {
            return Select("bp.[Guid] = @guid", new Dictionary<string, object> { { "guid", guid ?? string.Empty } });
        }

        /// <summary>
        /// The parameters a user may use: everyone's (no scope), the user's own, and those of departments.
        /// </summary>
        public static List<DTO_BusinessParameter> GetBusinessParameters(int userId)
        {
            return Select("(bp.[Scope] <> 2 OR bp.[SourceId] = @userId OR bp.[CreatedBy] = @userId)", new Dictionary<string, object> { { "userId", userId } });
        }

        public static string AddBusinessParameter(DTO_BusinessParameter parameter, int userId)
        {
            parameter.Guid = Guid.NewGuid().ToString();
            Execute(@"INSERT INTO [BusinessParameters] ([Guid], [Name], [Description], [DataType], [BPValue], [Scope], [SourceId], [SourceName], [ForDepartmentId], [ForUserId],
                                                       [ValidUntil], [IsSecured], [CreatedBy], [CreatedOn], [LastUpdatedOn])
                      VALUES (@guid, @name, @description, @dataType, @bpValue, @scope, @sourceId, @sourceName, @forDepartmentId, @forUserId, @validUntil, @isSecured, @userId, @now, @now)",
                Parameters(parameter, userId));
            return parameter.Guid;
        }

        public static int UpdateBusinessParameter(DTO_BusinessParameter parameter, int userId)
        {
            return Execute(@"UPDATE [BusinessParameters] SET [Name] = @name, [Description] = @description, [DataType] = @dataType, [BPValue] = @bpValue, [Scope] = @scope,
                                 [SourceId] = @sourceId, [SourceName] = @sourceName, [ForDepartmentId] = @forDepartmentId, [ForUserId] = @forUserId, [ValidUntil] = @validUntil,
                                 [IsSecured] = @isSecured, [LastUpdatedOn] = @now
                             WHERE [Guid] = @guid AND [DeletedOn] IS NULL",
                Parameters(parameter, userId));
        }

        public static int DeleteBusinessParameter(string guid)
        {
            return Execute("UPDATE [BusinessParameters] SET [DeletedOn] = @now WHERE [Guid] = @guid AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "guid", guid }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// The value of a parameter as its type reads it (a number as a whole number, without %, $ or separators);
        /// "-1" when it has no value or is no longer valid.
        /// </summary>
        public static string ConvertBPValue(DTO_BusinessParameter parameter)
        {
            if (parameter == null || string.IsNullOrWhiteSpace(parameter.BPValue) || (parameter.ValidUntil.HasValue && parameter.ValidUntil.Value.Date < DateTime.Today))
                return "-1";
            switch (parameter.DataType)
            {
                case HLDataType.Number:
                case HLDataType.Count:
                case HLDataType.Decimal:
                case HLDataType.Money:
                case HLDataType.Percentage:
                case HLDataType.Rate:
                    string number = parameter.BPValue.Replace("%", "").Replace("$", "").Replace(",", "").Trim();
                    return double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                        ? Math.Round(value, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture) : "-1";
                default:
                    return parameter.BPValue.Trim();
            }
        }

        private static List<DTO_BusinessParameter> Select(string where, Dictionary<string, object> parameters)
        {
            string usedIn = SchemaInitHelper.check_table_exist("Target")
                ? "(SELECT COUNT(*) FROM [Target] t WHERE t.[TargetInputType] = 1 AND t.[TargetValue] = bp.[Id])" : "0";
            return Query<DTO_BusinessParameter>("SELECT " + ParameterColumns + ", " + usedIn + @" AS UsedIn
                                                 FROM [BusinessParameters] bp LEFT JOIN [Users] u ON u.[Id] = bp.[CreatedBy] LEFT JOIN [Users] su ON su.[Id] = bp.[SourceId]
                                                 WHERE bp.[DeletedOn] IS NULL AND " + where + " ORDER BY bp.[Name]", parameters);
        }

        private static Dictionary<string, object> Parameters(DTO_BusinessParameter parameter, int userId)
        {
            return new Dictionary<string, object>
            {
                { "guid", parameter.Guid }, { "name", parameter.Name }, { "description", parameter.Description }, { "dataType", (int)parameter.DataType },
                { "bpValue", parameter.BPValue }, { "scope", parameter._Scope }, { "sourceId", parameter.SourceId }, { "sourceName", parameter.SourceName },
                { "forDepartmentId", parameter.ForDepartmentId }, { "forUserId", parameter.ForUserId }, { "validUntil", parameter.ValidUntil },
                { "isSecured", parameter.IsSecured }, { "userId", userId }, { "now", DateTime.Now }
            };
        }
    }
}
