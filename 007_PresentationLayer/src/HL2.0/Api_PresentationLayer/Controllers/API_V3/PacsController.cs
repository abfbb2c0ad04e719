/*
 * Exposes a GET endpoint that returns a session token for a PACS viewer, choosing the provider
 * from the first property name in the stored "PACS Configuration" setting. One branch calls the
 * provider's HTTP session service with the configured credentials and the caller's user name, then
 * takes the token from the reply text. The other branch builds the token locally by encrypting the
 * user id and current time with a key derived from the configured secret. Any other provider name
 * yields null.
 */
using ValtaTo.BusinessLayer;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using PresentationLayer.APIDTOs;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Http;
using System.Text;


namespace PresentationLayer.Controllers.API_V3
{
    [Route("API/v3/PACS")]
    [ApiController]
    public class PacsController : ControllerBase
    {
        //Get Session from PACS
        [HttpGet("Session")]
        public ApiDto_Pacs GetPacsSession()
        {
            ApiDto_Pacs apiDto_Pacs = new ApiDto_Pacs();
            // The setting falls back to "{}", but an empty object has no properties, so First on
            // the next line would throw rather than pick a provider.
            JObject appSettingsObj = JObject.Parse(AppSettingBL.GetAppSettingValue("PACS Configuration", "{}", false));
            string configKey = appSettingsObj.Properties().Select(p => p.Name).ToList().First();


            string pacsUserName = "foundations";
            // A "pacsUserName" request header overrides the default user name; only the
            // session-service branch uses it.
            if (Request.Headers.ContainsKey("pacsUserName"))
            {
                pacsUserName = Request.HttpContext.Request.Headers["pacsUserName"];
            }

            // Lower-casing makes the provider match case-insensitive.
            switch (configKey.ToLower())
            {
                case "intelerad":
                    //url for intelerad to get pacs session
                    string endPoint2 = "UserAuthentication?action=createSession&username=" + Uri.EscapeDataString(pacsUserName) + "&authToken=" + ((JObject)appSettingsObj.GetValue(configKey))?.GetValue("authToken") + "&pacsUser=foundations&clientId=" + ((JObject)appSettingsObj.GetValue(configKey))?.GetValue("clientId");

                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(((JObject)appSettingsObj.GetValue(configKey)).GetValue("url").ToString());

                        //HTTP GET
                        var responseTask = client.GetAsync(((JObject)appSettingsObj.GetValue(configKey))?.GetValue("url") + "/" + endPoint2);
                        // Blocks the request thread until the reply arrives, since this action is
                        // synchronous.
                        responseTask.Wait();

                        var response = responseTask.Result;

                        if (response.IsSuccessStatusCode)
                        {
                            var responseContentStr = response.Content.ReadAsStringAsync().Result;
                            // The reply is split on '|' and the second part kept, with CR/LF
                            // trimmed, so "OK|abc\r\n" gives "abc"; a reply with no '|' throws
                            // IndexOutOfRangeException.
                            var responseContent = responseContentStr.Split('|')[1].Trim('\r', '\n');
                            if (responseContent != "" || responseContent != null)
                            {
                                apiDto_Pacs.token = responseContent;
                            }
                            return apiDto_Pacs;
                        }
                        else
                        {
                            throw new ValtaTo.Utilities.FoundationsException("Something went wrong while getting Pacs authentication. API Response : " + response.IsSuccessStatusCode, "Error from Intelerad Session API", false);
                        }
                    } //using (var client = new HttpClient())

                case "visage":
                    //Attributes for visage pacs
                    string userid = (string)((JObject)appSettingsObj.GetValue(configKey)).GetValue("userid");
                    string encryptionkey = (string)((JObject)appSettingsObj.GetValue(configKey)).GetValue("encryptionkey");
                    apiDto_Pacs.pacsInstanceName = (string)((JObject)appSettingsObj.GetValue(configKey)).GetValue("pacsInstanceName");

                    // Plain text is the user id and Unix milliseconds joined by '^', e.g.
                    // "u1^123".
                    string sessionIdTicks = string.Format("{0}^{1}", userid, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

                    //Generate token for visage pacs
                    using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
                    {
                        using (MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider())
                        {
                            byte[] hash = Encoding.ASCII.GetBytes(encryptionkey);
                            byte[] valueHash = md5Hash.ComputeHash(hash);
                            byte[] defaultKey = new byte[24];

                            // The 16-byte MD5 digest fills bytes 0–15, and the next line repeats
                            // its first 8 bytes into 16–23, giving the 24-byte key TripleDES
                            // needs.
                            Buffer.BlockCopy(valueHash, 0, defaultKey, 0, valueHash.Length);
                            Buffer.BlockCopy(valueHash, 0, defaultKey, valueHash.Length, 8);

                            tdes.Key = defaultKey;
                            tdes.Mode = CipherMode.ECB;
                            // Zero padding fills the last 8-byte block, so a 20-byte plain text
                            // becomes 24 bytes before encryption.
                            tdes.Padding = PaddingMode.Zeros;

                            byte[] value = Encoding.ASCII.GetBytes(sessionIdTicks);
                            byte[] encrValue = tdes.CreateEncryptor().TransformFinalBlock(value, 0, value.Length);

                            // The cipher bytes are returned as one unbroken Base64 string.
                            apiDto_Pacs.token = Convert.ToBase64String(encrValue, 0, encrValue.Length, Base64FormattingOptions.None);
                            return apiDto_Pacs;
                        }
                    }
                default:
                    // Unrecognised provider names return null, which leaves the response body
                    // empty.
                    return null;
            }
        }
    }
}
