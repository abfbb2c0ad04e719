/*
 * Serves the account endpoints under API/v3/Account: sign-in, sign-out, token refresh,
 * registration, reading and updating the caller's profile, recording browser details, listing and
 * running admin tools, and sharing dashboards. Each action resolves the current user from the
 * request through ControllerHelper or ControllerHelperUtils, copies API DTO fields into
 * business-layer DTOs, calls the static business classes, and copies their MessageResults into the
 * response. GetME and PatchMEVUConfiguration build the profile through setupMeObject, while PostME
 * builds a similar object inline. Sign-in and refresh put the token from UserBL.generateAuthToken
 * into the "hl-user-token" cookie, and sign-out deletes that cookie. The OPTIONS actions only add
 * headers and return an empty body.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OAuth;
using ValtaTo.Utilities;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using System.Security.Policy;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using System.Security.Claims;
using Microsoft.AspNetCore.Cors;

namespace ValtaTo.API.V3
{
  /// <summary>
  /// ApiController turns on attribute routing and automatic 400 responses for invalid bound models,
  /// and every action route is relative to API/v3/Account.
  /// </summary>
  [ApiController]
  [Route("API/v3/Account")]
  public class AccountV3Controller : ControllerBase
  {
        /// <summary>
        /// Read from the node configuration when each controller instance is built. It is the base
        /// for the sign-in redirect and the source of the cookie path and domain used at sign-out.
        /// </summary>
        protected string applicationURL = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.apiroot);

        bool inserted = false;

        protected string SSOParameters;

        /// <summary>
        /// Answers the preflight OPTIONS request for BrowserDetails. It only adds the headers
        /// supplied by OptionsHeaderProvider and returns an empty body, so it never touches the
        /// bound details.
        /// </summary>
        [HttpOptions]
        [Route("BrowserDetails")]
        public IActionResult CreateBrowserDetailsOptions(AccountApiDTO_BrowserDetails details)
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Returns the admin tools that AdminToolBL exposes to the logged-in user, each wrapped in
        /// an AccountApiDTO_AdminTool.
        /// </summary>
        [Route("AdminTools")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public List<AccountApiDTO_AdminTool> GetAdminTools()
        {
            var adminTools = new List<AccountApiDTO_AdminTool>();

            var user = ControllerHelper.GetLoggedInUser(Request);

            var adminToolList = AdminToolBL.GetAdminTools(user);

            // A null or empty result from the business layer leaves the list empty, so callers
            // always receive a list and never null.
            if(adminToolList != null && adminToolList.Count() > 0)
            {
                foreach (var adminTool in adminToolList)
                {
                    adminTools.Add(new AccountApiDTO_AdminTool(adminTool));
                }
            }

            return adminTools;
            
        }

        /// <summary>
        /// Uses the same route as GetAdminTools but with PUT, and loads one tool by the Guid posted
        /// in the form fields.
        /// </summary>
        [Route("AdminTools")]
        [HttpPut]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AppApiDTO_GetAdminTool GetAdminTool([FromForm]AccountApiDTO_AdminTool request)
        {
            AppApiDTO_GetAdminTool response = new AppApiDTO_GetAdminTool();

            // A missing Guid throws a FoundationsException, whose hint text is looked up in
            // AdminToolBL's message table under the same key.
            if (request.Guid != null)
            {
                var user = ControllerHelperUtils.getUserFromRequest(Request);

                var adminTool = AdminToolBL.GetAdminTool(request.Guid, user);

                // When no tool comes back for this Guid and user, the response is returned with
                // AdminTool unset and no message added.
                if (adminTool != null)
                {

                    response.AdminTool = adminTool.AdminTool;

                }
            }
            else
            {
                throw new FoundationsException("PARAMETER NOT FOUND", AdminToolBL.Validation_err_message_hints["PARAMETER NOT FOUND"], false);
            }


            return response;

        }

        /// <summary>
        /// Runs an admin tool and returns its result sets twice: as HTML tables in resultAsHtml and
        /// as objects in resultTable. Each failure path adds an Informational MessageResult instead
        /// of throwing, so callers must check MessageResults.
        /// </summary>
        [Route("RunAdminTool")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AppApiDTO_RunAdminTool RunAdminTool([FromForm] DTO_GetAdminTool request)
        {
            AppApiDTO_RunAdminTool response = new AppApiDTO_RunAdminTool();

            if (request != null)
            {
                var user = ControllerHelperUtils.getUserFromRequest(Request);

                // Requires request.AdminTool to be set, because its Guid is read before any
                // further check. The stored tool is loaded for this user.
                var adminTool = AdminToolBL.GetAdminTool(request.AdminTool.Guid, user);

                if (adminTool != null)
                {
                    // The access check uses the AccessType of the stored tool, not the one in the
                    // posted request.
                    if (AdminToolBL.isAccessToRunAdminTool(user, adminTool.AdminTool.AccessType))
                    {
                        // The posted tool DTO, not the stored one, is handed to RunAdminTool.
                        var runAdminToolResults = AdminToolBL.RunAdminTool(request.AdminTool, user);

                        // Only the first message is examined, so RunAdminTool must return at least
                        // one. If that message is Informational, its messages are passed through
                        // unchanged in the else branch and no tables are built.
                        if (runAdminToolResults.MessageResults[0].HelpMessage != Helper.Status.Informational)
                        {
                            // A null DataSet is reported as an SQL error, with the business
                            // layer's displayMessage and the tool's DisplayName appended.
                            if (runAdminToolResults.AdminToolResults != null)
                            {
                                // At least one row across the DataSet is required. A DataSet whose
                                // tables are all empty gets the "No result sets" message instead.
                                if (Helper.GetDataSetRowCount(runAdminToolResults.AdminToolResults) > 0)
                                {
                                    // Build any tables and return to client for display if requested.
                                    StringBuilder reportHTML = new StringBuilder();

                                    // count stops the loop after the second table only when the
                                    // set holds exactly two tables, which is also where the loop
                                    // would end anyway. Every table is therefore rendered; for
                                    // example, three tables give three wrapped tables.
                                    int count = 0;
                                    foreach (DataTable table in runAdminToolResults.AdminToolResults.Tables)
                                    {
                                        // Each table is wrapped in an admin-table-wrapper div and
                                        // followed by two spacer divs, which separate consecutive
                                        // tables in the client view.
                                        reportHTML.Append("<div class='admin-table-wrapper'>");
                                        reportHTML.Append(BuildAdminToolRunResultTable(table));
                                        reportHTML.Append("</div>");
                                        reportHTML.Append("<div class='padding-top-large'></div>");
                                        reportHTML.Append("<div class='padding-top-large'></div>");
                                        // The condition is true on every pass, because the loop is
                                        // iterating those tables. The whole DataSet is converted
                                        // on each pass, so resultTable ends up holding the
                                        // conversion made on the last pass.
                                        if(runAdminToolResults.AdminToolResults.Tables.Count > 0)
                                        {
                                            response.resultTable = AdminToolBL.ConvertDataTableToObjectList(runAdminToolResults.AdminToolResults);
                                        }
                                        count++;

                                        if (runAdminToolResults.AdminToolResults.Tables.Count == 2 && count == 2)
                                            break;
                                    }

                                    // One HTML string holds every rendered table, in DataSet
                                    // order.
                                    response.resultAsHtml = reportHTML.ToString();

                                    // The success message is added only on the path where rows
                                    // exist.
                                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Generic.ToString(), "Successful", Helper.Status.Successful, string.Empty));
                                     
                                }
                                else
                                {
                                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Generic.ToString(), "No result sets returned by the Stored Procedure.", Helper.Status.Informational, string.Empty));
                                }
                            }
                            else
                            {
                                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Generic.ToString(), string.Format("SQL Exception: " + runAdminToolResults.displayMessage + " Procedure Name: " + request.AdminTool.DisplayName), Helper.Status.Informational, string.Empty));
                            }

                        }
                        else
                        {
                            // Informational results from the run replace the response's messages
                            // rather than being appended to them.
                            response.MessageResults = runAdminToolResults.MessageResults;
                        }                       
                    }
                    else
                    {
                        // The user can see the tool but does not have the access type needed to
                        // run it.
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Generic.ToString(), "Admin Procedure access type does not match.", Helper.Status.Informational, string.Empty));
                    }
                }             
                else
                {
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Generic.ToString(), "Admin Procedure not found.", Helper.Status.Informational, string.Empty));
                }
            }
            else
            {
                if (request == null)
                {
                    // A null request gets an Informational message here, whereas GetAdminTool
                    // throws for a missing Guid.
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Generic.ToString(), "PARAMETER NOT FOUND", Helper.Status.Informational, string.Empty));
                }
            }

            return response;
        }

        /// <summary>
        /// Builds an HTML table with one header row of column names and one row per DataRow. Cell
        /// order follows table.Columns.
        /// </summary>
        private string BuildAdminToolRunResultTable(DataTable table)
        {
            var output = new StringBuilder();

            output.Append("<table class='admin-table'>");

            // Write column names
            output.Append("<tr class='admin-row-header'>"); // header
            foreach (DataColumn col in table.Columns)
            {
                // Header cells use td, styled through the admin-row-header class, and column names
                // are HTML-encoded so markup characters in a name show as text.
                output.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(col.ColumnName));
            }

            output.Append("</tr>");

            // Write rows
            foreach (DataRow row in table.Rows)
            {
                output.Append("<tr class='admin-row-data'>"); // data

                foreach (DataColumn col in table.Columns)
                {
                    // Each cell is looked up by column name and encoded with
                    // WebUtility.HtmlEncode, so a value a<b renders as a&lt;b. DBNull converts to
                    // an empty string, which gives an empty cell.
                    output.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(Convert.ToString(row[col.ColumnName])));
                }

                output.Append("</tr>");
            }

            output.Append("</table>");

            return output.ToString();
        }

        /// <summary>
        /// Records the browser a user signs in from. A new row is inserted for an unseen (userId,
        /// fingerprint) pair; otherwise the existing row's CreatedOn is refreshed. The database
        /// write runs on a background task that the method does not await.
        /// </summary>
        [HttpPost]
        [Route("BrowserDetails")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public BrowserApiDto CreateBrowserDetails(AccountApiDTO_BrowserDetails details, Helper.MessageResultFieldTypes messageResultFieldTypes)
        {
            BrowserApiDto response = new BrowserApiDto();
            Task add_browser_task = null;

            DTO_UserBrowserDetails userBrowser = new DTO_UserBrowserDetails();
            userBrowser.Id = details.Id;
            userBrowser.UserAgent = details.userAgent;
            userBrowser.UserId = details.userId;
            userBrowser.IsMobile = details.isMobile;
            userBrowser.ScreenResolution = details.screenResolution;
            userBrowser.Fingerprint = details.fingerprint;
            userBrowser.BrowserName = details.browserName;
            userBrowser.Engine = details.engine;
            userBrowser.BrowserMajorVersion = details.browserMajorVersion;
            userBrowser.BrowserVersion = details.browserVersion;
            userBrowser.OSName = details.OSName;
            userBrowser.OSVersion = details.osVersion;
            // Server local time. On the update path this value becomes the refreshed timestamp of
            // the existing row.
            userBrowser.CreatedOn = DateTime.Now;

            // A match needs both the user id and the fingerprint, so the same user on a new
            // fingerprint gets a new row.
            bool userDetailsAlreadyExists = UserActivityBL.CheckUserDetailsExistsInUserBrowserDetails(userId: details.userId, fingerPrint: details.fingerprint);


            if (userDetailsAlreadyExists == false)
            {
                // Task.Run queues the async write on the thread pool and captures userBrowser, and
                // the request continues without waiting.
                add_browser_task = Task.Run(async () =>
                {
                    await UserActivityBL.CreateBrowserDetails(userBrowser);
                });

            }
            else if (userDetailsAlreadyExists == true)
            {
                add_browser_task = Task.Run(async () =>
                {
                    await UserActivityBL.UpdateBrowserDetailsCreatedOn(userBrowser);
                });
            }

            if (add_browser_task == null)
            {
                throw new FoundationsException("METADATA WITH BAD DATA", "Data is not inserted in database.", false);
            }

            // IsFaulted is read right after the task is scheduled. It is true only if the write
            // has already failed by then, so the response otherwise reports Successful while the
            // write may still be running.
            if (add_browser_task != null && add_browser_task.IsFaulted)
            {
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.AdminProcedureSets.ToString(), "Failed", Helper.Status.Informational, string.Empty));
            }
            else
            {
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.AdminProcedureSets.ToString(), "Successful", Helper.Status.Successful, string.Empty));
            }

            return response;
        }


        /// <summary>
        /// Returns the profile of the effective user. The request-level user is passed as the
        /// proxier, so setupMeObject can tell whether the caller is proxying.
        /// </summary>
        [HttpGet]
        [Route("me")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AccountApiDTO_ME GetME()
        {      
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            // When the caller is proxying, these two lookups can return different users, and
            // setupMeObject treats a differing Id as proxy mode.
            var proxier = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelperUtils.getLoggedInUserFromRequest(Request);

            var mevo = setupMeObject(user, proxier);

            // The success message is added only when both the user and the built profile are
            // non-null.
            if (user != null && mevo != null)
                if (mevo != null)
                    mevo.MessageResults.Add(new MessageResult(ValtaTo.Utilities.Helper.MessageResultFieldTypes.AccountFields.ToString(), "Successful", ValtaTo.Utilities.Helper.Status.Successful, string.Empty));
            return mevo;
        }

        /// <summary>
        /// Issues a new auth token for the caller, removes the token that authenticated this
        /// request, and writes the new token to the cookie.
        /// </summary>
        [HttpGet]
        [RequiresAuthentication]
        [Route("token/refresh")]
        public AccountApiDTO_RefreshToken refreshAuthToken()
        {
            var response = new AccountApiDTO_RefreshToken();
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            var loggedInUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUserFromRequest(Request);
            // The request-level user is preferred over the context user, and getUserFromRequest is
            // the last fallback when both are null.
            user = loggedInUser ?? user;
            if (user == null)
            {
                // Try direct extraction as last-resort to ensure caller provides valid token
                user = ControllerHelperUtils.getUserFromRequest(Request);
            }
            // The null-conditional access keeps logging working before the null check below.
            TracerHelper.Info("Refresh token requested by:" + user?.FirstName, "Platform", "refreshAuthToken");
            
            if (user != null)
            {
                // Derive device id from headers if provided; default to "FoundationsAPI"
                string deviceId = string.Empty;
                // When the header repeats, only its first value is used. A missing or empty header
                // falls back to "FoundationsAPI", so a header deviceId: tablet-1 yields a token
                // for (user.Id, "tablet-1").
                if (Request.Headers.ContainsKey("deviceId"))
                {
                    deviceId = Request.Headers["deviceId"].FirstOrDefault();
                }

                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = "FoundationsAPI";
                }

                // Generate new auth token for the user/device pair
                response.data = UserBL.generateAuthToken(user.Id, deviceId);
                // Best-effort: delete the token we used to authenticate this request
                var usedToken = ControllerHelperUtils.extractAuthTokenFromHeader(Request.HttpContext.Request);
                // The old token is deleted only after the new one has been generated. If
                // generation throws, the caller still holds a working token.
                if (!string.IsNullOrEmpty(usedToken))
                {
                    UserBL.deleteAuthToken(usedToken, user.Id, false);
                }

                // Update cookie with the new token
                ControllerHelperUtils.setHLUsertokeninCookies(Response, response?.data.ToString() ?? "");

                return response;
            } else
            {
                // No user could be resolved from any of the three lookups, so the request is
                // rejected as Unauthorized.
                throw new FoundationsException(HttpStatusCode.Unauthorized, "Current user not found", "",false);
            }
        }

        /// <summary>
        /// Preflight handler for the VUConfiguration PATCH. It only adds the option headers.
        /// </summary>
        [HttpOptions]
        [Route("me/VUConfiguration")]
        public IActionResult PatchMEVUConfigurationOption()
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Stores the expanded or collapsed state of each visual unit, then returns a fresh profile
        /// built with the user as their own proxier. Proxy mode in that profile therefore depends
        /// only on proxyMasterUserName.
        /// </summary>
        [HttpPatch]
        [Route("me/VUConfiguration")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AccountApiDTO_ME PatchMEVUConfiguration([FromBody] AccountApiDTO_ME me)
        {
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            bool bResult = true;

            // Requires me.vuConfiguration to be present. Expanded true is stored as collapsed "N"
            // and Expanded false as "Y".
            foreach (AccountAPIDTO_VisualUnitConfiguration vuConfiguration in me.vuConfiguration)
            {
                // Because && short-circuits, once a call returns false the remaining units are not
                // written. With three entries whose second call fails, the third is skipped.
                bResult = bResult && UserVisualUnitBL.SetUserVisualUnit_Collapsed(vuConfiguration.vuId, vuConfiguration.Expanded ? "N" : "Y", user);
            }

            var mevo = setupMeObject(user, user);
            return mevo;
        }

        /// <summary>
        /// Preflight handler for the me route that the PUT on me uses.
        /// </summary>
        [HttpOptions]
        [Route("me")]
        public IActionResult PostMEOption()
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Updates the names, organization and provider id, and the developer mode flag when it
        /// differs from the cached preference. It returns the request body unchanged, not values
        /// re-read from storage.
        /// </summary>
        [HttpPut]
        [Route("me/generalSettings")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AccountApitDTO_GeneralSettings GeneralSettings([FromBody] AccountApitDTO_GeneralSettings request)
        {
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            var generalsettings = new DTO_GeneralSettings
            {
                firstName = request.firstName,  lastName = request.lastName,  
                OrganizationName = request.OrganizationName,  NationalProviderID = request.NationalProviderID, developerMode = request.developerMode };

            // The cached user preference is updated as well as the stored one, so later reads of
            // user.userprefs in this request see the new flag.
            if (request.developerMode != user.userprefs.DeveloperMode )
            {
                if (generalsettings.developerMode != null)
                {
                    user.userprefs.DeveloperMode = (bool)generalsettings.developerMode;
                }
                UserBL.SetUserPreference(user.Id, typeof(bool), Helper.UserPreference.DeveloperMode, request.developerMode);
            }
            // The name update runs whether or not developer mode changed.
            UserBL.UpdateUserName(generalsettings, user); 
            
            return request;
        }

        /// <summary>
        /// Password fields arrive encrypted and are decrypted with UserBL.Decrypt. A null or empty
        /// field becomes an empty string without calling Decrypt.
        /// </summary>
        [HttpPut]
        [Route("me/password")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AccountApitDTO_GeneralPassword GeneralPassword([FromBody] AccountApitDTO_GeneralPassword request)
        {
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            AccountApitDTO_GeneralPassword passwordResponse = new AccountApitDTO_GeneralPassword();

            var generalpassword = new DTO_GeneralPassoword
            {
                oldPassword = request.oldPassword.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(request.oldPassword),
                newPassword = request.newPassword.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(request.newPassword),
                ReenterPassword = request.ReenterPassword.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(request.ReenterPassword),
                ForceUserToChangePassword = request.ForceUserToChangePassword
            };

            var dtoGeneralPassword = UserBL.UpdateUserPassword(generalpassword, user);
            // Only the messages of the update result are returned, never the password values.
            passwordResponse.MessageResults = dtoGeneralPassword.MessageResults;


            // unset forced change from user local cached if successfulyy updated to reflect at all places like /me otherwisew when called to verify th result
            // its still get forced password change [as it is cached]
            if (dtoGeneralPassword.ForceUserToChangePassword == false)
            {
                user.ForceUserToChangePassword = false;
                // Storing the updated user under HLUSERCONTEXT is what lets later code in this
                // request read the cleared flag.
                HttpContext.Items["HLUSERCONTEXT"] = user;
            }

            return passwordResponse;
        }

        /// <summary>
        /// Saves the four email notification flags. Each flag becomes null when the user has no
        /// preferences, otherwise the request value, before Helper.ConvertToBool converts it. The
        /// request is echoed back.
        /// </summary>
        [HttpPut]
        [Route("me/notifications")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AccountApitDTO_Notifications GeneralNotifications([FromBody] AccountApitDTO_Notifications request)
        {
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            var notifications = new DTO_GeneralNotifications { 
                emailSummaryReport = Helper.ConvertToBool(user.userprefs == null ? null : request.emailSummaryReport),
                emailNewNotes = Helper.ConvertToBool(user.userprefs == null ? null : request.emailNewNotes),
                emailNewDictValues = Helper.ConvertToBool(user.userprefs == null ? null : request.emailNewDictValues),
                emailListenerActivity = Helper.ConvertToBool(user.userprefs == null ? null : request.emailListenerActivity)
            };
            UserBL.UpdateUserNotifications(notifications, user);

            return request;
        }

        /// <summary>
        /// Saves the whole account form, then builds the profile response inline. It differs from
        /// setupMeObject in four ways: the provider id is not defaulted to "", Custom users get an
        /// empty personalization dictionary, preferences are loaded only when null, and
        /// DeveloperMode is not set.
        /// </summary>
        [HttpPut]
        [Route("me")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public AccountApiDTO_ME PostME([FromBody] AccountApiDTO_ME request)
        {
            AccountApiDTO_ME response = new AccountApiDTO_ME();

            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            var loggedInUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelperUtils.getLoggedInUserFromRequest(Request);
            AccountApiDTO_AccountInfo ainfo = new AccountApiDTO_AccountInfo();
            // ainfo ends up as the same object as request.AccountInfo, so setting DisplayMode
            // below writes into the request. AccountInfo must not be null.
            ainfo = request.AccountInfo;

            ainfo.DisplayMode = request.DisplayMode;

            // If fav workspace changed and we have a new value set it
            if (request.UserFavWorkspace != user.userprefs?.UserFavWorkspace)
            {
                // The user is also passed so the business layer has the caller's context for the
                // write.
                UserPreferencesBL.SetUserPreferencex(user.Id, Helper.UserPreference.UserFavWorkspace, request.UserFavWorkspace,user);
            }

            // With no preferences loaded, the ?. yields null, so any non-null requested value
            // differs and is written.
            if (request.DeveloperMode!=user.userprefs?.DeveloperMode)
            {
                UserBL.SetUserPreference(user.Id, typeof(bool), Helper.UserPreference.DeveloperMode, request.DeveloperMode);
            }

            // Password fields are decrypted the same way as in GeneralPassword, with empty input
            // kept empty.
            var acctInfo = new DTO_AccountInfo
            {
                name = ainfo.name,  firstName = ainfo.firstName, lastName = ainfo.lastName,
                email = ainfo.email, isExternalEmail = ainfo.isExternalEmail, OrganizationName = ainfo.OrganizationName,
                NationalProviderID = ainfo.NationalProviderID,
                oldPassword = ainfo.oldPassword.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(ainfo.oldPassword),
                newPassword = ainfo.newPassword.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(ainfo.newPassword),
                ReenterPassword = ainfo.ReenterPassword.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(ainfo.ReenterPassword),
                ForceUserToChangePassword = ainfo.ForceUserToChangePassword,
                emailSummaryReport = ainfo.emailSummaryReport,
                emailNewNotes = ainfo.emailNewNotes,
                emailNewDictValues = ainfo.emailNewDictValues,
                emailListenerActivity = ainfo.emailListenerActivity,
                engine = ainfo.engine,
                UserAttributes = ainfo.UserAttributes,
                DisplayMode = ainfo.DisplayMode,

            };

            // Only the messages are taken from the update result. The profile fields below come
            // from the in-memory user whether or not the update succeeded.
            DataTransferObjects.Response_UserUpdate userUpdateResult = UserBL.UpdateUserSettings(acctInfo, user);
            response.MessageResults = userUpdateResult.MessageResults;

            // Proxy mode means either the caller is acting as another user (ids differ, role Out)
            // or someone else is proxying as this user (proxyMasterUserName set, role In). For
            // example, logged-in id 7 with user id 12 gives "You [..] are proxying as ..".
            var bIsProxyMode = (user.Id != loggedInUser.Id || !string.IsNullOrEmpty(user.proxyMasterUserName));
            string proxyMessage = ((user.Id != loggedInUser.Id) ? String.Format("You [{0}] are proxying as {1}",loggedInUser.FullName, user.FullName) :
                                   !string.IsNullOrEmpty(user.proxyMasterUserName) ? String.Format("{0} is proxying as you [{1}]",user.proxyMasterUserName, user.FullName) : "");

            List<string> features = new List<string>();
            features = user.AvailableFeatureAccess();

            response.id = user.Id;
            response.userTypeNum = user.UserTypeNum;
            response.engineversion = user.engineversion;
            // "home" is the fallback workspace when no preferences are loaded.
            response.UserFavWorkspace = user.userprefs == null ? "home" : user.userprefs.UserFavWorkspace;
            response.AccountInfo = new AccountApiDTO_AccountInfo
            {
                name = user.FullName,
                firstName = user.FirstName,
                lastName = user.LastName,
                email = String.IsNullOrEmpty(user.EmailAddress) ? user.ExternalUserEmail : user.EmailAddress,
                isExternalEmail = String.IsNullOrEmpty(user.EmailAddress),
                OrganizationName = user.OrganizationName,
                NationalProviderID = user.NationalProviderID,
                emailSummaryReport = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailSummaryReport),
                emailNewNotes = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailNewNotes),
                emailNewDictValues = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailNewDictValues),
                emailListenerActivity = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailListenerActivity),
                engine = Helper.ConvertToBool(user.engineversion),

            };
            response.privileges = features;
            response.type = user.UserTypeNum.ToString();
            response.typeNumber = (int)user.UserTypeNum;
            response.roles = new List<string> { user.PrimaryRole.Name };
            response.proxyInfo = new AccountAPI_ProxyInformation
            {
                isProxyMode = bIsProxyMode,
                proxyMessage = proxyMessage,
                proxyRole = ((user.Id != loggedInUser.Id) ? Helper.ProxyRole.Out :
                                        !string.IsNullOrEmpty(user.proxyMasterUserName) ? Helper.ProxyRole.In : Helper.ProxyRole.Unknown)
            };
            response.showHelpExpanded = UserBL.GetnUpdateShowHelpPreference(user);

            response.ForceUserToChangePassword = user.ForceUserToChangePassword;


            
            // Non-Custom users get their personalization from MetaDataBL only when none is cached.
            // Custom users get an empty dictionary. The result is stored on the user object for
            // later calls.
            user.personalizationInfo = user.UserTypeNum != Helper.UserType.Custom ? user.personalizationInfo == null ? MetaDataBL.GetPersonalizationInfo(user.PrimaryRole.Id, user) : user.personalizationInfo : new Dictionary<string, List<string>>();

            response.UserAttributes = (user.GetUserAttributes()).Select(x => new AccountApiDTO_UserAttributes(x)).ToList();
            response.personalizationInfo.Value = user.personalizationInfo ?? new AccountAPI_PersonalizationInfo(new Dictionary<string, List<string>>()).Value;
            response.DisplayMode = user.DisplayMode;

            response.ReleasePopupShown = user.ReleasePopupShown ;


            // The attribute id comes from the ProviderId app setting, default "-1". In proxy mode
            // it is read from the user being acted as, otherwise from the logged-in user.
            List<DTO_UserAttribute> attributes = null;
            if (bIsProxyMode)
                attributes = user.GetUserAttributes(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "-1")));
            else
                attributes = loggedInUser.GetUserAttributes(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "-1")));

            // The first key value of the first attribute becomes providerId. No attributes, or
            // null KeyValues, gives -1.
            response.providerId = (attributes != null && attributes.Count > 0 && attributes.First().KeyValues != null) ? attributes.First().KeyValues[0] : -1;


            return response;
            
        }


        /// <summary>
        /// Preflight handler for the registration POST on the controller root.
        /// </summary>
        [Route("")]
        [HttpOptions]
        public IActionResult RegisterOptions()
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Registers a new user. Text fields default to empty strings and both passwords are
        /// decrypted. A null body still reaches userBL.Register with a default request. Failures
        /// are traced and audited but still returned as a normal response with their messages.
        /// </summary>
        [HttpPost]
        [Route("")]       
        public AccountApiDTO_Register Register([FromBody] AccountApiDTO_User userInfo)
        {
            DataTransferObjects.Request_UserRegister request = new DataTransferObjects.Request_UserRegister();
            AccountApiDTO_Register response = new AccountApiDTO_Register();
            UserBL userBL = new UserBL();

            try
            {
                if (userInfo != null)
                {
                    request.FirstName = userInfo.firstName ?? String.Empty;
                    request.LastName = userInfo.lastName ?? String.Empty;
                    request.EmailAddress = userInfo.emailAddress ?? String.Empty;
                    request.Password = userInfo.password.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(userInfo.password);
                    request.ReenterPassword = userInfo.ReenterPassword.IsNullOrEmpty<char>() ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(userInfo.ReenterPassword);
                    request.RoleId = userInfo.roleId;
                    request.DomainSlashUserid = userInfo.DomainSlashUserid ?? string.Empty;
                    request.NationalProviderID = userInfo.NationalProviderID ?? string.Empty;
                    request.OrganizationName = userInfo.OrganizationName ?? string.Empty;
                    request.SiteCode = userInfo.SiteCode ?? string.Empty;
                    request.ReCaptchaVerified = userInfo.ReCaptchaVerified;
                    request.AgreeTOS = userInfo.AgreeTOS;
                    request.authSource = userInfo.authSource;
                }
                // Only the role id is logged, before registration runs.
                TracerHelper.Info("Registration Role : " + request.RoleId.ToString(), "Platform", "Register");
                var regResponse = userBL.Register(request);

                // Converts the status to text for the response. The same status is also appended
                // to the audit entry.
                string userstatus = Convert.ToString(regResponse.UserStatus);

                if (regResponse.OperationStatus != MessageStatus.StatusType.Success)
                {
                    // Message texts are appended with no separator. For example, messages "Weak."
                    // and "Taken." give "Registration failed for user:<email>.Weak.Taken.".
                    string err_msg = "Registration failed for user:" + request.EmailAddress + ".";

                    TracerHelper.Info(err_msg, "Platform", "Register");
                    foreach (var item in regResponse.MessageResults)
                    {
                        if (item.Message != null)
                        {
                            err_msg += item.Message;
                            TracerHelper.Info(item.Message, "Platform", "Register");
                        }
                    }

                    // The audit entry has no user attached, because registration failed.
                    AuditBL.AddAudit(null, AuditType.RegistrationFailed, err_msg + " with status as - " + regResponse.UserStatus, null);

                }

                response.MessageResults = regResponse.MessageResults;
                response.userStatus = userstatus;
            }
            catch
            {
                // Every exception from the block above, including FoundationsException, is
                // replaced by this generic 500 error.
                throw new FoundationsException(HttpStatusCode.InternalServerError, "Error In creating User", "Error in creating a new user",false);
            }
            return response;
        }

        /// <summary>
        /// Lists who a dashboard is shared with. The dashboard id comes from the form fields, and
        /// each business-layer entry is mapped through the ApiDTO_ShareUserInfo constructor.
        /// </summary>
        [HttpPost]
        [Route("SharedUsers_Dashboard")]        
        [RequiresAuthentication]
        [AuditThisAPICall]
        public List<ApiDTO_ShareUserInfo> GetSharedUsers_Dashboard([FromForm] ApiDTO_DashboardId request)
        {
            List<ApiDTO_ShareUserInfo> users = new List<ApiDTO_ShareUserInfo>();
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            if (user != null)
            {
                users = new List<ApiDTO_ShareUserInfo>(UserDashBoardBL.GetSharedUsers_Dashboard(request.dashBoardId, user)
                    .Select(user => new ApiDTO_ShareUserInfo(user)));
            }
            else
            {
                // A null user throws, with the hint looked up in UserDashBoardBL's message table
                // under the same key.
                throw new FoundationsException("Sorry, Failed to found shared users", UserDashBoardBL.Validation_err_message_hints["Sorry, Failed to found shared users"], false);
            }

            return users;
        }

        /// <summary>
        /// Copies share entries field by field. A null list yields a single entry carrying an
        /// UNAUTHORIZED ACCESS message with CorruptedData status instead of an empty list.
        /// </summary>
        private List<ApiDTO_ShareUserInfo> MapUserInfo(List<DTO_ShareUserInfo> list)
        {
            List<ApiDTO_ShareUserInfo> newList = new List<ApiDTO_ShareUserInfo>();
            if (list == null)
            {
                ApiDTO_ShareUserInfo response = new ApiDTO_ShareUserInfo();
                response.MessageResults.Add(new MessageResult("SharedUsers", "UNAUTHORIZED ACCESS", Helper.Status.CorruptedData, string.Empty));
                newList.Add(response);
                return newList;
            }

            foreach (DTO_ShareUserInfo shareUserInfo in list) {
                ApiDTO_ShareUserInfo ShUserinf = new ApiDTO_ShareUserInfo();
                ShUserinf.UserId = shareUserInfo.UserId;
                ShUserinf.FirstName = shareUserInfo.FirstName;
                ShUserinf.LastName = shareUserInfo.LastName;
                ShUserinf.FullName = shareUserInfo.LastName;                
                ShUserinf.EmailAddress = shareUserInfo.EmailAddress;
                ShUserinf.ShareType = shareUserInfo.ShareType;
                newList.Add(ShUserinf);
            }
            return newList;
        }
      

        /// <summary>
        /// Returns a redirect to the sign-in fragment of the UX page under applicationURL.
        /// </summary>
        private async Task<IActionResult> GetOpenIDUserData(string access_token)
        {

            return Redirect(applicationURL + "/ux/index.html#signin");

        }

        /// <summary>
        /// Builds the profile returned by GetME and PatchMEVUConfiguration. Both arguments and
        /// user.PrimaryRole must be non-null. The method writes personalizationInfo back onto user,
        /// so the same user object carries it to later calls.
        /// </summary>
        protected AccountApiDTO_ME setupMeObject(DataTransferObjects.DTO_User user, DataTransferObjects.DTO_User proxier)
        {
            // Same proxy rule as in PostME. An id mismatch means the proxier is acting as user;
            // otherwise a non-empty proxyMasterUserName means someone is acting as this user.
            Boolean bIsProxyMode = (user.Id != proxier.Id || !string.IsNullOrEmpty(user.proxyMasterUserName));

            string proxyMessage = ((user.Id != proxier.Id) ? String.Format("You [{0}] are proxying as {1}", proxier.FullName, user.FullName) :
                                   !string.IsNullOrEmpty(user.proxyMasterUserName) ? String.Format("{0} is proxying as you [{1}]", user.proxyMasterUserName, user.FullName) : "");

            List<string> features = new List<string>();
            features = user.AvailableFeatureAccess();

            AccountApiDTO_ME mevo = new AccountApiDTO_ME();

            mevo.id = user.Id;
            mevo.userTypeNum = user.UserTypeNum;
            mevo.engineversion = user.engineversion;
            mevo.UserFavWorkspace = user.userprefs == null ? "home" : user.userprefs.UserFavWorkspace;
            mevo.AccountInfo = new AccountApiDTO_AccountInfo
            {
                name = user.FullName,
                firstName = user.FirstName,
                lastName = user.LastName,
                email = String.IsNullOrEmpty(user.EmailAddress) ? user.ExternalUserEmail : user.EmailAddress,
                isExternalEmail = String.IsNullOrEmpty(user.EmailAddress),
                OrganizationName = user.OrganizationName,
                NationalProviderID =  (user.NationalProviderID == null) ? "" : user.NationalProviderID,
                emailSummaryReport = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailSummaryReport),
                emailNewNotes = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailNewNotes),
                emailNewDictValues = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailNewDictValues),
                emailListenerActivity = Helper.ConvertToBool(user.userprefs == null ? null : user.userprefs.EmailListenerActivity),
                engine = Helper.ConvertToBool(user.engineversion)
            };
            mevo.privileges = features;
            mevo.type = user.UserTypeNum.ToString();
            mevo.typeNumber = (int)user.UserTypeNum;
            mevo.roles = new List<string> { user.PrimaryRole.Name };
            mevo.proxyInfo = new AccountAPI_ProxyInformation
            {
                isProxyMode = bIsProxyMode,
                proxyMessage = proxyMessage,
                proxyRole = ((user.Id != proxier.Id) ? Helper.ProxyRole.Out :
                                        !string.IsNullOrEmpty(user.proxyMasterUserName) ? Helper.ProxyRole.In : Helper.ProxyRole.Unknown)
            };
            mevo.showHelpExpanded = UserBL.GetnUpdateShowHelpPreference(user);


            mevo.ForceUserToChangePassword = user.ForceUserToChangePassword;

            // For non-Custom users, personalization is loaded when it is null or empty; for
            // example, a cached empty dictionary triggers a reload. Custom users get null here,
            // which the line below replaces.
            user.personalizationInfo = user.UserTypeNum != Helper.UserType.Custom ? (user.personalizationInfo == null ||  user.personalizationInfo.Count == 0) ? MetaDataBL.GetPersonalizationInfo(user.PrimaryRole.Id, user) : user.personalizationInfo : null;


            mevo.UserAttributes = (user.GetUserAttributes()).Select(x => new AccountApiDTO_UserAttributes(x)).ToList();
            // The assignment inside ?? stores a new empty dictionary on the user, so the user and
            // the response share that one instance.
            mevo.personalizationInfo.Value = user.personalizationInfo ?? (user.personalizationInfo = new Dictionary<string, List<string>>());
            mevo.DisplayMode = user.DisplayMode;

            mevo.ReleasePopupShown = user.ReleasePopupShown;

            List<DTO_UserAttribute> attributes = null;
            // The attribute source follows the proxy rule, as in PostME.
            if (bIsProxyMode)
                attributes = user.GetUserAttributes(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "-1")));
            else
                attributes = proxier.GetUserAttributes(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "-1")));

            mevo.providerId = (attributes != null && attributes.Count > 0 && attributes.First().KeyValues != null) ? attributes.First().KeyValues[0] : -1;

            // Defaults to false when no preferences are loaded or the flag is null.
            mevo.DeveloperMode = user.userprefs?.DeveloperMode ?? false;
            return mevo;
        }



        /// <summary>
        /// Saves the dashboard's share list. An empty MessageResults means success, in which case
        /// the dashboard is reloaded to return the current shared users, their count and their
        /// display names.
        /// </summary>
        [HttpPut]
        [Route("ShareDashBoard_Users")]
        
        [RequiresAuthentication]
        public AccountApiDTO_ShareDashboard_User ShareDashBoard_Users([FromForm] AccountApiDTO_ShareDashboard_UserRequest request)
        {
            AccountApiDTO_ShareDashboard_User response = new AccountApiDTO_ShareDashboard_User();
            var user = ControllerHelper.GetLoggedInUser(Request);
            response.MessageResults = UserDashBoardBL.UpdateSharedUsers_Dashboard(request.userId, request.dashBoardId, user);

            if (response.MessageResults.Count == 0)
            {
                // The workspace id is read from the wsid cookie and is needed to load the
                // dashboard.
                string wsid_str = ControllerHelperUtils.GetRequestFieldValue("wsid",
                    Helper.RequestMethodType.Cookies, HttpContext);

                var dashboard = UserDashBoardBL.GetUserDashBoard(request.dashBoardId, user, wsid_str);
                // Starts from the RecentlyShared list.
                List<DTO_ShareUserInfo> list = dashboard.db.GetUserShare_List(Helper.DashBoardShareType.RecentlyShared);
                // The comparison is exact and case-sensitive, so entries marked "Shared" or
                // "Personal" are kept and any other ShareType is dropped.
                var filteredList = list.Where(x => x.ShareType == "Shared" || x.ShareType == "Personal").ToList();
                var count = filteredList.Count();

                response.SharedUsers = filteredList;
                response.sharedUsersCount =  count;

                var usersName = new List<string>();
                foreach ( DTO_ShareUserInfo shareUserInfo in filteredList)
                {
                  // A null name part becomes empty text, so FirstName "Ana" with a null LastName
                  // gives "Ana ".
                  var userName =  $"{shareUserInfo.FirstName} {shareUserInfo.LastName}";
                  usersName.Add(userName);
                }
                response.sharedUsersName = usersName;
            }

            return response;
        }

        /// <summary>
        /// Returns the features the logged-in user can access. Any failure is logged through
        /// ErrorHandler and rethrown as a generic 500.
        /// </summary>
        [HttpGet]
        [Route("GetACL")]        
        [RequiresAuthentication]
        public HLResponse GetACL()
        {
            try
            {
                HLResponse response = new HLResponse();

                var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);


                response.data = user.AvailableFeatureAccess();

                return response;
            }
            catch (Exception ex)
            {
                // The user is looked up again because the try block's variable is out of scope
                // here. "token-based-user" is logged when no user resolves.
                var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
                string userName = "token-based-user";

                if (user != null)
                {
                    userName = user.FullName;
                }

                ErrorHandler.AppHandleError(ex, userName);

                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError.ToString(),"",false);
            }
        }

        [HttpOptions]
        [Route("SignIn")]
        public IActionResult LogOnOptions()
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Signs a user in with email and encrypted password. On success it issues a token for the
        /// "Web/API/Postman" device and sets the cookie. On failure it returns Status false with
        /// the business layer's message. Unexpected exceptions become a generic failure response,
        /// and FoundationsException passes through.
        /// </summary>
        [HttpPost]
        [Route("SignIn")]
        public AccountApiDTO_Token LogOn([FromBody] AccountApiDTO_RequestUserSignIn userInfo)
        {
            DataTransferObjects.Request_UserSignIn request = new DataTransferObjects.Request_UserSignIn();

            request.authSource = Helper.Authentication.None; // set for all

            AccountApiDTO_Token response = new AccountApiDTO_Token();
            UserBL userBL = new UserBL();

            try
            {
                if (userInfo != null)
                {
                    request.EmailAddress = userInfo.EmailAddress ?? string.Empty;
                    // The password arrives encrypted and is decrypted before sign-in, and a null
                    // result falls back to an empty string.
                    request.Password = UserBL.Decrypt(userInfo.Password) ?? string.Empty;
                }

                 // A new workspace id is generated for every sign-in and handed to SignIn.
                 var wsid = Guid.NewGuid().ToString();

                // run user through sign in process

                DataTransferObjects.Response_UserSignIn responseUserSignIn = ValtaTo.BusinessLayer.UserBL.SignIn(request, wsid);
                if (responseUserSignIn.Status.OperationStatus == MessageStatus.StatusType.Success)
                {
                    // Let's clean up anything left over
                    var task = new Task(() => VisualUnitBL.DeleteTempVisualUnit(responseUserSignIn.Userid));
                    // The cleanup of temporary visual units is started and not awaited, so its
                    // exceptions never reach this method.
                    task.Start();

                    DTO_User user = new DTO_User();  
                    user.Id = responseUserSignIn.Userid;


                    Request.HttpContext.Response.StatusCode = 200;

 
                    // The device id is fixed here, whereas refreshAuthToken takes it from a
                    // header.
                    response.data = UserBL.generateAuthToken(responseUserSignIn.Userid, "Web/API/Postman");
                    ControllerHelperUtils.setHLUsertokeninCookies(Response, response?.data.ToString() ?? "");

                    response.Status = true;
                }
                else
                {
                    MessageStatus statusRes = responseUserSignIn.Status;
                    response.Status = false;
                    response.data = "Sorry, sign in failed. ";
                    response.data += statusRes.OperationResult.Message;
                    TracerHelper.Info(statusRes.OperationResult.Message, "Platform", "LogOn");
                }
                // Messages are copied on both the success and the failure path.
                response.MessageResults = responseUserSignIn.MessageResults;
            }
            catch(FoundationsException) {
                throw; // Just pass-through
            }
            catch (Exception ex)
            {
                // Only the email address identifies the failing request in the error log.
                TracerHelper.Error("Catching exception in v3/signin", "Platform", "LogOn");
                ErrorHandler.UIHandleError(ex, "--v3/logon--:" + request.EmailAddress);
                response.data = "Sorry, sign in failed. ";
                response.MessageResults.Add(new MessageResult(ValtaTo.Utilities.Helper.MessageResultFieldTypes.AccountFields.ToString(), "Sorry, sign in failed.", ValtaTo.Utilities.Helper.Status.Informational, string.Empty));
            }

            return response;
        }

        [HttpOptions]
        [Route("SignOut")]
        public IActionResult SignOutOptions()
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Signs the caller out. It first clears any proxy on the context user, then signs out the
        /// header token for the request-level user, then deletes the token cookie.
        /// </summary>
        [HttpPost]
        [Route("SignOut")]
        [RequiresAuthentication]
        public async Task<ApiDTO_Bool> IdentitySignout()
        {
            ApiDTO_Bool response = new ApiDTO_Bool();
            UserBL userBL = new UserBL();
            var currentuser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            var user = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUserFromRequest(Request);
            
            if (currentuser == null)
            {
                TracerHelper.Error("SignOut is called without UserContext", "Platform", "IdentitySignout");
                TracerHelper.Error("Clearing Cookie from SignIn.aspx page", "Platform", "IdentitySignout");
                // Without a user context nothing is cleared and the cookie is left in place.
                throw new FoundationsException("SignOut is called without UserContext", "", false);
            }
            else
            {
             userBL.ClearProxy(currentuser);
            }


            // Sign-out uses the token from the Authorization header, not the cookie.
            DataTransferObjects.Response_UserSignOut responseUserSignOut = ValtaTo.BusinessLayer.UserBL.SignOut(ControllerHelperUtils.extractAuthTokenFromHeader(Request.HttpContext.Request), user);

            var appuri = new Uri(applicationURL);            
            // A browser removes a cookie only when the delete carries the same Path and Domain the
            // cookie was set with, so these options are derived from applicationURL.
            var opts = new CookieOptions
            {
                HttpOnly = true,  // Do not set expiration
                Secure = true,
                Path = ControllerHelperUtils.GetCookiePath(appuri),
            };

            // When the helper returns null, no Domain is set and the delete targets a host-only
            // cookie.
            string? cookieDomain = ControllerHelperUtils.GetCookieDomain(appuri);
            if (cookieDomain != null)
            {
                opts.Domain = cookieDomain;
            }
            Response.Cookies.Delete("hl-user-token", opts);         

            // The cookie is deleted whatever the result, and Value reports only whether SignOut
            // succeeded.
            response.Value = responseUserSignOut.Status.OperationStatus == MessageStatus.StatusType.Success;
            return response;
        }



        /// <summary>
        /// Encrypts the supplied string with UserBL.Encrypt and returns it in data.
        /// </summary>
        [HttpGet]
        [Route("GetEncryptedString")]
        public HLResponse GetEncryptedString([FromForm] string decryptedString)
        {
            HLResponse response = new HLResponse();
            UserBL userBL = new UserBL();

            string encryptedString = UserBL.Encrypt(decryptedString);

            response.data = encryptedString;

            return response;
        }

 

        /// <summary>
        /// Returns the hl-user-token cookie value. Callers that authenticate only by header, with
        /// no cookie, get an empty string.
        /// </summary>
        [HttpGet]
        [Route("GetCurrentAuthToken")]
        [RequiresAuthentication]
        public AccountApiDTO_CurrentToken GetCurrentAuthToken()
        {
            AccountApiDTO_CurrentToken response = new AccountApiDTO_CurrentToken();

            string hlUserToken = string.Empty; 
          
                if (Request.Cookies.TryGetValue("hl-user-token", out var value))
                {
                    hlUserToken = value;
                }       
            
            response.data = hlUserToken;
            return response;
        }
    }

}
