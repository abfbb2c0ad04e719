/*
 * Answers whether a user may perform operations, using feature-security data. Initialize prepares
 * the feature security data layer and reads two app settings; any failure is logged and rethrown.
 * The lookups by operation or by code pass through to FeatureSecurityDAL, and AssertContext
 * returns Success when the user is allowed at least one of the listed operations.
 */
using System;
using System.Collections.Generic;

using ValtaTo.Utilities;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;
using Nest;
using Newtonsoft.Json;

namespace ValtaTo.BusinessLayer
{
    public class UserOperationsBL
    {


        public static void Initialize()
        {
            try
            {
                FeatureSecurityDAL.Initialize("");
                
                AppSettingBL.GetAppSettingValue("IncludeSecurityMetadata", "73", true);
                AppSettingBL.GetAppSettingValue("ExcludeSecurityMetadata", "74", true);

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in UserOperationsBL Initialize: ");
                throw ex;
            }
        }


        public static DTO_FeatureSecurity GetFeatureSecurityObject(HLOperation op)
        {
            return FeatureSecurityDAL.GetFeatureSecurityObject(op);
        }
        public static DTO_FeatureSecurity GetFeatureSecurityObject(string code)
        {
            // A null or empty code returns null without trying to parse it into an HLOperation.
            if (string.IsNullOrEmpty(code))
                return null;
            else
                return GetFeatureSecurityObject(EnumParse<HLOperation>(code, false));

        }

        public static MessageStatus.StatusType AssertContext(DTO_User uo, List<HLOperation> securitycodes, bool specificPrivilege = false, DTO_User userctxt = null)
        {
            // When userctxt is supplied, it replaces uo for the whole check.
            DTO_User user = userctxt != null ? userctxt : uo;
            bool ok = false;

            // The loop stops at the first allowed operation; for example, with [A, B] where A is
            // denied and B is allowed, the result is Success.
            foreach (HLOperation op in securitycodes)
            {
                ok = user.IsFeatureAllowed(op);
                if (ok) break;
            }

            if (!ok)
            {
                // Only the first code is logged, and specificPrivilege appears only in this
                // message.
                TracerHelper.Info("Security exception:" + user.FullName + ", securitycode:" + securitycodes[0].ToString() + ", specificPrivilege" + specificPrivilege.ToString(), "Platform", "AssertContext");

                return MessageStatus.StatusType.Failed;
            }
            return MessageStatus.StatusType.Success;
        }

        public static List<DTO_FeatureSecurity> GetFilteredSecurities(string searchstring, DTO_User userContext)
        {
            return FeatureSecurityDAL.GetFilteredSecurities(searchstring, userContext);
        }

    }
}
