/*
 * A request carrying a user's role, group, provider and organisation details, permission flags, a
 * comment, a new status and a list of attributes, with a boolean result type alongside. Each
 * attribute holds a metadata id, a list of integer key values and two flags.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;


namespace ValtaTo.PresentationLayer
{
    // request data for save user to DB
    public class ApiDTO_UserAccountReq : ApiDTO
    {
        public int userId { get; set; }

        public int roleId { get; set; }

        public int groupId { get; set; }

        public string nationalProviderID { get; set; }

        public int providerId { get; set; }

        public string organizationName { get; set; }

        public bool makePowerUser { get; set; }

        public bool allowDataExport { get; set; }

        public bool allowPatientLookup { get; set; }

        public bool allowDataFix { get; set; }

        public bool allowUserNote { get; set; }

        public bool allowActivePanel { get; set; }

        public string comment { get; set; }

        public int userNewStatus { get; set; }

        public List<UserAttribute> attributes { get; set; }


        /// <summary>
        /// Ids default to -1, text to empty and attributes to an empty list. allowDataFix,
        /// allowUserNote, allowActivePanel and userNewStatus are not set here, but as value types
        /// they still start at false or 0.
        /// </summary>
        public ApiDTO_UserAccountReq()
        {
            userId = -1;

            roleId = -1;

            groupId = -1;

            nationalProviderID = string.Empty;

            providerId = -1;

            organizationName = string.Empty;

            makePowerUser = false;

            comment = string.Empty;

            attributes = new List<UserAttribute>();

            allowDataExport = false;

            allowPatientLookup = false;
        }
    }

    public class UserAttribute : ApiDTO
    {
        public int metaDataId { get; set; }

        /// <summary>
        /// The constructor creates this list empty, so values can be added without a null check.
        /// </summary>
        public List<int> KeyValues { get; set; }

        public bool managerAttribute { get; set; }//IsManagerLevelAttribute

        public bool showInUserSettings { get; set; }

        public UserAttribute()
        {
            metaDataId = -1;
            KeyValues = new List<int>();
            managerAttribute = false;
            showInUserSettings = false;
        }
    }

    public class ApiDTO_UserAccount : ApiDTO_Bool
    {
        public ApiDTO_UserAccount() : base() { }
    }
}
