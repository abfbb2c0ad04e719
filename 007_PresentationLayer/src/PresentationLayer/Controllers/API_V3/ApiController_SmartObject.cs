/*
 * Resolves an encrypted smart link into object data under API/v3/SmartObject. GetSmartObject
 * parses the raw JSON body into ApiDTO_SmartOCV and decrypts its ciphertxt with the EncryptionSalt
 * app setting. It then deserializes the plaintext into link parameters and checks the key, the
 * stored procedure params, the privileges and the expiry in that order. Only after these checks
 * does it ask GenericObjectViewerBL for the objects. Each failed check throws a
 * FoundationsException whose hint is looked up in GenericObjectViewerBL's message table by the
 * same text as its message.
 */
using System;
using System.Net;
using System.Web;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using Microsoft.AspNetCore.Mvc;
using static ValtaTo.Utilities.Helper;
using Microsoft.Extensions.FileProviders;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValtaTo.PresentationLayer.Controllers.API_V3
{
    [ApiController]
    [Microsoft.AspNetCore.Mvc.Route("API/v3/SmartObject")]
    public class SmartObjectController : ControllerBase
    {
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public SmartObjectApiDTO_SmartObject GetSmartObject(System.Text.Json.JsonElement requestData)
        {
            // The body arrives as a JsonElement and is parsed again with Newtonsoft, so
            // ApiDTO_SmartOCV is bound by Newtonsoft's rules.
            JObject requestDataJObject = JObject.Parse(requestData.GetRawText());
            ApiDTO_SmartOCV req = requestDataJObject.ToObject<ApiDTO_SmartOCV>();
            if (req == null)
                throw new FoundationsException("Object Context Viewer key not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer key not found."]);
            // Access is allowed by default and denied only when the link lists privileges, as
            // decided below.
            bool isValid = true;
            if (String.IsNullOrEmpty(req.ciphertxt))
                throw new FoundationsException("Object Context Viewer key not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer key not found."]);
            var response = new SmartObjectApiDTO_SmartObject();
            DTO_User loggedinuser = ControllerHelper.GetLoggedInUser(Request);
           
            string decrypted = Helper.GetDecryptedstring(req.ciphertxt, (string)AppSettingBL.GetAppSettingValue("EncryptionSalt", "TempSalt", true));
            // An empty decryption result is treated the same as a missing key.
            if (String.IsNullOrEmpty(decrypted))
                throw new FoundationsException("Object Context Viewer key not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer key not found."]);
            SmartObjectApiDTOEncrpytedParameters parameters = JsonConvert.DeserializeObject<SmartObjectApiDTOEncrpytedParameters>(decrypted);
            if (String.IsNullOrEmpty(parameters.Key))
                throw new FoundationsException("Object Context Viewer key not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer key not found."]);
            if (parameters.StoredProcParams == null)
                throw new FoundationsException("Object Context Viewer stored procedure params not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer stored procedure params not found."]);
            // When the link carries a privilegeslist, the user needs at least one listed operation
            // that parses as HLOperation and is allowed for them. Names that don't parse are
            // ignored. For example, ["CAN_AUDIT","UNKNOWN"] passes if CAN_AUDIT is allowed.
            if (parameters.AllowedPrivileges != null && parameters.AllowedPrivileges.GetValue("privilegeslist") != null)
            {
                isValid = false;
                foreach (string v in parameters.AllowedPrivileges.GetValue("privilegeslist"))
                {
                    HLOperation type = default;
                    if (Enum.TryParse(v, out type) && loggedinuser.IsFeatureAllowed(type))
                    {
                        isValid = true;
                    }
                }
            }
            
            if (!isValid)
                throw new FoundationsException(HttpStatusCode.Forbidden, "Object Context Viewer is not authorized.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer is not authorized."]);
            // Expiry is checked against local DateTime.Now. A SmartLinkValidTill earlier than now
            // is rejected, and one equal to now still passes.
            if (DateTime.Compare(parameters.SmartLinkValidTill, DateTime.Now) < 0)
                throw new FoundationsException("Object Context Viewer validity has expired.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer validity has expired."]);
            // The Mdscid and stored procedure params from the decrypted link are passed straight
            // to getSmartObject. A null result is raised as NotFound.
            response.Objects = GenericObjectViewerBL.getSmartObject(parameters.Mdscid, parameters.StoredProcParams);
            if (response.Objects == null)
                throw new FoundationsException(HttpStatusCode.NotFound,"Object Context Viewer not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer not found."]);
            return response;
        }
    }
}
