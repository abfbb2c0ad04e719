using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The privileges (FeatureSecurity): one row for each operation the platform knows, kept in memory once read.
    /// </summary>
    public class FeatureSecurityDAL : BaseDAL
    {
        public static Dictionary<HLOperation, DTO_FeatureSecurity> RuntimeSecurityList = new Dictionary<HLOperation, DTO_FeatureSecurity>();

        /// <summary>
        /// The privileges that the last Initialize added, being new to this database.
        /// </summary>
        public static List<DTO_FeatureSecurity> newSecCodes = new List<DTO_FeatureSecurity>();

        public static void Initialize(string moreinfo)
        {
            SchemaInitHelper.check_create_table("FeatureSecurity", @"CREATE TABLE [FeatureSecurity] (
                [SecEnum] INT NOT NULL PRIMARY KEY,
                [SecCode] NVARCHAR(128) NOT NULL,
                [SecDescription] NVARCHAR(256) NULL,
                [Restricted] BIT NOT NULL DEFAULT (0))");
            List<DTO_FeatureSecurity> stored = Query<DTO_FeatureSecurity>("SELECT [SecEnum], [SecCode], [SecDescription], [Restricted] FROM [FeatureSecurity]");
            List<DTO_FeatureSecurity> added = new List<DTO_FeatureSecurity>();
            foreach (HLOperation operation in Enum.GetValues<HLOperation>().Where(op => stored.All(s => s.SecEnum != op)))
            {
                DTO_FeatureSecurity privilege = new DTO_FeatureSecurity { SecEnum = operation, SecCode = operation.ToString(), SecDescription = operation.ToString().Replace('_', ' ') };
                Execute("INSERT INTO [FeatureSecurity] ([SecEnum], [SecCode], [SecDescription]) VALUES (@secEnum, @secCode, @secDescription)",
                    new Dictionary<string, object> { { "secEnum", (int)privilege.SecEnum }, { "secCode", privilege.SecCode }, { "secDescription", privilege.SecDescription } });
                added.Add(privilege);
            }
            newSecCodes = added;
            RuntimeSecurityList = stored.Concat(added).ToDictionary(privilege => privilege.SecEnum);
        }

        public static DTO_FeatureSecurity GetFeatureSecurityObject(HLOperation operation)
        {
            return RuntimeSecurityList.TryGetValue(operation, out DTO_FeatureSecurity privilege) ? privilege : null;
        }

        /// <summary>
        /// The privileges whose code or description holds the text; restricted ones only for a system administrator.
        /// </summary>
        public static List<DTO_FeatureSecurity> GetFilteredSecurities(string searchString, DTO_User userContext)
        {
            string search = searchString ?? string.Empty;
            bool sysAdmin = userContext != null && userContext.UserTypeNum == UserType.SYSADMIN;
            return RuntimeSecurityList.Values
                .Where(privilege => sysAdmin || !privilege.Restricted)
                .Where(privilege => privilege.SecCode.Contains(search, StringComparison.OrdinalIgnoreCase) || (privilege.SecDescription ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase))
                .OrderBy(privilege => privilege.SecCode)
                .ToList();
        }
    }
}
