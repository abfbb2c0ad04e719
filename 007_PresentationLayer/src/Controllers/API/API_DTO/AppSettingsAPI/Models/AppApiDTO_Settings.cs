/*
 * Declares the shapes of application settings sent to clients: one combined object, a public
 * subset and a protected subset. It also declares the nested SSO, AFHVU, sign-in help, PACS and
 * culture pieces they reference. Members shared by the three top-level classes are declared
 * separately in each rather than inherited, so adding or renaming a setting means editing every
 * class that carries it. Only the PACS class initializes anything; in the others every member
 * starts at its type default until a caller fills it.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    /// Carries the full settings set in one object. Most feature switches, such as
    /// EnableMetadataManager, are strings, while isSnapshotEnabled and SSOEnabled are bools, and
    /// nothing here says which string values mean enabled.
    /// </summary>
    public class AppApiDTO_Settings : ApiDTO
    {
        public string logo { get; set; }
        public bool isSnapshotEnabled { get; set; }
        public AppApiDTO_SSOConfiguration SSOConfiguration { get; set; }
        public string signInBanner { get; set; }
        public bool displayNTPSectionOfRegisterForm { get; set; }
        public List<ApiDTO_MinimalRole> availableRoles { get; set; }
        public List<ApiDTO_Location> availableLocations { get; set; }
        public List<string> carouselImages { get; set; }
        public AppApiDTO_AFHVUDetails afhvu { get; set; }
        public string defaultSelectPalette { get; set; }
        public string applicationName { get; set; }
        public List<string> enabledFeatures { get; set; }
        public int tokenExpirationInterval { get; set; }
        public string engineType { get; set; }
        public string kmiFrequency { get; set; }
        public AppApiDTO_SignInCustomHelpSection signInCustomHelpSection { get; set; }
        public string PostLoginBannerText { get; set; }
        public DTO_AppSetting firstToExpand { get; set; }
        public AppApiDTO_PACSConfiguration pacsConfiguration { get; set; }
        public string buildVersion { get; set; }
        public int formsLockTimeOut { get; set; }
        public string forcedTimezone { get; set; }
        public string CathpciModule { get; set; }
        public string EnableMetadataManager { get; set; }
        public string EnableFormsGen2 { get; set; }
        public string EnableDrillthruSetManager { get; set; }
        public string EnableSendNotification { get; set; }
        public bool SSOEnabled { get; set; }
        public AppApiDTO_Settings()
        {
        }
    }

    /// <summary>
    /// Subset that adds PublicEncryptionKey, PIVEnabled, PIVAppURL and cultureInfo, none of which
    /// AppApiDTO_Settings has. SSOEnabled appears both here and inside SSOConfiguration, and the
    /// two are set independently.
    /// </summary>
    public class AppApiDTO_PublicSettings : ApiDTO
    {
        public string logo { get; set; }
        public AppApiDTO_SSOConfiguration SSOConfiguration { get; set; }
        public string signInBanner { get; set; }
        public bool displayNTPSectionOfRegisterForm { get; set; }
        public List<ApiDTO_MinimalRole> availableRoles { get; set; }
        public List<ApiDTO_Location> availableLocations { get; set; }
        public string PostLoginBannerText { get; set; }
        public List<string> carouselImages { get; set; }
        public string applicationName { get; set; }
        public AppApiDTO_SignInCustomHelpSection signInCustomHelpSection { get; set; }
        public int tokenExpirationInterval { get; set; }
        public string PublicEncryptionKey { get; set; }
        public string buildVersion { get; set; }
        public bool SSOEnabled { get; set; }
        public bool PIVEnabled { get; set; }
        public string PIVAppURL { get; set; }
        public AppApiDTO_CultureInfo cultureInfo { get; set; }
        public AppApiDTO_PublicSettings()
        {
        }
    }

    /// <summary>
    /// Subset that adds FormsLastGeneratedTimeStamp, LocationMetadata and FoundationsGuideId, which
    /// AppApiDTO_Settings lacks; the timestamp is held as a string, so its format is whatever the
    /// code filling it writes.
    /// </summary>
    public class AppApiDTO_ProtectedSettings : ApiDTO
    {
        public bool isSnapshotEnabled { get; set; }
        public AppApiDTO_AFHVUDetails afhvu { get; set; }
        public string defaultSelectPalette { get; set; }
        public List<string> enabledFeatures { get; set; }
        public string engineType { get; set; }
        public string kmiFrequency { get; set; }
        public string PostLoginBannerText { get; set; }
        public DTO_AppSetting firstToExpand { get; set; }
        public AppApiDTO_PACSConfiguration pacsConfiguration { get; set; }
        public int formsLockTimeOut { get; set; }
        public string forcedTimezone { get; set; }
        public string CathpciModule { get; set; }
        public string EnableMetadataManager { get; set; }
        public string EnableFormsGen2 { get; set; }
        public string EnableDrillthruSetManager { get; set; }
        public string EnableSendNotification { get; set; }
        public string FormsLastGeneratedTimeStamp { get; set; }
        public string buildVersion { get; set; }
        public int LocationMetadata { get; set; }

        public int FoundationsGuideId { get; set; }

        public AppApiDTO_ProtectedSettings()
        {
        }
    }

    /// <summary>
    /// Issuer, client id, scope and response type are plain strings passed through without
    /// validation here; all start null.
    /// </summary>
    public class AppApiDTO_SSOConfiguration : ApiDTO
    {
        public bool SSOEnabled { get; set; }
        public string SSOIssuer { get; set; }
        public string SSOClientId { get; set; }
        public string SSOScope { get; set; }
        public string SSOResponseType { get; set; }

        public AppApiDTO_SSOConfiguration()
        {
        }
    }

    /// <summary>
    /// Groups four int ids and two strings used by the afhvu member of AppApiDTO_Settings and
    /// AppApiDTO_ProtectedSettings; all start at 0 or null.
    /// </summary>
    public class AppApiDTO_AFHVUDetails : ApiDTO
    {
        public int afhVUId { get; set; }
        public int afhVUDEId { get; set; }
        public int vuMdsId { get; set; }
        public int afhvudbId { get; set; }
        public string afhdbname { get; set; }
        public string afhdbguid { get; set; }

        public AppApiDTO_AFHVUDetails()
        {
        }
    }

    /// <summary>
    /// Header and two lines of custom sign-in help text; each starts null.
    /// </summary>
    public class AppApiDTO_SignInCustomHelpSection : ApiDTO
    {
        public string custom_help_header { get; set; }
        public string custom_help_line_1 { get; set; }
        public string custom_help_line_2 { get; set; }

        public AppApiDTO_SignInCustomHelpSection()
        {
        }
    }

    /// <summary>
    /// A type name plus a string-to-string map of further options. Both start empty rather than
    /// null, so callers can read the type and add entries without a null check.
    /// </summary>
    public class AppApiDTO_PACSConfiguration : ApiDTO
    {
        public string PACSType { get; set; }
        public Dictionary<string, string> PACSSpecificConfiguration { get; set; }
        public AppApiDTO_PACSConfiguration()
        {
            PACSType = "";
            PACSSpecificConfiguration = new Dictionary<string, string>();
        }
    }



}
