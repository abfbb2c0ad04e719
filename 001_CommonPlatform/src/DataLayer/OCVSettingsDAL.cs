using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Object context viewers (OCVSettings, which MetaDataDAL creates): the stored procedure that fetches an object,
    /// its parameters, and the privileges that may open it.
    /// </summary>
    public class OCVSettingsDAL : BaseDAL
    {
        private const string OCVColumns = "[Id], [Name], [Description], [StoredProcedure], [AllowedPrivileges], [StoredProcParams], [IsSearchable], [ValidationMessage], [Hint], [Label], [Pattern]";

        public static DTO_OCVSettings GetOCVSettingFromId(int ocvId)
        {
            return Query<DTO_OCVSettings>("SELECT " + OCVColumns + " FROM [OCVSettings] WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", ocvId } }).FirstOrDefault();
        }

        /// <summary>
        /// The id of the viewer with the name; -1 when there is none.
        /// </summary>
        public static int GetOCVSetting(string name)
        {
            return Query<int?>("SELECT [Id] FROM [OCVSettings] WHERE [Name] = @name", new Dictionary<string, object> { { "name", name } }).FirstOrDefault() ?? -1;
        }

        /// <summary>
        /// The viewers, or only those that users can search with.
        /// </summary>
        public static List<DTO_OCVSettings> GetAllOCVSettings(bool searchables)
        {
            return Query<DTO_OCVSettings>("SELECT " + OCVColumns + " FROM [OCVSettings] WHERE (@searchables = 0 OR [IsSearchable] = 1) ORDER BY [MenuDisplayOrder], [Name]",
                new Dictionary<string, object> { { "searchables", searchables } });
        }

        /// <summary>
        /// The drill-through columns that name a procedure to fetch the object behind their values.
        /// </summary>
        public static List<DTO_DataMetadataDrillThruColumn> GetMDSColumns()
        {
            return Query<DTO_DataMetadataDrillThruColumn>(@"SELECT [Id], [storedProcedureToFetchTargetObject], [AllowedPrivileges], [fk_ocvid] FROM [MetaDataDrillThruSetColumn]
                                                            WHERE [DeletedOn] IS NULL AND [storedProcedureToFetchTargetObject] IS NOT NULL");
        }

        /// <summary>
        /// A viewer named after the procedure that it runs; its id.
        /// </summary>
        public static int InsertOCV(string storedProcedure, string allowedPrivileges)
        {
            return InsertOCV(new DTO_OCVSettings { Name = storedProcedure, StoredProcedure = storedProcedure, AllowedPrivileges = allowedPrivileges });
        }

        /// <summary>
        /// Records a viewer unless one of that name exists; its id.
        /// </summary>
        public static int InsertOCV(DTO_OCVSettings ocv)
        {
            int existing = GetOCVSetting(ocv.Name);
            if (existing > 0)
                return existing;
            return ExecuteAndReturnIdentity(@"INSERT INTO [OCVSettings] ([Name], [Description], [StoredProcedure], [AllowedPrivileges], [StoredProcParams], [IsSearchable], [ValidationMessage], [Hint], [Label], [Pattern])
                                              VALUES (@name, @description, @storedProcedure, @allowedPrivileges, @storedProcParams, @isSearchable, @validationMessage, @hint, @label, @pattern)",
                new Dictionary<string, object>
                {
                    { "name", ocv.Name }, { "description", ocv.Description }, { "storedProcedure", ocv.StoredProcedure }, { "allowedPrivileges", ocv.AllowedPrivileges },
                    { "storedProcParams", ocv.StoredProcParams }, { "isSearchable", ocv.IsSearchable }, { "validationMessage", ocv.ValidationMessage },
                    { "hint", ocv.Hint }, { "label", ocv.Label }, { "pattern", ocv.Pattern }
                });
        }
    }
}
