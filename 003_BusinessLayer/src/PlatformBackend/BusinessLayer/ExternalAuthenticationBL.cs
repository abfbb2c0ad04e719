/*
 * Loads the OpenID providers from the data layer into a shared static list at startup. Each
 * provider's redirect path is prefixed with the node URL and then URL-encoded, and each provider
 * gets a fresh encrypted state value.
 */
#pragma warning disable IDE1006 // Naming Styles
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using DTO_provider = ValtaTo.DataTransferObjects.DTO_OpenIDProvider;

namespace ValtaTo.BusinessLayer
{
    public class ExternalAuthenticationBL
    {
        public static List<DTO_provider> openIDProviders = new List<DTO_provider>();

        public static void Initialize()
        {
            try
            {
                TracerHelper.Info("ExternalAuthenticationBL Initialize started.", TracerHelper.TracingArea.Platform, "Initialize");
                ExternalAuthenticationDAL.Initialize();
                // The shared list is replaced whole; if loading throws, the previous list stays in
                // place and the error is logged, then rethrown.
                openIDProviders = GetOpenIDProviders();
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, "exception in ExternalAuthenticationBL Initialize: ", "", "");
                throw e;
            }
        }


        public static List<DTO_OpenIDProvider> GetOpenIDProviders()
        {
            List<DTO_OpenIDProvider> openIDProviders = ExternalAuthenticationDAL.GetOpenIDProviders();

            var nodeUrl = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.NodeURL);
            foreach (var openIDProvider in openIDProviders)
            {
                // Plain concatenation adds no separator, so the node URL or the stored path must
                // carry the slash.
                openIDProvider.OpenIdRedirectURL = System.Web.HttpUtility.UrlEncode((nodeUrl + openIDProvider.OpenIdRedirectURL));
                // A new GUID is used for each provider on every call, so the state value changes
                // each time the list is rebuilt.
                openIDProvider.state = Helper.GetEncryptedstring(Guid.NewGuid().ToString(), (String)AppSettingBL.GetAppSettingValue("EncryptionSalt", "TempSalt", true));
            }

            return openIDProviders;
        }
    }
}
