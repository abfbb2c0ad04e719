/*
 * Serves the v3 App endpoints that give clients their application configuration: a combined
 * settings call, a public settings call for pages before sign-in, and a protected one for
 * signed-in users, plus small endpoints for string encryption, the patient-timeline flag and
 * release notes. Nearly every value is read from AppSettingBL by key with a string default, then
 * cast to the type the DTO field needs. Settings and ProtectedSettings repeat two steps: they pick
 * a PACS configuration from the first property of a JSON setting, and they resolve the AFH visual
 * unit details. When those details cannot be found, they raise a critical email, throttled through
 * a timestamp that both methods share. PublicSettings, ProtectedSettings and GetReleaseNotes read
 * the build and release details from release.json on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.ServiceLayer;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;



namespace ValtaTo.API.V3
{
    /// <summary>
    /// Attribute routing places every action under API/v3/App, and ApiController turns on the
    /// framework's API behaviours, such as inferring where parameters bind from.
    /// </summary>
    [ApiController]
    [Route("API/v3/App")]

    public class AppController : ControllerBase
    {
        /// <summary>
        /// Handles OPTIONS requests for the Settings route. OptionsHeaderProvider writes the
        /// headers straight onto HttpContext's response, so the EmptyResult only has to finish the
        /// request with no body.
        /// </summary>
        [HttpOptions("Settings")]
        public IActionResult SettingsOption()
        {           
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Combined payload that still carries every field that was later split into
        /// Settings/Public and Settings/Protected. The DTO's Warning field repeats the Obsolete
        /// text so that clients see the notice inside the response itself.
        /// </summary>
        [HttpGet("Settings")]
        [Obsolete("This version will be deprecated by Oct 2023. Please see Settings/Public and Settings/Protected for splitting this API.")]
        public AppApiDTO_Settings Settings()
        {
            // A request without an auth token still gets the full settings; the user is looked up
            // only when a token is present.
            string token = ControllerHelperUtils.extractAuthTokenFromHeader(Request);
            DTO_User? user = token == null ? null : new ServiceClient(AuthType.AuthTokenHTTPHeader, token).currentuser();
            // PACS Configuration is stored as a JSON object string. With the "{}" default the
            // object has no properties, so firstProperty is null and pacsConfiguration goes out as
            // null.
            JObject settings = JObject.Parse((string)AppSettingBL.GetAppSettingValue("PACS Configuration", "{}"));
            AppApiDTO_PACSConfiguration? PacsConfiguration = null;
            // Only the first property counts and any later ones are ignored. Example: a setting of
            // {"Abc":{"url":"u"}} yields PACSType "Abc".
            var firstProperty = settings.Properties().FirstOrDefault()?.Name?.ToString();
            if (firstProperty != null)
            {
                PacsConfiguration = new AppApiDTO_PACSConfiguration();
                PacsConfiguration.PACSType = firstProperty;
                // Matching uses ToLower, so the key's case does not matter, while PACSType keeps
                // the spelling stored in the setting.
                switch (firstProperty.ToLower())
                {
                    case "intelerad":
                        // For this type only the nested url value is kept, under the key baseURL.
                        // If url is absent, the null-conditional makes baseURL null rather than
                        // throwing.
                        PacsConfiguration.PACSSpecificConfiguration["baseURL"] = ((JObject)settings.GetValue(firstProperty)).GetValue("url")?.ToString();
                        break;
                    case "isite":
                        // The whole property object is converted, so every key it holds reaches
                        // the client as a string pair, replacing the dictionary the DTO started
                        // with.
                        PacsConfiguration.PACSSpecificConfiguration = settings.GetValue(firstProperty).ToObject<Dictionary<string, string>>();
                        break;
                    case "visage":
                        PacsConfiguration.PACSSpecificConfiguration = settings.GetValue(firstProperty).ToObject<Dictionary<string, string>>();
                        break;
                    default:
                        // An unrecognised type still reports PACSType, and
                        // PACSSpecificConfiguration is left as the DTO constructed it.
                        break;
                }
            }

            // Starts as an empty DTO. If any lookup in the try block throws, the empty catch
            // swallows the error, and this instance is what the final id check tests.
            AppApiDTO_AFHVUDetails afhDetails = new AppApiDTO_AFHVUDetails();
            try
            {
                // The cached afhVU setting is preferred; only when its visual unit is null are the
                // details fetched again from HelpRequestBL.
                HelpRequestVUDetails helpRequestDetail = (HelpRequestVUDetails)AppSettingBL.GetCachedAppSetting("afhVU");
                if (helpRequestDetail.vu == null)
                {
                    helpRequestDetail = HelpRequestBL.getHelpRequestVUDetail();
                }

                // The first vude entry on axis "M" supplies the MetaDataId used to load the
                // drill-through sets. The set flagged IsSystemDefault gives vuMdsId, or -1 when no
                // set carries that flag.
                int vuMDSId = helpRequestDetail.vude.Find(vud => vud.AxisType == "M").MetaDataId;
                var drillThruSets= VisualUnitDrillThruBL.GetDrillThruSets(vuMDSId, ControllerHelperUtils.getUserFromRequest(Request));
                var defaultSet=drillThruSets.DrillThruSets.Where(s=>s.IsSystemDefault).FirstOrDefault();
                var vuMDSDefaultSetId= defaultSet != null ? defaultSet.Id : -1;
                // Details are published only when a visual unit and at least one vude entry both
                // exist; any other case is reported as the help-request report being missing.
                if (helpRequestDetail.vu != null && helpRequestDetail.vude != null && helpRequestDetail.vude.Count > 0)
                {
                    
                    // afhVUDEId is the DetailId of the same first M-axis entry whose MetaDataId
                    // chose the drill-through sets. The dashboard id, name and guid come from
                    // afhDashboardetail.
                    afhDetails = new AppApiDTO_AFHVUDetails()
                    {
                        afhVUId = helpRequestDetail.vu.VisualUnitId,
                        afhVUDEId = helpRequestDetail.vude.Find(vud => vud.AxisType == "M").DetailId,
                        vuMdsId = vuMDSDefaultSetId,
                        afhvudbId = helpRequestDetail.afhDashboardetail.DashBoardId,
                        afhdbname = helpRequestDetail.afhDashboardetail.Name,
                        afhdbguid = helpRequestDetail.afhDashboardetail.DashBoardGuid
                    };

                }
                else
                {
                    // emailLastNotified is static state on HelpRequestBL, shared by every request
                    // and by ProtectedSettings. The email therefore goes out at most once per 30
                    // minutes: a request 10 minutes after the last mail sends nothing, while one
                    // 31 minutes after it sends the mail and resets the clock.
                    if ((System.DateTime.Now - HelpRequestBL.emailLastNotified).TotalMinutes > 30)
                    {
                        ErrorHandler.SendCriticalEmail("SOS - AFH is down", "Help Requests Report not found.");
                        HelpRequestBL.emailLastNotified = System.DateTime.Now;
                    }
                }
            }
            catch (Exception) { }

            // Unlike the Public and Protected endpoints, this one takes the build version from the
            // cached buildVersion setting rather than from release.json.
            string buildVersion = (string)AppSettingBL.GetCachedAppSetting("buildVersion");

            // Each field reads its own key. Values with "yes"/"no" defaults are cast to bool, and
            // numeric strings from GetAppSetting go through short.Parse, which throws on a
            // non-numeric stored value. afhvu is sent only when all three of its ids are positive,
            // so a partly resolved or empty entry becomes null. engineType maps the
            // EnableNewEngine flag to "newengine" or "oldengine".
            AppApiDTO_Settings settingsDTO = new AppApiDTO_Settings()
            {
                logo = (string)AppSettingBL.GetAppSettingValue("AppLogoTop", "images/valtato-logo.svg?v=2014-1"),
                isSnapshotEnabled = (bool)AppSettingBL.GetAppSettingValue("VUSnapshots", "yes"),
                signInBanner = (string)AppSettingBL.GetAppSettingValue("SignInBanner", ""),
                SSOEnabled = (bool)AppSettingBL.GetAppSettingValue("SSOEnabled"),
                displayNTPSectionOfRegisterForm = (bool)AppSettingBL.GetAppSettingValue("displayNTPSectionOfRegisterForm", "no"),
                availableRoles = (RoleBL.GetAllRoles().Select(x => new ApiDTO_MinimalRole(x)).ToList()),
                availableLocations = (MapperDTOLocation_ApiLocation((List<DTO_Location>)AppSettingBL.GetCachedAppSetting("availableLocations"))),
                afhvu = afhDetails.afhVUId > 0 && afhDetails.afhvudbId > 0 && afhDetails.afhVUDEId > 0 ? afhDetails : null,                
                applicationName = AppSettingBL.GetAppSetting("ApplicationName", "WARNING-UNINITIALIZED"),
                tokenExpirationInterval = short.Parse(AppSettingBL.GetAppSetting("tokenExpirationInterval", "15")),
                defaultSelectPalette = AppSettingBL.GetAppSetting("DefaultSelectPalette", "wide"),
                kmiFrequency = AppSettingBL.GetAppSetting("KMIExpiredBy(Min)", "1400"),
                enabledFeatures = AppSettingBL.getEnabledFeatures().Select(x => x.ToString()).ToList(),
                engineType = (bool)AppSettingBL.GetAppSettingValue("EnableNewEngine", "yes") ? "newengine" : "oldengine",
                signInCustomHelpSection = new AppApiDTO_SignInCustomHelpSection()
                {
                    custom_help_header = (string)AppSettingBL.GetAppSettingValue("CustomHelpSection", ""),
                    custom_help_line_1 = (string)AppSettingBL.GetAppSettingValue("HelpSectionLine1", ""),
                    custom_help_line_2 = (string)AppSettingBL.GetAppSettingValue("HelpSectionLine2", "")
                },
                PostLoginBannerText = (string)AppSettingBL.GetAppSettingValue("PostLoginBannerText", "Pre-Production Environment"),
                firstToExpand = AppSettingBL.GetAppSettingValue("ExpandFirstRows", "4"),
                pacsConfiguration = PacsConfiguration,
                buildVersion = buildVersion,
                formsLockTimeOut = short.Parse(AppSettingBL.GetAppSetting("formsLockTimeOut", "3")),
                forcedTimezone = (string)AppSettingBL.GetAppSettingValue("forcedTimezone", "America/Los_Angeles"),
                CathpciModule = (string)AppSettingBL.GetAppSettingValue("CathpciModule", "No"),
                EnableMetadataManager = (string)AppSettingBL.GetAppSettingValue("EnableMetadataManager", "No"),
                EnableFormsGen2 = (string)AppSettingBL.GetAppSettingValue("EnableFormsGen2", "No"),
                EnableDrillthruSetManager = (string)AppSettingBL.GetAppSettingValue("EnableDrillthruSetManager", "no"),
                EnableSendNotification = (string)AppSettingBL.GetAppSettingValue("EnableSendNotification", "no"),
                Warning = "This version will be deprecated by Oct 2023. Please see Settings/Public and Settings/Protected for splitting this API."
            };

            return settingsDTO;
        }

        ///<summary>
        /// Get App Settings only used for public pages
        ///</summary>
        [HttpGet("Settings/Public")]
        [Obsolete("This version will be deprecated by Oct 2023. Please see Settings/Public and Settings/Protected for splitting this API.")]
        public AppApiDTO_PublicSettings PublicSettings()
        {
            bool useSSO = (bool)AppSettingBL.GetAppSettingValue("SSOEnabled");

            // Carries only values needed before sign-in, and the action has no
            // RequiresAuthentication attribute. Beyond the shared fields, it adds the public
            // encryption key, the PIV settings and the culture data that the combined Settings
            // call lacks.
            AppApiDTO_PublicSettings settingsDTO = new AppApiDTO_PublicSettings()
            {
                logo = (string)AppSettingBL.GetAppSettingValue("AppLogoTop", "images/valtato-logo.svg?v=2014-1"),
                signInBanner = (string)AppSettingBL.GetAppSettingValue("SignInBanner", ""),
                SSOEnabled = (bool)AppSettingBL.GetAppSettingValue("SSOEnabled"),
                displayNTPSectionOfRegisterForm = (bool)AppSettingBL.GetAppSettingValue("displayNTPSectionOfRegisterForm", "no"),
                PostLoginBannerText = (string)AppSettingBL.GetAppSettingValue("PostLoginBannerText", "Pre-Production Environment"),
                availableRoles = (RoleBL.GetAllRoles().Select(x => new ApiDTO_MinimalRole(x)).ToList()),
                availableLocations = (MapperDTOLocation_ApiLocation((List<DTO_Location>)AppSettingBL.GetCachedAppSetting("availableLocations"))),
                applicationName = AppSettingBL.GetAppSetting("ApplicationName", "WARNING-UNINITIALIZED"),
                signInCustomHelpSection = new AppApiDTO_SignInCustomHelpSection()
                {
                    custom_help_header = (string)AppSettingBL.GetAppSettingValue("CustomHelpSection", ""),
                    custom_help_line_1 = (string)AppSettingBL.GetAppSettingValue("HelpSectionLine1", ""),
                    custom_help_line_2 = (string)AppSettingBL.GetAppSettingValue("HelpSectionLine2", "")
                },
                tokenExpirationInterval = short.Parse(AppSettingBL.GetAppSetting("tokenExpirationInterval", "15")),
                buildVersion = GetReleaseDetails().version,
                PublicEncryptionKey = (string)AppSettingBL.GetAppSettingValue("PublicEncryptionKey", ""),
                PIVEnabled = Utilities.Helper.ConvertToBool(AppSettingBL.GetAppSetting("PIVEnabled", "no")),
                PIVAppURL = AppSettingBL.GetAppSetting("PIVAppURL", "https://localhost:7149"),
                cultureInfo = GetSafeCultureInfo()

            };

            return settingsDTO;
        }

        /// <summary>
        /// Turns the CultureName setting, which defaults to the server's current culture, into a
        /// culture name and the ISO currency code of that culture's region. Example: "fr-FR" gives
        /// cultureName "fr-FR" and isoCurrencyCode "EUR".
        /// </summary>
        private static AppApiDTO_CultureInfo GetSafeCultureInfo()
        {
            string cultureName = AppSettingBL.GetAppSetting("CultureName", CultureInfo.CurrentCulture.Name);
            try
            {
                var culture = CultureInfo.GetCultureInfo(cultureName);
                var region = new RegionInfo(culture.Name);
                string isoCode = region.ISOCurrencySymbol;
                return new AppApiDTO_CultureInfo { cultureName = culture.Name, isoCurrencyCode = isoCode };
            }
            catch (Exception)
            {
                // If either lookup for the configured name throws, the result is rebuilt from the
                // server's current culture and the configured name is ignored.
                cultureName = CultureInfo.CurrentCulture.Name;
                var region = new RegionInfo(cultureName);
                return new AppApiDTO_CultureInfo { cultureName = cultureName, isoCurrencyCode = region.ISOCurrencySymbol };
            }
        }

        ///<summary>
        /// Get App Settings only used for protected pages
        ///</summary>
        [HttpGet("Settings/Protected")]
        [RequiresAuthentication]
        public AppApiDTO_ProtectedSettings ProtectedSettings()
        {
            // The signed-in user is read from the request.
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            bool useSSO = (bool)AppSettingBL.GetAppSettingValue("SSOEnabled");
            
            // Same PACS selection as in Settings: the first property of the JSON setting names the
            // type, and "{}" leaves pacsConfiguration null.
            JObject settings = JObject.Parse((string)AppSettingBL.GetAppSettingValue("PACS Configuration", "{}"));
            AppApiDTO_PACSConfiguration? PacsConfiguration = null;
            var firstProperty = settings.Properties().FirstOrDefault()?.Name?.ToString();
            if (firstProperty != null)
            {
                PacsConfiguration = new AppApiDTO_PACSConfiguration();
                PacsConfiguration.PACSType = firstProperty;
                switch (firstProperty.ToLower())
                {
                    case "intelerad":
                        PacsConfiguration.PACSSpecificConfiguration["baseURL"] = ((JObject)settings.GetValue(firstProperty)).GetValue("url")?.ToString();
                        break;
                    case "isite":
                        PacsConfiguration.PACSSpecificConfiguration = settings.GetValue(firstProperty).ToObject<Dictionary<string, string>>();
                        break;
                    case "visage":
                        PacsConfiguration.PACSSpecificConfiguration = settings.GetValue(firstProperty).ToObject<Dictionary<string, string>>();
                        break;
                    default:
                        break;
                }
            }

            // The AskForHelp feature flag gates all AFH work below. When the flag is off,
            // afhDetails is set to null and no lookup or alert email happens.
            bool afhEnabled = AppSettingBL.getEnabledFeatures().Contains(FoundationsFeatures.AskForHelp);


            AppApiDTO_AFHVUDetails afhDetails = new AppApiDTO_AFHVUDetails();
            try
            {
                HelpRequestVUDetails helpRequestDetail = (HelpRequestVUDetails)AppSettingBL.GetCachedAppSetting("afhVU");
                if (afhEnabled)
                {
                    if (helpRequestDetail.vu == null)
                    {
                        helpRequestDetail = HelpRequestBL.getHelpRequestVUDetail();
                    }
                    // With no vude list the metadata id falls back to -1 before the drill-through
                    // sets are requested.
                    int vuMDSId = helpRequestDetail.vude != null ? helpRequestDetail.vude.Find(vud => vud.AxisType == "M").MetaDataId : -1;
                    var drillThruSets = VisualUnitDrillThruBL.GetDrillThruSets(vuMDSId, ControllerHelperUtils.getUserFromRequest(Request));
                    var defaultSet = drillThruSets.DrillThruSets.Where(s => s.IsSystemDefault).FirstOrDefault();
                    var vuMDSDefaultSetId = defaultSet != null ? defaultSet.Id : -1;

                    // The publish condition matches Settings: a visual unit and at least one vude
                    // entry must both be present.
                    if (helpRequestDetail.vu != null && helpRequestDetail.vude != null && helpRequestDetail.vude.Count > 0)
                    {
                        afhDetails = new AppApiDTO_AFHVUDetails()
                        {
                            afhVUId = helpRequestDetail.vu.VisualUnitId,
                            afhVUDEId = helpRequestDetail.vude.Find(vud => vud.AxisType == "M").DetailId,
                            vuMdsId = vuMDSDefaultSetId,
                            afhvudbId = helpRequestDetail.afhDashboardetail.DashBoardId,
                            afhdbname = helpRequestDetail.afhDashboardetail.Name,
                            afhdbguid = helpRequestDetail.afhDashboardetail.DashBoardGuid
                        };

                    }
                    else
                    {
                        // Uses the same static throttle as Settings, so the two endpoints together
                        // send at most one alert every 30 minutes.
                        if ((System.DateTime.Now - HelpRequestBL.emailLastNotified).TotalMinutes > 30)
                        {
                            ErrorHandler.SendCriticalEmail("SOS - AFH is down", "Help Requests Report not found.");
                            HelpRequestBL.emailLastNotified = System.DateTime.Now;
                        }
                    }
                }
                else
                {
                    // The afhvu expression tests afhEnabled first, and its short-circuit means
                    // this null is never read for ids.
                    afhDetails = null;
                }
            }
            catch (Exception) { }

            // -1 means no foundations guide. It stays -1 when the guide is null or when its lookup
            // throws, and a throw is logged instead of failing the whole response.
            int foundationsGuideId = -1;

            try
            {
                var foundationsGuide = FoundationsGuideBL.GetFoundationsGuide();
                if (foundationsGuide != null)
                {
                    foundationsGuideId = foundationsGuide.Id;
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Error($"Error retrieving FoundationsGuide....\n{ex.Message}\n{ex.StackTrace}", "Platform", "ProtectedSettings");
            }

            // release.json is read on every call; if the file is missing or unreadable, the
            // exception leaves this endpoint.
            string buildVersion = GetReleaseDetails().version;

            // FormsLastGeneratedTimeStamp passes a third argument of true to GetAppSettingValue,
            // as encrypt does for EncryptionSalt. LocationMetadata is cast to int, so that setting
            // comes back as a number.
            AppApiDTO_ProtectedSettings settingsDTO = new AppApiDTO_ProtectedSettings()
            {
                isSnapshotEnabled = (bool)AppSettingBL.GetAppSettingValue("VUSnapshots", "yes"),
                afhvu = afhEnabled && afhDetails.afhVUId > 0 && afhDetails.afhvudbId > 0 && afhDetails.afhVUDEId > 0 ? afhDetails : null,
                defaultSelectPalette = AppSettingBL.GetAppSetting("DefaultSelectPalette", "wide"),
                kmiFrequency = AppSettingBL.GetAppSetting("KMIExpiredBy(Min)", "1400"),
                enabledFeatures = AppSettingBL.getEnabledFeatures().Select(x => x.ToString()).ToList(),                
                engineType = (bool)AppSettingBL.GetAppSettingValue("EnableNewEngine", "yes") ? "newengine" : "oldengine",
                PostLoginBannerText = (string)AppSettingBL.GetAppSettingValue("PostLoginBannerText", "Pre-Production Environment"),
                firstToExpand = AppSettingBL.GetAppSettingValue("ExpandFirstRows", "4"),
                pacsConfiguration = PacsConfiguration,
                formsLockTimeOut = short.Parse(AppSettingBL.GetAppSetting("formsLockTimeOut", "3")),
                forcedTimezone = (string)AppSettingBL.GetAppSettingValue("forcedTimezone", "America/Los_Angeles"),
                CathpciModule = (string)AppSettingBL.GetAppSettingValue("CathpciModule", "No"),
                EnableMetadataManager = (string)AppSettingBL.GetAppSettingValue("EnableMetadataManager", "No"),
                EnableFormsGen2 = (string)AppSettingBL.GetAppSettingValue("EnableFormsGen2", "No"),
                FormsLastGeneratedTimeStamp = (string)AppSettingBL.GetAppSettingValue("FormsLastGeneratedTimeStamp", "", true),
                EnableDrillthruSetManager = (string)AppSettingBL.GetAppSettingValue("EnableDrillthruSetManager", "no"),
                EnableSendNotification = (string)AppSettingBL.GetAppSettingValue("EnableSendNotification", "no"),
                FoundationsGuideId = foundationsGuideId,
                buildVersion = buildVersion,
                LocationMetadata = (int)AppSettingBL.GetAppSettingValue("LocationMetadata", "110")
            };

            return settingsDTO;
        }
        /// <summary>
        /// Copies id and location into API DTOs one for one. A null entry still produces an empty
        /// ApiDTO_Location, so the output count always equals the input count. The list itself must
        /// not be null, since foreach over null throws.
        /// </summary>
        private List<ApiDTO_Location> MapperDTOLocation_ApiLocation(List<DTO_Location> LocationList)
        {
            
            List<ApiDTO_Location> newLocationList = new List<ApiDTO_Location>();
            foreach (DTO_Location item in LocationList)
            {
                ApiDTO_Location newLocationEmpty = new ApiDTO_Location();
                if (item != null)
                {
                    newLocationEmpty.id = item.id;
                    newLocationEmpty.location = item.location;
                }
                newLocationList.Add(newLocationEmpty);

            }
            return newLocationList;

        }

        [HttpGet]
        [Route("EncryptString/{toBeEncrypted}")]
        [RequiresAuthentication]
        public ApiDTO_String encrypt(string toBeEncrypted)
        {
            // The route segment is encrypted with the EncryptionSalt setting, and the literal
            // default is used when that setting is absent.
            return new ApiDTO_String() { Value = Utilities.Helper.GetEncryptedstring(toBeEncrypted, (string)AppSettingBL.GetAppSettingValue("EncryptionSalt", "TempSalt", true)) };

        }

        [HttpPost]
        [Route("EnablePatientTimeline")]
        [RequiresAuthentication]
        public HLResponse EnablePatientTimeline()
        {
            HLResponse response = new HLResponse();
            // Maps the PatientTimeline flag to data 1 when it is on and -1 when it is off.
            if((bool)AppSettingBL.GetAppSettingValue("PatientTimeline", "no"))
            {
                response.data = 1;
                return response;
            }
            else
            {
                response.data = -1;
                return response;
            }
        }

        [HttpPost]
        [Route("GetReleaseNotes")]
        [RequiresAuthentication]
        public HLResponse GetReleaseNotes()
        {
            HLResponse response = new HLResponse();
            try
            {
                // The deserialized release.json becomes data. Any failure while reading or parsing
                // it is logged, and the text "No Release notes found" is returned in its place.
                var releaseDetails = GetReleaseDetails();
                response.data = releaseDetails;
            }
            catch (Exception e)
            {
                response.data = "No Release notes found";
                TracerHelper.Error(e.ToString() ?? "", "Platform", "GetReleaseNotes");
            }
            return response;
        }
        static ApiDTO_ReleaseNotes GetReleaseDetails()
        {
            // The path is built from the process's current working directory, not the assembly
            // location, so release.json must sit in that directory.
            string releaseJsonPath = Path.Combine(Directory.GetCurrentDirectory(), "release.json");
            string releaseJson = System.IO.File.ReadAllText(releaseJsonPath);
            ApiDTO_ReleaseNotes releaseDetails = JsonConvert.DeserializeObject<ApiDTO_ReleaseNotes>(releaseJson);
            return releaseDetails;
        }
    }
}
