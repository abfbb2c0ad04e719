/*
 * Defines the account payloads for the signed-in user: the main profile object with its
 * attributes, privileges, roles, personalization, proxy state and visual unit settings, plus
 * request bodies for general settings, password change and email notification choices. The profile
 * constructor fills every nested object and list, so a freshly built instance serializes without
 * nulls in those members. User attributes are mapped from DTO_UserAttribute, with the first
 * display text lifted into a top-level field.
 */
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class AccountApiDTO_ME : ValtaTo.CommonPlatform.ApiDTO
    {
        public int id { get; set; }
        public AccountApiDTO_AccountInfo AccountInfo { get; set; }
        public List<AccountApiDTO_UserAttributes> UserAttributes { get; set; }

        public List<string> privileges { get; set; }
        public string type { get; set; }
        public List<string> roles { get; set; }
        public int NotificationCount { get; set; }
        public bool showHelpExpanded { get; set; }
        public int currentDashboardId { get; set; }
        public string engineversion { get; set; }
        public int typeNumber { get; set; }

        public AccountAPI_PersonalizationInfo personalizationInfo { get; set; }
        public AccountAPI_ProxyInformation proxyInfo { get; set; }

        public bool ForceUserToChangePassword { get; set; }

        public string UserFavWorkspace { get; set; }

        public Utilities.Helper.UserType userTypeNum { get; set; }

        public Utilities.Helper.DisplayMode DisplayMode { get; set; }

        public bool DeveloperMode { get; set; }

        public bool ReleasePopupShown { get; set; }

        public List<AccountAPIDTO_VisualUnitConfiguration> vuConfiguration { get; set; }

        public int providerId { get; set; }
        /// <summary>
        /// id, currentDashboardId, typeNumber and providerId start at -1; UserFavWorkspace starts
        /// as "home", DisplayMode as Dashboard, and userTypeNum as the enum value 0, which C#
        /// accepts from the literal 0 without a cast.
        /// </summary>
        public AccountApiDTO_ME()
        {
            id = -1;
            AccountInfo = new AccountApiDTO_AccountInfo();
            UserAttributes = new List<AccountApiDTO_UserAttributes>();
            type = string.Empty;
            NotificationCount = 0;
            showHelpExpanded = false;
            currentDashboardId = -1;
            engineversion = string.Empty;
            typeNumber = -1;
            personalizationInfo = new AccountAPI_PersonalizationInfo();
            proxyInfo = new AccountAPI_ProxyInformation();
            ForceUserToChangePassword = false;
            UserFavWorkspace = "home";
            userTypeNum = 0;
            privileges = new List<string>();
            roles = new List<string>();
            DisplayMode = Utilities.Helper.DisplayMode.Dashboard;
            vuConfiguration = new List<AccountAPIDTO_VisualUnitConfiguration>();
            providerId = -1;
            DeveloperMode = false;
            ReleasePopupShown = false;
        }
        

    }
    public class AccountApiDTO_UserAttributes : ValtaTo.CommonPlatform.ApiDTO
    {
        public int MetaDataId { get; set; }
        public string FieldName { get; set; }
        public string DisplayText { get; set; }
        public List<int> KeyValues { get; set; }
        public List<DTO_FilterValue> displaytextandkeyset { get; set; }
        /// <summary>
        /// Sets nothing, so both lists and both strings start null.
        /// </summary>
        public AccountApiDTO_UserAttributes() { }
        /// <summary>
        /// KeyValues and displaytextandkeyset are assigned by reference, so later edits to those
        /// lists show in both objects. DisplayText takes the first entry's text: with two entries
        /// it is entry 0's DisplayText, and with a null or empty list it is empty.
        /// </summary>
        public AccountApiDTO_UserAttributes(DTO_UserAttribute dTO_UserAttribute)
        {
            MetaDataId = dTO_UserAttribute.MetaDataId;
            FieldName = dTO_UserAttribute.FieldName;
            KeyValues = dTO_UserAttribute.KeyValues;
            DisplayText = (dTO_UserAttribute.displaytextandkeyset != null && dTO_UserAttribute.displaytextandkeyset.Count > 0) ? dTO_UserAttribute.displaytextandkeyset[0].DisplayText : string.Empty;
            displaytextandkeyset = dTO_UserAttribute.displaytextandkeyset;
        }
    }
    public class AccountApitDTO_GeneralSettings : ValtaTo.CommonPlatform.ApiDTO
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string OrganizationName { get; set; }
        public string NationalProviderID { get; set; }
        public bool? developerMode { get; set; }
        /// <summary>
        /// developerMode is a nullable bool that starts false rather than null.
        /// </summary>
        public AccountApitDTO_GeneralSettings()
        {
            firstName = string.Empty;
            lastName = string.Empty;
            OrganizationName = string.Empty;
            NationalProviderID = string.Empty;
            developerMode = false;
        }
    }

    public class AccountApitDTO_GeneralPassword : ValtaTo.CommonPlatform.ApiDTO
    {
        public string oldPassword { get; set; }
        public string newPassword { get; set; }
        public string ReenterPassword { get; set; }
        public bool ForceUserToChangePassword { get; set; }
        /// <summary>
        /// All three password strings start empty and ForceUserToChangePassword starts false; the
        /// same flag also appears on AccountApiDTO_ME.
        /// </summary>
        public AccountApitDTO_GeneralPassword()
        {
            oldPassword = string.Empty;
            newPassword = string.Empty;
            ReenterPassword = string.Empty;
            ForceUserToChangePassword = false;
        }
    }


    public class AccountApitDTO_Notifications : ValtaTo.CommonPlatform.ApiDTO
    {
        public bool emailSummaryReport { get; set; }
        public bool emailNewNotes { get; set; }
        public bool emailNewDictValues { get; set; }
        public bool emailListenerActivity { get; set; }
        /// <summary>
        /// Every email preference starts off.
        /// </summary>
        public AccountApitDTO_Notifications()
        {
            emailSummaryReport = false;
            emailNewNotes = false;
            emailNewDictValues = false;
            emailListenerActivity = false;
        }
    }

    /// <summary>
    /// Per-unit expanded state listed in AccountApiDTO_ME.vuConfiguration; unlike its neighbours it
    /// does not inherit ApiDTO.
    /// </summary>
    public class AccountAPIDTO_VisualUnitConfiguration
    {
        public int vuId { get; set; }
        public bool Expanded { get; set; }

    }

    public class AccountAPI_ProxyInformation : ValtaTo.CommonPlatform.ApiDTO
    {
        public bool isProxyMode { get; set; }

        public string proxyMessage { get; set; }

        public Utilities.Helper.ProxyRole proxyRole { get; set; }

        /// <summary>
        /// Only proxyMessage is set; isProxyMode stays false and proxyRole holds the enum's zero
        /// value.
        /// </summary>
        public AccountAPI_ProxyInformation()
        {
            proxyMessage = string.Empty;
        }
    }

}
