/*
 * Initializes URL lookup settings only when the MobileAppEnabled or ContentGuideSupported app
 * setting is on; any failure is logged and rethrown.
 */
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using NPOI.SS.Formula;
using System;

namespace ValtaTo.BusinessLayer
{
    public class URLLookupSettingsBL
    {
        public static void Initialize()
        {
            try
            {
                if((Boolean)AppSettingBL.GetAppSettingValue("MobileAppEnabled", "No",true) || (Boolean)AppSettingBL.GetAppSettingValue("ContentGuideSupported", "No", true))
                    URLLookupSettingsDAL.Initialize();
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in URLLookupSettingsBL Initialize: ");
                throw ex;
            }
        }
    }
}
