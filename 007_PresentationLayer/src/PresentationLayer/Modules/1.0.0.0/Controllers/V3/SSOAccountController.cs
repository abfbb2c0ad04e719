/*
 * Exposes the single sign-on endpoints under API/v3/SSO: listing configured OpenID providers,
 * signing in with a PIV smart-card certificate, and completing an OpenID Connect
 * authorization-code login. PIV sign-in runs in two calls: PIVSignIn reads the client certificate,
 * validates its chain and trusted root, and returns the user's name and email plus a token when
 * the email matches a known user; PIVAuthorization then takes that data back and either signs the
 * user in or returns a placeholder user. OpenIDLogin exchanges a provider's code for an id_token,
 * checks its issuer and audience, and signs in a matching active user. Every endpoint reports
 * failure inside its response body rather than through the HTTP status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using ValtaTo.CommonPlatform;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Newtonsoft.Json;


namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/SSO")]

    public class SSOAccountController : ControllerBase
    {
        private bool inserted = false;
        /// <summary>
        /// Field initializers run once per controller instance, so this setting is read from node
        /// configuration each time the controller is constructed.
        /// </summary>
        protected string applicationURL = ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.APIHLURL);
        /// <summary>
        /// Holds the form-encoded body of the token request that OpenIDLogin sends.
        /// </summary>
        protected string SSOParameters;

        /// <summary>
        /// Get the configured OpenID providers
        /// </summary>
        [HttpGet]
        [Route("SSOProviders")]

        public IActionResult GetSSOProviders()
        {
            // Both outcomes return HTTP 200 through Ok; the NotFound or OK result is carried only
            // in the body's statusCode.
            HLResponse response = new HLResponse();

            // The provider list is shared state held by ExternalAuthenticationBL; this endpoint
            // only reads it and returns it as is.
            var openIdProviders = ExternalAuthenticationBL.openIDProviders;
            if (openIdProviders.Count < 1)
            {
                response.statusCode = System.Net.HttpStatusCode.NotFound;
                response.statusMessage = "No OpenID Providers found";
                response.data = null;
                return Ok(response);
            }

            response.statusCode = System.Net.HttpStatusCode.OK;
            response.statusMessage = "Success";
            response.data = openIdProviders;
            return Ok(response);
        }
        /// <summary>
        /// Builds the client certificate's chain with online revocation checking. It returns false
        /// on any chain error other than undeterminable revocation status, and otherwise leaves the
        /// decision to IsTrustedPIVRoot on the chain's last element.
        /// </summary>
        private bool ValidateRootCertificate(X509Certificate2 clientCertificate)
        {
            using (var chain = new X509Chain())
            {
                // Configure chain to allow self-signed certificates
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                // EntireChain checks revocation for every certificate up to the root, not only the
                // end certificate.
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                // Caps each CRL or OCSP download at five seconds, so an unreachable revocation
                // server slows sign-in by a bounded amount instead of blocking it.
                chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(5);

                // These flags tell X509Chain to accept our root CA
                chain.ChainPolicy.VerificationFlags =
                    X509VerificationFlags.AllowUnknownCertificateAuthority |  // Allow certificates with unknown/untrusted root CA
                    X509VerificationFlags.IgnoreEndRevocationUnknown |        // Ignore if end cert revocation status is unknown
                    X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;  // Ignore if CA revocation status is unknown

                // Validate the chain
                bool isValid = chain.Build(clientCertificate);

                // Build can return false only because revocation could not be checked. The loop
                // and the Any check below separate those cases from real chain errors, so such a
                // chain still goes on to the root thumbprint check.
                if (!isValid)
                {
                    // Log chain status errors
                    foreach (var status in chain.ChainStatus)
                    {
                        // Ignore revocation errors when status cannot be determined
                        // 0x80092013 = CRYPT_E_NO_REVOCATION_CHECK (offline revocation)
                        if (status.Status == X509ChainStatusFlags.RevocationStatusUnknown ||
                             status.Status == X509ChainStatusFlags.OfflineRevocation)
                        {
                            // Skip revocation errors when status cannot be determined
                            continue;
                        }

                        // Only statuses that will actually cause rejection are logged; skipped
                        // revocation statuses leave no trace.
                        TracerHelper.Error(
                            $"Certificate chain error: {status.Status} - {status.StatusInformation}", "Platform", "ValidateRootCertificate");
                    }

                    // Check if it's the specific revocation error - if so, ignore it
                    bool hasNonRevocationErrors = chain.ChainStatus.Any(s =>
                        s.Status != X509ChainStatusFlags.RevocationStatusUnknown &&
                        s.Status != X509ChainStatusFlags.OfflineRevocation &&
                        s.Status != X509ChainStatusFlags.NoError);

                    // Each status entry is compared by exact value, so only entries equal to
                    // NoError, RevocationStatusUnknown or OfflineRevocation are tolerated. An
                    // entry such as UntrustedRoot or NotTimeValid ends validation here.
                    if (hasNonRevocationErrors)
                    {
                        return false;
                    }
                }

                // Additional custom validation: verify root CA matches expected thumbprint
                if (chain.ChainElements.Count > 0)
                {
                    // Root certificate is the last element in the chain
                    var rootCert = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                    // The root's subject and issuer are logged before the thumbprint check, so a
                    // rejected root can be identified from the trace.
                    TracerHelper.Info("Root certificate subject: " + rootCert.Subject, "Platform", "ValidateRootCertificate");
                    TracerHelper.Info("Root certificate issuer: " + rootCert.Issuer, "Platform", "ValidateRootCertificate");

                    // Validate against trusted root certificates
                    return IsTrustedPIVRoot(rootCert);
                }
            }
            // Reached only when the chain has no elements, so no root is available to compare.
            return false;
        }

        /// <summary>
        /// Decides trust by comparing the root certificate's thumbprint with the PIVTrustedRoot app
        /// setting.
        /// </summary>
        private bool IsTrustedPIVRoot(X509Certificate2 rootCert)
        {
            // Both sides are upper-cased so hexadecimal case does not matter. Contains is a
            // substring test, so the setting can hold several thumbprints joined in one string and
            // any of them matches.
            string certificate_thumbPrint = AppSettingBL.GetAppSetting("PIVTrustedRoot", "KNOWN_THUMBPRINT_OF_TRUSTED_ROOT", false).ToUpper();

            if (certificate_thumbPrint.Contains(rootCert.Thumbprint.ToUpper()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// sign in using PIV
        /// </summary>
        [HttpGet]
        [Route("PIVSignIn")]

        public HLResponse PIVSignIn()
        {
            // A certificate presented in the TLS handshake takes precedence; the forwarded header
            // is consulted only when that is absent.
            X509Certificate2 clientCert = null;

            // Check if Kestrel received the certificate (direct HTTPS)
            clientCert = HttpContext.Connection.ClientCertificate;
            HLResponse hlResponse = new HLResponse();
            // Without a handshake certificate, the header path is the only other source, and it is
            // accepted only from a loopback caller. A request from any other address, or one with
            // no header, falls to the not-found branch.
            if (clientCert == null)
            {
                // Retrieve PIV certificate from header (Apache, in front on this machine)
                string certPem = Request.Headers["X-Client-Cert"];

                if (!string.IsNullOrEmpty(certPem) && HttpContext.Connection.RemoteIpAddress is IPAddress caller && IPAddress.IsLoopback(caller))
                {
                    try
                    {
                        // The regex removes the PEM armor lines and all whitespace, leaving bare
                        // base64. For example, "-----BEGIN CERTIFICATE-----\nMIIB\nCg==\n-----END
                        // CERTIFICATE-----" becomes "MIIBCg==", which is then decoded to DER
                        // bytes.
                        clientCert = new X509Certificate2(
                            Convert.FromBase64String(System.Text.RegularExpressions.Regex.Replace(certPem, @"-----[^-]+-----|\s", "")));
                    }
                    catch (Exception ex)
                    {
                        // Malformed base64 or certificate bytes end the request here with
                        // Unauthorized, before any chain validation.
                        TracerHelper.Error("PIVSignIn: Error parsing client certificate from header: " + ex.Message, "Platform", "PIVSignIn");
                        hlResponse.statusMessage = "Client certificate parsing Error.";
                        hlResponse.statusCode = HttpStatusCode.Unauthorized;
                        return hlResponse;
                    }
                }
                else
                {
                    TracerHelper.Error("PIVSignIn: Client Certificate is not found.", "Platform", "PIVSignIn");
                    hlResponse.statusMessage = "Client Certificate is not found.";
                    hlResponse.statusCode = HttpStatusCode.Unauthorized;
                    return hlResponse;
                }
            }
            // STEP 1: Verify certificate is from a trusted PIV root
            bool isTrustedRoot = ValidateRootCertificate(clientCert);
            if (!isTrustedRoot)
            {
                TracerHelper.Error("PIVSignIn: PIV Certificate has invalid root CA", "Platform", "PIVSignIn");
                hlResponse.statusMessage = "Certificate not issued by a trusted authority.";
                hlResponse.statusCode = HttpStatusCode.Unauthorized;
                return hlResponse;
            }

            // STEP 2: Extract user information from certificate

            APIDTO_PIVUserData pivUserData = new APIDTO_PIVUserData();
            // The false argument reads names from the subject rather than the issuer. EmailName
            // comes from the subject's email attribute or alternative name, and SimpleName is
            // typically the common name.
            pivUserData.email = clientCert.GetNameInfo(X509NameType.EmailName, false);
            pivUserData.name = clientCert.GetNameInfo(X509NameType.SimpleName, false);
            pivUserData.issuerName = clientCert.IssuerName.Name;

            // The certificate's email is the only link to a user record. When no user has that
            // email, token and id stay unset, and PIVAuthorization takes that as the cue to return
            // a placeholder instead of signing in.
            DTO_User pUser = UserBL.GetUserByEmail(pivUserData.email, false);
            if (pUser != null)
            {
                // The token issued here, with source "PIV", is what PIVAuthorization later
                // resolves back to the user through GetUserByAuthToken.
                pivUserData.token = UserBL.generateAuthToken(pUser.Id, "PIV");
                pivUserData.id = pUser.Id;
            }
            // The success path sets only data; statusCode and statusMessage are left as the new
            // HLResponse has them.
            hlResponse.data = pivUserData;

            return hlResponse;
        }

        /// <summary>
        /// Authorization input
        /// </summary>
        /// <param name="pivUser"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("PIVAuthorization")]
        public ValtaTo.PresentationLayer.AccountApiDTO_Token PIVAuthorization(APIDTO_PIVUserData pivUser)
        {
            // Errors never escape this method. Every failure is logged and ends in this object,
            // whose Status is set to true only after a successful sign-in.
            ValtaTo.PresentationLayer.AccountApiDTO_Token apiTokenResponse = new ValtaTo.PresentationLayer.AccountApiDTO_Token();

            try {
                // Handle null or empty responses
                if (pivUser == null || Helper.IsNullOrEmpty(pivUser.email))
                {
                    TracerHelper.Error("PIVAuthorization: Invalid input - pivUser is null or email is empty", "Platform", "PIVAuthorization");
                    // Caught by the outer handler below, so the caller receives "Sorry, sign in
                    // failed. Could not retrieve PIV credentials" in data.
                    throw new Exception("Could not retrieve PIV credentials");
                }

                // A token means PIVSignIn matched an existing user. Without one, the branch
                // further down returns a placeholder user for the caller instead.
                if (!Helper.IsNullOrEmpty(pivUser.token)) {
                    // A fresh GUID serves as the session id for each sign-in attempt.
                    string sessionId = Guid.NewGuid().ToString();

                    Request_UserSignIn request_User = new Request_UserSignIn();
                    request_User.EmailAddress = pivUser.email;
                    request_User.authSource = Helper.Authentication.PIV;
                    request_User.FullName = pivUser.name;
                    Response_UserSignIn responseUserSignIn = new Response_UserSignIn();

                    // The user is resolved from the token, not from the posted email. Only the
                    // email and name in the request feed SignIn.
                    DTO_User oAuthUser = UserBL.GetUserByAuthToken(pivUser.token);
                    // An active user proceeds to sign-in, an inactive one gets a not-approved
                    // message, and an unknown token is only logged.
                    if (oAuthUser != null && oAuthUser.UserStatusId == Helper.UserStatus.ACTIVE)
                    {
                        responseUserSignIn = UserBL.SignIn(request_User, sessionId);
                        if (responseUserSignIn.Status.OperationStatus == MessageStatus.StatusType.SUCCESS)
                        {
                            //Delete the visual unit temporarily that was created while downloading the scene
                            var thread = new Task(() => VisualUnitBL.DeleteTempVisualUnit(responseUserSignIn.Userid));
                            // Cleanup of the temporary visual unit runs on a separate task that is
                            // not awaited, so sign-in does not wait for it, and its failures do
                            // not reach this method's catch.
                            thread.Start();

                            DTO_User userObj = new DTO_User();
                            userObj.Id = responseUserSignIn.Userid;
                            Request.HttpContext.Response.StatusCode = (int)HttpStatusCode.OK;
                            AuditBL.AddAudit(userObj, AuditType.SignIn, request_User.FullName + " signed in successfully using PIV", responseUserSignIn.sessioncookie);
                            // The token is issued with source "Web/API/PIV" and written to the
                            // cookie as well as returned in data, so browser and API callers both
                            // receive it.
                            apiTokenResponse.data = UserBL.generateAuthToken(responseUserSignIn.Userid, "Web/API/PIV");
                            ControllerHelperUtils.setHLUsertokeninCookies(Response, apiTokenResponse?.data?.ToString() ?? "");
                            apiTokenResponse.Status = true;
                        }
                        else
                        {
                            MessageStatus status = responseUserSignIn.Status;
                            apiTokenResponse.Status = false;
                            apiTokenResponse.data = "Sorry, sign in failed. ";
                            apiTokenResponse.data += responseUserSignIn.Status.OperationResult.Message;
                            TracerHelper.Error("PIVAuthorization: SignIn failed - " + responseUserSignIn.Status.OperationResult.Message, "Platform", "PIVAuthorization");
                        }

                        // Sign-in messages are copied back whether SignIn succeeded or failed.
                        apiTokenResponse.MessageResults = responseUserSignIn.MessageResults;
                    }
                    else if (oAuthUser != null && oAuthUser.UserStatusId != Helper.UserStatus.ACTIVE)
                    {
                        MessageStatus status = responseUserSignIn.Status;
                        apiTokenResponse.Status = false;
                        // Inactive accounts are refused before SignIn is called, so no session or
                        // audit entry is created for them.
                        apiTokenResponse.data = "Sorry, sign in failed. Your Account is not approved yet. Please contact Foundations Customer Admin.";
                        TracerHelper.Error($"PIVAuthorization: User not approved - UserId: {oAuthUser.Id}", "Platform", "PIVAuthorization");
                    }
                    else
                    {
                        // For an unknown token only a log entry is written; the response keeps its
                        // defaults, with data empty and Status not set to true.
                        TracerHelper.Error("PIVAuthorization: User not found by auth token", "Platform", "PIVAuthorization");
                    }
                }
                else if (!Helper.IsNullOrEmpty(pivUser.email)) {
                    // Because an empty email already threw above, this branch runs whenever the
                    // token is empty. It builds an unsaved user with Id -99 for the caller to act
                    // on.
                    DTO_User newUser = new DTO_User();
                    newUser.Id = -99;
                    newUser.EmailAddress = pivUser.email;
                    newUser.FullName = pivUser.name;
                    if (!Helper.IsNullOrEmpty(pivUser.name)) {
                        // The first space-separated word becomes FirstName, and the rest, trimmed,
                        // becomes LastName. "Ana Maria Lopez" gives "Ana" and "Maria Lopez"; "Ana"
                        // gives "Ana" and ""; " Ana" gives "" and "Ana", because Split yields an
                        // empty first element.
                        newUser.FirstName = pivUser.name.Split(' ').FirstOrDefault();
                        newUser.LastName = pivUser.name.Substring(newUser.FirstName.Length).Trim();
                    }

                    apiTokenResponse.userData = newUser;
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Error("PIVAuthorization: Exception occurred - " + ex.Message, "Platform", "PIVAuthorization");
                TracerHelper.Error("PIVAuthorization: Stack trace - " + ex.StackTrace, "Platform", "PIVAuthorization");
                // The exception message is appended to data, and Status is not set to true.
                apiTokenResponse.data = "Sorry, sign in failed. " + ex.Message;

            }
            return apiTokenResponse;
        }

        /// <summary>
        /// Looks up one configured provider by name, ignoring case, and returns its configuration.
        /// </summary>
        [HttpPost]
        [Route("SSOLogin")]

        public IActionResult SSOLogin(DTO_OpenIDProvider ssoprovider)
        {
            HLResponse response = new HLResponse();

            List<DTO_OpenIDProvider> openIdProviders = ExternalAuthenticationBL.openIDProviders;
            if (openIdProviders != null && openIdProviders.Count > 0)
            {
                foreach (DTO_OpenIDProvider providerObj in openIdProviders)
                {
                    // A name is matched by lower-casing both sides. The request's OpenIdProvider
                    // must be non-null, since ToLower is called on it directly.
                    if (providerObj.OpenIdProvider.ToLower() == ssoprovider.OpenIdProvider.ToLower())
                    {
                        response.statusCode = HttpStatusCode.OK;
                        response.statusMessage = "Success";
                        response.data = providerObj;
                        break;
                    }
                }
            }

            // When no provider matches, the body goes out with statusCode, statusMessage and data
            // unset, still under HTTP 200.
            return Ok(response);

        }

        /// <summary>
        /// Completes an OpenID Connect authorization-code login. The code, state and provider name
        /// arrive as request headers, not in the body or query string.
        /// </summary>
        [HttpPost]
        [Route("OpenIDLogin/v1")]

        public async Task<IActionResult> OpenIDLogin()
        {
            Request_UserSignIn request_User = new Request_UserSignIn();
            string code = string.Empty;
            string state = string.Empty;
            string hlState = string.Empty;
            string provider = string.Empty;
            DTO_OpenIDProvider OpenIDProvider = new DTO_OpenIDProvider();
            string redirectURLstring = "";
            string APIToken = string.Empty;
            HLResponse response = new HLResponse();
            List<DTO_OpenIDProvider> OpenIDProviders = ExternalAuthenticationBL.openIDProviders;
            try
            {
                // FirstOrDefault yields null for a missing header, and every later check works on
                // these possibly-null strings.
                code = Request.Headers["code"].FirstOrDefault();
                state = Request.Headers["state"].FirstOrDefault();
                hlState = Request.Headers["hlState"].FirstOrDefault();
                provider = Request.Headers["openIdProvider"].FirstOrDefault();
                // If no provider name matches, OpenIDProvider stays the empty instance created
                // above, and the token request below is built from its unset URL and credentials.
                if (OpenIDProviders != null && OpenIDProviders.Count > 0)
                {
                    foreach (DTO_OpenIDProvider providerObj in OpenIDProviders)
                    {
                        if (providerObj.OpenIdProvider.ToLower() == provider.ToLower()) // provider from Request Header..
                        {
                            OpenIDProvider = providerObj;
                            break;
                        }
                    }
                }

                // The state returned by the provider must equal the hlState the client sends
                // alongside it; any mismatch aborts through the outer catch with Unauthorized.
                if (state != hlState)
                {
                    throw new Exception("state validation failed");
                }
                // With no code, no token request is made and the response is returned with none of
                // its fields set.
                if (code != null)
                {
                    HttpWebRequest webRequest = (HttpWebRequest)System.Net.WebRequest.Create(OpenIDProvider.OpenIdTokenURL);
                    webRequest.Method = "POST";

                    // Builds the standard authorization_code form body, each value URL-encoded.
                    // For example, state abc and code x/y become
                    // "state=abc&code=x%2Fy&client_id=...&redirect_uri=...&grant_type=authorization_code".
                    SSOParameters = "state=" + WebUtility.UrlEncode(hlState) + "&code=" + WebUtility.UrlEncode(code) + "&client_id=" + WebUtility.UrlEncode(OpenIDProvider.OpenIdClientId) + "&client_secret=" + WebUtility.UrlEncode(OpenIDProvider.OpenIdClientSecret) + "&redirect_uri=" + WebUtility.UrlEncode(OpenIDProvider.OpenIdRedirectURL) + "&grant_type=authorization_code";
                    byte[] byteArray = Encoding.UTF8.GetBytes(SSOParameters);

                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength is the UTF-8 byte count, not the character count, so a
                    // non-ASCII value still yields a correct length.
                    webRequest.ContentLength = byteArray.Length;
                    Stream postStream = webRequest.GetRequestStream();
                    // Add the post data to the web request
                    postStream.Write(byteArray, 0, byteArray.Length);
                    postStream.Close();
                    // GetResponse throws for an error status from the token endpoint. That lands
                    // in the outer catch, which reports the exception message in the response.
                    WebResponse resp = webRequest.GetResponse();
                    postStream = resp.GetResponseStream();
                    StreamReader reader = new StreamReader(postStream);
                    string responseFromServer = reader.ReadToEnd();

                    // Only id_token is read from the token response. A response without it leaves
                    // the result with no fields set.
                    var serStatus = JsonConvert.DeserializeObject<OpenIDAccessToken>(responseFromServer);
                    if (serStatus != null)
                    {
                        string id_token = string.Empty;

                        id_token = serStatus.id_token;
                        if (!string.IsNullOrEmpty(id_token))
                        {
                            try
                            {
                                var tokenparts = id_token.Split('.');
                                // A JWT is header.payload.signature, so element 1 is the claims
                                // JSON in base64url form. A token without a dot gives an empty
                                // string, which deserializes to null and skips the profile branch.
                                var claims = tokenparts.Count() > 1 ? Base64UrlEncoder.Decode(tokenparts[1]) : "";
                                OpenIDUserOutputData userProfile = JsonConvert.DeserializeObject<OpenIDUserOutputData>(claims);
                                if (userProfile != null)
                                {
                                    // The issuer and audience must equal the provider's configured
                                    // issuer and client id exactly, as ordinal string comparisons.
                                    if (userProfile.iss != OpenIDProvider.OpenIDISS || userProfile.aud != OpenIDProvider.OpenIdClientId)
                                    {
                                        throw new Exception("id_token validation failed");
                                    }
                                    // A new GUID is the session key for this sign-in.
                                    var tmpsessionkey = Guid.NewGuid().ToString();
                                    //Populate User and Request Information for the OpenID Provider 
                                    request_User.EmailAddress = userProfile.email;
                                    request_User.authSource = Helper.Authentication.SSO;
                                    request_User.FullName = userProfile.name;
                                    request_User.secId = userProfile.fediamsecid;
                                    request_User.samAccountName = userProfile.fediamadSamAccountName;
                                    Response_UserSignIn responseUserSignIn = new Response_UserSignIn();
                                    // The user is matched by the email claim. Existing users whose
                                    // status is not active fall to the else branch with new users
                                    // and receive the placeholder form.
                                    DTO_User user = UserBL.GetUserByEmail(userProfile.email, false);
                                    if (user != null && user.UserStatusId == Helper.UserStatus.ACTIVE)
                                    {
                                        responseUserSignIn = UserBL.SignIn(request_User, tmpsessionkey);

                                        if (responseUserSignIn.Status.OperationStatus == MessageStatus.StatusType.SUCCESS)
                                        {
                                            DTO_User userObj = new DTO_User();
                                            userObj.Id = responseUserSignIn.Userid;
                                            TracerHelper.Info("SSO ExternalLinkLoginCallback: Set up Identity information for Signed In user.", "Platform", "OpenIDLogin");
                                            response.statusCode = HttpStatusCode.OK;
                                            response.statusMessage = "Success";
                                            AuditBL.AddAudit(userObj, AuditType.SignIn, request_User.FullName + " signed in successfully using OpenID SSO", responseUserSignIn.sessioncookie);
                                            if (string.IsNullOrEmpty(APIToken))
                                            {
                                                // The token is issued with source "Web/API/Postman"
                                                // and written to the user-token cookie as well as
                                                // returned in data.
                                                response.data = UserBL.generateAuthToken(responseUserSignIn.Userid, "Web/API/Postman");
                                                ControllerHelperUtils.setHLUsertokeninCookies(Response, response?.data?.ToString() ?? "");
                                            }
                                        }
                                        else
                                        {
                                            TracerHelper.Info("UnAuthorized User::" + request_User.EmailAddress, "Platform", "OpenIDLogin");
                                            MessageStatus status = responseUserSignIn.Status;
                                            // A SignIn failure is reported as Unauthorized, with
                                            // the business layer's message appended to data.
                                            response.statusCode = HttpStatusCode.Unauthorized;
                                            response.statusMessage = "HL Authorization Failed ";
                                            response.data = "Sorry, sign in failed. ";
                                            response.data += responseUserSignIn.Status.OperationResult.Message;
                                        }
                                    }
                                    else
                                    {
                                        DTO_User userObj = new DTO_User();

                                        // Id -99 marks a user not signed in, the same value
                                        // PIVAuthorization uses. The name, sec id and account-name
                                        // claims are passed back to the caller.
                                        userObj.Id = -99;
                                        userObj.EmailAddress = userProfile.email;
                                        userObj.FullName = userProfile.name;
                                        userObj.FirstName = userProfile.given_name;
                                        userObj.LastName = userProfile.family_name;
                                        userObj.secId = userProfile.fediamsecid;
                                        userObj.samAccountName = userProfile.fediamadSamAccountName;
                                        TracerHelper.Info("SSO ExternalLinkLoginCallback: New User", "Platform", "OpenIDLogin");
                                        response.statusCode = System.Net.HttpStatusCode.OK;
                                        response.statusMessage = "Success";
                                        response.data = userObj;
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                // This handler covers failures from claim decoding onward,
                                // including the issuer and audience check. It also passes the
                                // error, tagged with the email, to ErrorHandler.
                                TracerHelper.Error("Catching exception in OpenIdSignin/v1", "Platform", "OpenIDLogin");
                                TracerHelper.Error(exp.StackTrace, "Platform", "OpenIDLogin");
                                ErrorHandler.UIHandleError(exp, "--v3/logon--:" + request_User.EmailAddress);
                                response.statusCode = System.Net.HttpStatusCode.Unauthorized;
                                response.statusMessage = "Authentication Failed ";
                                response.data = "Sorry, sign in failed. " + exp.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // This handler covers header reading, the state check and the token exchange. Both
                // handlers return Unauthorized in the body, while the HTTP status stays 200.
                TracerHelper.Error("Catching exception in SSOCallback/v2", "Platform", "OpenIDLogin");
                TracerHelper.Error(exp.StackTrace, "Platform", "OpenIDLogin");
                response.statusCode = System.Net.HttpStatusCode.Unauthorized;
                response.statusMessage = "Authentication Failed :" + exp.Message;
                response.data = "Sorry, sign in failed. " + exp.Message;
            }

            return Ok(response);

        }
    }

}
