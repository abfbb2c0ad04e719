/*
 * Static helpers that controllers call to read request data, write the auth cookie, build error
 * responses and render HTML fragments for dashboard visual units. The request readers pull values
 * from HttpContext.Items, headers, cookies, the query string or the form, and return null or an
 * empty string when a value is absent. The HTML builders take a DTO_VisualUnit and emit nested
 * markup whose element ids embed the visual unit id, so client script can address each part.
 * BuildSingleVisualUnitInfo embeds the tooltip from BuildVisualUnitTooltipHelp, which calls the
 * business layer for user names and implicit filters. The cookie writer derives the cookie domain
 * and path from the configured base URL through GetCookieDomain and GetCookiePath, and no fields
 * are declared, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Net;


namespace ValtaTo.PresentationLayer.ControllerHelpers
{
    /// <summary>
    /// Holds only static members, so callers use it without an instance; the nested
    /// ExploreFilterable type is a plain property bag.
    /// </summary>
    public class ControllerHelperUtils
    {
        /// <summary>
        /// Reads the user that earlier request handling stored in HttpContext.Items under the
        /// HLUserContext key, and returns null when that key is absent. A stored value that is not
        /// a DTO_User makes the cast throw InvalidCastException.
        /// </summary>
        [Obsolete("ControllerHelperUtils.getUserFromRequest is deprecated. Please use this.Request.GetLoggedInUser(). This method will be obsolete by 22.12.")]
        public static DTO_User getUserFromRequest(HttpRequest request)
        {
            // The initial object is discarded, because TryGetValue overwrites it and sets it to
            // null when the key is missing.
            object user = new object();
            if (request.HttpContext.Items.TryGetValue("HLUserContext", out user))
            {
                var userInfo = (DTO_User)user;
                return userInfo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the token as the hl-user-token cookie with HttpOnly, Secure and SameSite=Strict.
        /// The browser therefore keeps it from page script, sends it only over HTTPS and sends it
        /// only on same-site requests. Its lifetime in minutes comes from the
        /// tokenExpirationInterval app setting.
        /// </summary>
        public static void setHLUsertokeninCookies(HttpResponse Response, string token)
        {
            // The configured base URL decides both Domain and Path, and new Uri throws if the
            // setting is null or not an absolute URL.
            var stagingUrl = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.BaseUrl);
            // The value is unboxed to int and used as minutes for MaxAge below; for example 15
            // gives a cookie that expires after 900 seconds.
            var tokenExpirationInterval = (int)AppSettingBL.GetAppSettingValue("tokenExpirationInterval", "15", false);
            Uri uri = new Uri(stagingUrl);
            // Path follows the base URL path, so an app hosted under /app only gets the cookie
            // back on requests under /app.
            CookieOptions cookieOptions = new CookieOptions
            {
                HttpOnly = true,
                Secure = true,
                SameSite = SameSiteMode.Strict,
                MaxAge = TimeSpan.FromMinutes(tokenExpirationInterval),
                Path = GetCookiePath(uri)
            };

            // Localhost yields null, which leaves Domain unset so the browser ties the cookie to
            // the exact host. Any other host sets Domain, which also sends the cookie to that
            // host's subdomains.
            string domain = GetCookieDomain(uri);
            if (domain != null)
            {
                cookieOptions.Domain = domain;
            }

            Response.Cookies.Append("hl-user-token", token, cookieOptions);
        }

        /// <summary>
        /// Returns the first value of the hl-user-token request header, or an empty string when the
        /// header is missing or empty, so the result is never null.
        /// </summary>
        public static string extractAuthTokenFromHeader(HttpRequest httpContext)
        {
            string oAuthToken = string.Empty;

            if (httpContext.Headers.ContainsKey("hl-user-token"))
            {
                // FirstOrDefault keeps only the first of repeated header values and returns null
                // when there are none, which the return line turns into an empty string.
                oAuthToken = httpContext.Headers["hl-user-token"].FirstOrDefault();
            }

            return oAuthToken == null ? string.Empty : oAuthToken;
        }

        /// <summary>
        /// Same pattern as extractAuthTokenFromHeader for the hl-secret-key header: first value
        /// only, and an empty string instead of null.
        /// </summary>
        public static string extractAuthSecretKeyFromHeader(HttpRequest httpContext)
        {
            string oAuthSecretKey = string.Empty;
            if (httpContext.Headers.ContainsKey("hl-secret-key"))
            {
                oAuthSecretKey = httpContext.Headers["hl-secret-key"].FirstOrDefault();
            }
            return oAuthSecretKey == null ? string.Empty : oAuthSecretKey;
        }

        /// <summary>
        /// Extract Customer Guid from http header if present.
        /// </summary>
        public static string extractCustGUIDFromHeader(HttpRequest httpContext)
        {
            string custGUID = string.Empty;
            if (httpContext.Headers.ContainsKey("hl-customer-guid"))
            {
                custGUID = httpContext.Headers["hl-customer-guid"].FirstOrDefault();
            }
            // A null from FirstOrDefault becomes an empty string, matching the other header
            // readers, so callers test for empty rather than for null.
            return custGUID == null ? string.Empty : custGUID;
        }
        /// <summary>
        /// Gets the user info directly from the context.
        /// Useful for Non - MVCfiltered apis.
        /// </summary>
        /// <param name="request"></param>
        /// <returns>user Info</returns>
        public static DTO_User getLoggedInUserFromRequest(HttpRequest request)
        {
            object user = new object();
            if (request.HttpContext.Items.TryGetValue("LoggedOnUser", out user))
            {
                var userInfo = (DTO_User)user;
                return userInfo;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// deprecated as this is use only in API layer and should be there
        /// </summary>
        /// <param name="request"></param>
        /// <param name="statusCode"></param>
        /// <param name="statusMessage"></param>
        /// <param name="hints"></param>
        /// <param name="errorData"></param>
        public static HLResponse createErrorMessage(HttpRequest request, System.Net.HttpStatusCode statusCode, string statusMessage,
            object hints, object errorData = null)
        {
            HLResponse response = new HLResponse();
            response.statusCode = statusCode;
            response.statusMessage = statusMessage;
            response.data = errorData;
            response.hints = hints;
            return response;
        }

        /// <summary>
        /// Turns a FoundationsException into an ObjectResult whose body carries the exception
        /// message and its hints entry. The HTTP status is 200 unless the exception's Data holds
        /// HttpStatusCode.Unauthorized, which is kept as 401.
        /// </summary>
        public static IActionResult FoundationsExceptionResponse(HttpRequest request, FoundationsException he)
        {
            DTO_User userInfo = getUserFromRequest(request);
            HLResponse response = new HLResponse(System.Net.HttpStatusCode.OK, "Failure");
            var httpStatusCode = HttpStatusCode.OK; //Application may throw exceptions should not throw an Unauth exception.
            // A stored status must unbox to HttpStatusCode. For example, Unauthorized stays 401,
            // InternalServerError is reported as 200, and no entry at all also gives 200.
            if (he.Data["HttpStatusCode"] != null)
            {
                httpStatusCode = (HttpStatusCode)he.Data["HttpStatusCode"];
                if (httpStatusCode == HttpStatusCode.Unauthorized)
                {
                }
                else
                {
                    httpStatusCode = HttpStatusCode.OK;
                }
            }
            // The body always carries he.Message and whatever Data["hints"] holds, possibly null;
            // data is null. The status passed here is the same one applied to the ObjectResult
            // below.
            response = ControllerHelperUtils.createErrorMessage(request, httpStatusCode, he.Message, he.Data["hints"], null);
            

            // For a logged-in user whose type is Helper.UserType.User, a non-null
            // UserType1ErrorMsg entry replaces the hints, so the exception can supply a separate
            // hint for that user type. Other users keep the default hints.
            DTO_User userContext = ControllerHelper.GetLoggedInUser(request);
           if (userContext != null && userContext.UserTypeNum == Helper.UserType.User)
            {
                if(he.Data["UserType1ErrorMsg"] != null)
                response.hints = he.Data["UserType1ErrorMsg"];
            }
            var objectResult = new ObjectResult(response);
            // The ObjectResult's StatusCode is what sets the HTTP status of the reply; the
            // statusCode inside the body holds the same value.
            objectResult.StatusCode = (int)httpStatusCode;
            return objectResult;
        }

        /// <summary>
        /// Returns the named cookie's value, or an empty string when the context is null or the
        /// request has no such cookie.
        /// </summary>
        public static string GetCookie(HttpContext context, string cookieName)
        {
            if (context != null)
            {
                object result = context.Request.Cookies[cookieName];
                if (result != null)
                {
                    return result.ToString();
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Builds one &lt;li&gt; for a drag-to-reorder list, with the unit's HTML-encoded name and
        /// description next to a drag handle image. A null unit gives an empty string, and so does
        /// a unit whose ViewerType casts to 999. Exceptions are passed to
        /// ErrorHandler.UIHandleError, and the method then returns whatever html holds.
        /// </summary>
        public static string BuildVisualUnitReorderInfo(DTO_VisualUnit vunit, DTO_User user)
        {
            string html = string.Empty;

            try
            {
                if (vunit != null)
                {
                    var htmlBuilder = new StringBuilder();
                    if ((int)vunit.ViewerType != 999)
                    {
                        // The id embeds the visual unit id; for example, id 42 yields <li
                        // id='vu_reorder_42'>.
                        htmlBuilder.AppendFormat("<li id='vu_reorder_{0}'>", vunit.VisualUnitId);
                        htmlBuilder.Append("<div class='vu-reorder-item'>");
                        htmlBuilder.Append("<img src='../images/drag-handle.png?v=2014-1' alt='Move' class='vu-reorder-drag-img' />");
                        htmlBuilder.AppendFormat(
                            "<div class='vu-reorder-name'>{0}</div> <div class='vu-reorder-desc'>{1}</div>",
                            Helper.Encode(vunit.Name, Helper.EncodeType.Html),
                            Helper.Encode(vunit.Description, Helper.EncodeType.Html)
                        );
                        htmlBuilder.Append("</div>");
                        htmlBuilder.Append("</li>");
                    }
                    // ToString also runs when the 999 branch was skipped, and in that case it
                    // gives an empty string.
                    html = htmlBuilder.ToString();

                }
            }
            catch (Exception ex)
            {
                ErrorHandler.UIHandleError(ex, user.FullName);
            }

            return html;
        }


        /// <summary>
        /// Builds the wrapper for a unit shown on its own. It has a header row with the name, an
        /// info icon and the hidden tooltip, a hidden parameters row, and a data area that starts
        /// with a Loading... box. Exceptions are passed to ErrorHandler.UIHandleError, and the
        /// method then returns an empty string.
        /// </summary>
        public static string BuildSingleVisualUnitInfo(DTO_User userContext, DTO_VisualUnit vunit)
        {
            string html = string.Empty;

            try
            {
                if (vunit != null)
                {
                    int refreshInterval = vunit.RefreshInterval;
                    int visualUnitId = vunit.VisualUnitId;

                    var htmlBuilder = new StringBuilder();
                    // Markup is produced only when both axis lists are empty; a unit with any X or
                    // Y axis entry returns an empty string here.
                    if (vunit.XAxisList.Count == 0 && vunit.YAxisList.Count == 0)
                    {
                        //#41: “Parameters” section has been duplicated on reports
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_{0}' class='dashboard-vu-summary-wrapper-svu'>", visualUnitId);
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_message_{0}' class='dashboard-vu-message hide'></div>", visualUnitId);

                        htmlBuilder.AppendFormat("<div id='dashboard_vu_info_wrapper_{0}' class='dashboard-vu-summary-info-wrapper'>", visualUnitId);

                        // The tooltip HTML is inserted without further encoding, because
                        // BuildVisualUnitTooltipHelp encodes the user-supplied values it embeds.
                        // It sits in a hidden span beside the info icon whose id is
                        // vu_tooltip_info_link_{id}.
                        string visualUnitNameWithDescription =
                            $"<span id='visual_unit_name_{visualUnitId}' class='dashboard-vu-summary-header'>{Helper.Encode(vunit.Name, Helper.EncodeType.Html)}</span> <span class='dashboard-menu-divider'>&bull;</span> <span id='vu_tooltip_info_link_{visualUnitId}'class= 'info-icon'> &#9432; </span><span class='hide'>{BuildVisualUnitTooltipHelp(vunit, userContext)}</span>";

                        htmlBuilder.AppendFormat("<div id='dashboard_vu_info_{0}' class='dashboard-vu-summary-info-svu float-left'>{1}</div>", visualUnitId, visualUnitNameWithDescription);
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_actions_{0}' class='dashboard-vu-summary-action-svu float-right'></div>", visualUnitId);
                        htmlBuilder.Append("<div class='clear-both'></div>");
                        htmlBuilder.Append("</div>");

                        // row  2 for parameter info
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_info_params_wrapper_{0}' class='dashboard-vu-summary-info-wrapper hide'>", visualUnitId);
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_info_params_{0}' class='dashboard-vu-summary-info-svu float-left'><span id='visual_unit_name_{1}' class='dashboard-vu-summary-header'>{2}</span></div>", vunit.VisualUnitId, vunit.VisualUnitId, Helper.Encode(vunit.Name, Helper.EncodeType.Html));
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_actions_params_{0}' class='dashboard-vu-summary-action-svu float-right'></div>", visualUnitId);
                        htmlBuilder.AppendFormat("<div class='clear-both'></div>");
                        htmlBuilder.AppendFormat("</div>");

                        // dashboard_vu_data_{id} is the element that holds the unit's content; it
                        // starts with a Loading... box.
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_data_{0}' class='dashboard-vu-summary-data'><div class='ajax-loading-box'><span class='ajax-loading-image'></span>Loading...</div></div>", visualUnitId);
                        htmlBuilder.Append("</div>");

                    }
                    html = htmlBuilder.ToString();

                }
            }
            catch (Exception ex)
            {
                // A null user context is reported with a fixed text instead of FullName, so the
                // error reporting does not itself dereference null.
                ErrorHandler.UIHandleError(ex, userContext == null ? "UserContext is null" : userContext.FullName);
            }

            return html;
        }

        /// <summary>
        /// Produces the tooltip HTML for a unit. It covers the description, measures, filters, data
        /// governance filters, row and column groupings, auto refresh, privacy, last-updated and
        /// created info, and an optional SQL query slot. It calls UserBL and, when allowed,
        /// MetaDataBL once per distinct fact table, so each call can reach the data store.
        /// userContext must be non-null, because its feature checks are read without a null test.
        /// </summary>
        public static string BuildVisualUnitTooltipHelp(DTO_VisualUnit dtoVisualUnit, DTO_User userContext)
        {

            // The creator name comes from the user looked up by dtoVisualUnit.UserId and stays
            // empty when no user is found.
            DTO_User user = UserBL.GetUserShallowById(dtoVisualUnit.UserId == -1 ? dtoVisualUnit.UserId : dtoVisualUnit.UserId);
            string createdByUserName = string.Empty;
            string lastUpdatedByUserName = string.Empty;
            if (user != null)
            {
                createdByUserName = string.Format("{0} {1}", user.FirstName, user.LastName);
            }
            // A positive UserId is looked up again for the last-updated name; zero or a negative
            // id copies the creator name instead.
            if (dtoVisualUnit.UserId > 0)
            {
                user = UserBL.GetUserShallowById(dtoVisualUnit.UserId);
                if (user != null)
                {
                    lastUpdatedByUserName = string.Format("{0} {1}", user.FirstName, user.LastName);
                }
            }
            else
            {
                lastUpdatedByUserName = createdByUserName;
            }



            StringBuilder visualUnitInfo = new StringBuilder();
            visualUnitInfo.Append("<div class='vu-tooltip-data'>");
            visualUnitInfo.Append("<i class='feather icon-copy copy-sql-query' title='Click to copy SQL query'></i>");
            visualUnitInfo.Append("<div class='strong sub-info'>Description:</div> ");
            // A null or empty description shows '- none -'; any other description is HTML-encoded.
            if (!string.IsNullOrEmpty(dtoVisualUnit.Description))
            {
                visualUnitInfo.AppendFormat("<div class='description'>{0}</div>", Helper.Encode(dtoVisualUnit.Description, Helper.EncodeType.Html));
            }
            else
            {
                visualUnitInfo.Append("<div>- none -</div>");
            }

            // row  2 for meaures
            if ((int)dtoVisualUnit.ViewerType != 999)
            {
                visualUnitInfo.Append("<div class='strong sub-info padding-top-medium'>Measure:</div> ");
                visualUnitInfo.Append("<div class='measures'>");
                if (dtoVisualUnit.MeasureList.Count > 0)
                {
                    visualUnitInfo.Append("<ul>");
                    foreach (var visualUnitDetail in dtoVisualUnit.MeasureList)
                    {
                        // BParameter and SingleValueReport measures show the field name, then the
                        // linked item's name and its description in parentheses. Any other measure
                        // shows its aggregate function and then the field, e.g. an aggregate Sum
                        // on field Revenue gives 'Sum Revenue'.
                        switch (visualUnitDetail.AxisSubType)
                        {
                            case Helper.AxisSubType.BParameter:
                                visualUnitInfo.AppendFormat("<li>{0}: {1} ({2})</li>", Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html),
                                    Helper.Encode(visualUnitDetail.BusinessParameter.Name, Helper.EncodeType.Html), Helper.Encode(visualUnitDetail.BusinessParameter.Description, Helper.EncodeType.Html));
                                break;
                            case Helper.AxisSubType.SingleValueReport:
                                visualUnitInfo.AppendFormat("<li>{0}: {1} ({2})</li>", Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html), Helper.Encode(visualUnitDetail.SingleValueReport.Name, Helper.EncodeType.Html), Helper.Encode(visualUnitDetail.SingleValueReport.Description, Helper.EncodeType.Html));
                                break;

                            default:
                                // The aggregate function is printed by its enum name, without
                                // encoding.
                                visualUnitInfo.AppendFormat("<li>{0} {1}</li>", visualUnitDetail.AggregateFunction.ToString(), Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html));
                                break;
                        }

                    }
                    visualUnitInfo.Append("</ul>");
                }
                else
                {
                    visualUnitInfo.Append("- none -");
                }
                visualUnitInfo.Append("</div>");

                // row 3 for filters
                visualUnitInfo.Append("<div class='strong sub-info padding-top-medium'>Filter:</div> ");
                visualUnitInfo.Append("<div class='filterables'>");
                if (dtoVisualUnit.FilterableList.Count > 0)
                {
                    visualUnitInfo.Append("<ul>");

                    foreach (var visualUnitDetail in dtoVisualUnit.FilterableList)
                    {

                        //display only the first ~300 characters of the filter selection
                        //this is because some filtered hierarchy can blow out the size of the text
                        //but allow showing ellipses since more is available
                        //also allow showing ellipses if date value, that can also be large if many options
                        switch (visualUnitDetail.MetaData.DataType)
                        {
                            case Helper.HLDataType.String:
                            case Helper.HLDataType.Date:
                        // The shortened text is written back into FilterDisplayText on the
                        // passed-in detail, so building the tooltip changes the caller's object.
                        // Fields of any other data type keep their full text.
                        visualUnitDetail.FilterDisplayText = Helper.FormatDisplayString(visualUnitDetail.FilterDisplayText, 300);
                                break;
                            default:                        
                                break;
                        }
                        // Each filter renders as 'field – text', with both parts HTML-encoded.
                        visualUnitInfo.AppendFormat("<li>{0} &ndash; {1}</li>",
                            Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html),
                            Helper.Encode(visualUnitDetail.FilterDisplayText, Helper.EncodeType.Html)
                                        );
                    }
                    visualUnitInfo.Append("</ul>");
                }
                else
                {
                    visualUnitInfo.Append("- none applied -");
                }
                visualUnitInfo.Append("</div>");
                
                //#KK82: Omit data goverannce filters for user type=1 (Data_Consumer)
                if (userContext.UserTypeNum != Helper.UserType.User && userContext.IsFeatureAllowed(Helper.HLOperation.DataGovernanceFilters))
                {
                    // row 4 for the data governance filters
                    visualUnitInfo.Append("<div class='strong sub-info padding-top-medium'>Data Governance Filters:</div> ");
                    // This section appears only for users whose type is not Helper.UserType.User
                    // and who have the DataGovernanceFilters feature. The table list gathers the
                    // fact table of every measure, filter, AND/OR filter and axis entry, so it can
                    // repeat names.
                    visualUnitInfo.Append("<div class='filterables'>");
                    List<string> tableNames = new List<string>();
                    tableNames.AddRange(dtoVisualUnit.MeasureList.Select(X => X.FactTableName).ToList());
                    tableNames.AddRange(dtoVisualUnit.FilterableList.Select(X => X.FactTableName).ToList());
                    //#KK80
                    tableNames.AddRange(dtoVisualUnit.__ANDORFilterableList.Select(X => X.FactTableName).ToList());
                    tableNames.AddRange(dtoVisualUnit.XAxisList.Select(X => X.FactTableName).ToList());
                    tableNames.AddRange(dtoVisualUnit.YAxisList.Select(X => X.FactTableName).ToList());

                    // Keyed by metadata id, so a field implicitly filtered in several tables is
                    // listed once, and the first field name seen for an id is the one shown.
                    Dictionary<int, string> implicitfiltersWithUserInfo = new Dictionary<int, string>();
                    // Distinct limits the lookup to one GetImplicitfilterbyTblName call per table.
                    foreach (string tableName in tableNames.Distinct())
                    {
                        // Implicit filters are looked up by the user's primary role, so two users
                        // can see different governance lists for the same unit.
                        List<DTO_ImplicitFilter> ifilterList = MetaDataBL.GetImplicitfilterbyTblName(tableName, userContext.PrimaryRole.Id).ImplicitFilterlist;
                        foreach (DTO_ImplicitFilter ifilter in ifilterList)
                            if (!implicitfiltersWithUserInfo.ContainsKey(ifilter.metadataid))
                                implicitfiltersWithUserInfo.Add(ifilter.metadataid, ifilter.fieldName);
                    }

                    visualUnitInfo.Append("<ul>");
                    foreach (var field in implicitfiltersWithUserInfo)
                    {
                        //check whether filterlist already has the field
                        if (dtoVisualUnit.FilterableList.Find(x => x.MetaDataId.Equals(field.Key)) == null)
                        {
                            visualUnitInfo.AppendFormat("<li>{0} &ndash; {1}</li>",
                                Helper.Encode(field.Value, Helper.EncodeType.Html), //field name
                                " [- personalized via user setting -]");
                        }
                    }
                    visualUnitInfo.Append("</ul>");
                    // The '- none applied -' text depends on the dictionary, not on the rendered
                    // items. If every implicit field was skipped as already filtered, the list is
                    // empty and this text does not appear.
                    if (Helper.IsNullOrEmpty(implicitfiltersWithUserInfo))
                        visualUnitInfo.Append("- none applied -");
                    visualUnitInfo.Append("</div>");
                }

                // org by rows
                if (dtoVisualUnit.XAxisList.Count > 0 || dtoVisualUnit.YAxisList.Count > 0)
                {
                    // Both grouping sections are written if either axis list has entries, and the
                    // empty one shows '- none -'.
                    visualUnitInfo.Append("<div class='strong sub-info padding-top-medium'>Organized By (Row):</div> ");
                    visualUnitInfo.Append("<div class='dimension-rows'>");
                    if (dtoVisualUnit.XAxisList.Count > 0)
                    {
                        visualUnitInfo.Append("<ul>");
                        foreach (var visualUnitDetail in dtoVisualUnit.XAxisList)
                        {
                            // A bin with a non-zero Id adds '(binned by name)'; a null bin or an
                            // Id of 0 shows only the field name.
                            if (visualUnitDetail.MetaDataBin != null && visualUnitDetail.MetaDataBin.Id != 0)
                            {
                                visualUnitInfo.AppendFormat("<li>{0} (binned by {1})</li>", Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html), Helper.Encode(visualUnitDetail.MetaDataBin.Name, Helper.EncodeType.Html));
                            }
                            else
                            {
                                visualUnitInfo.AppendFormat("<li>{0}</li>", Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html));
                            }

                        }
                        visualUnitInfo.Append("</ul>");
                    }
                    else
                    {
                        visualUnitInfo.Append("- none -");
                    }
                    visualUnitInfo.Append("</div>");

                    // org by cols
                    visualUnitInfo.Append("<div class='strong sub-info padding-top-medium'>Organized By (Column):</div> ");
                    visualUnitInfo.Append("<div class='dimension-cols'>");
                    if (dtoVisualUnit.YAxisList.Count > 0)
                    {
                        visualUnitInfo.Append("<ul>");
                        foreach (var visualUnitDetail in dtoVisualUnit.YAxisList)
                        {

                            // Same binning rule as the row axis: a non-zero bin Id adds the bin
                            // name.
                            if (visualUnitDetail.MetaDataBin != null && visualUnitDetail.MetaDataBin.Id != 0)
                            {
                                visualUnitInfo.AppendFormat("<li>{0} (binned by {1})</li>", Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html), Helper.Encode(visualUnitDetail.MetaDataBin.Name, Helper.EncodeType.Html));
                            }
                            else
                            {
                                visualUnitInfo.AppendFormat("<li>{0}</li>", Helper.Encode(visualUnitDetail.MetaData.FieldName, Helper.EncodeType.Html));
                            }
                        }
                        visualUnitInfo.Append("</ul>");
                    }
                    else
                    {
                        visualUnitInfo.Append("- none -");
                    }
                    visualUnitInfo.Append("</div>");
                }
            }
            // auto refresh

            if (dtoVisualUnit.RefreshInterval > 0)
            {
                // RefreshInterval is shown in minutes, e.g. 5 gives 'every 5 minutes'; zero or a
                // negative value prints '- no -'.
                visualUnitInfo.AppendFormat("<div class='padding-top-medium'></div><span class='strong sub-info'>Auto Refresh:</span> <span>every {0} minutes</span>", dtoVisualUnit.RefreshInterval.ToString());
            }
            else
            {
                visualUnitInfo.Append("<div class='padding-top-medium'></div><span class='strong sub-info'>Auto Refresh:</span> <span>- no -</span>");
            }

            //last updated info
            var privacyLock = Helper.GetEnumDictionaryValue(Helper.PrivacyLockDisplay, dtoVisualUnit.PrivacyLock);
            // Drill thru is reported as allowed only when AllowDrillThru is exactly "Y"; any other
            // value, including "y" or null, prints 'not allowed'.
            visualUnitInfo.AppendFormat("<div class='padding-top-medium'></div><span class='strong sub-info'>Privacy :</span> <span>{0}, Drill thru {1}allowed</span>", privacyLock, (dtoVisualUnit.AllowDrillThru == "Y" ? "" : "not "));
            // User names are HTML-encoded, and the dates are formatted by
            // Helper.GetDateTimeFormattedActual.
            visualUnitInfo.AppendFormat("<div></div><span class='strong sub-info'>Last Updated By:</span> <span>{0} on {1}</span>", Helper.Encode(lastUpdatedByUserName, Helper.EncodeType.Html), Helper.GetDateTimeFormattedActual(dtoVisualUnit.LastUpdatedOn));
            visualUnitInfo.AppendFormat("<div class='padding-top-medium'></div><span class='strong sub-info'>Created By:</span> <span>{0} on {1}</span>", Helper.Encode(createdByUserName, Helper.EncodeType.Html), Helper.GetDateTimeFormattedActual(dtoVisualUnit.CreatedOn));

            // The SQL slot starts as '-none-' with id sql_string_info_{id} and is added only for
            // users with the SqlQueryControl feature. The copy icon at the top of the tooltip is
            // written for every user.
            if (userContext.IsFeatureAllowed(Helper.HLOperation.SqlQueryControl))
            {
                visualUnitInfo.AppendFormat("<div class='padding-top-medium'></div><span class='strong sub-info'>Sql Query: </span><span id='{0}' class='sql-query'>-none-</span>", "sql_string_info_" + dtoVisualUnit.VisualUnitId.ToString());
            }
            visualUnitInfo.Append("</div>");

            return visualUnitInfo.ToString();
        }

        /// <summary>
        /// Builds the &lt;li&gt; for a unit in a dashboard list. It holds a header row with
        /// collapse and expand toggles, a hidden parameters row, a hidden parameters area, a hidden
        /// search bar and the data area. The collapsed flag decides which toggle starts hidden and
        /// whether the data area starts with a Loading... box. Exceptions go to
        /// ErrorHandler.UIHandleError, and the method then returns an empty string.
        /// </summary>
        public static string BuildVisualUnitInfo(DTO_User userContext, DTO_VisualUnit vunit, bool collapsed)
        {
            string html = string.Empty;

            try
            {
                if (vunit != null)
                {
                    int refreshInterval = vunit.RefreshInterval;

                    var htmlBuilder = new StringBuilder();
                    htmlBuilder.AppendFormat("<li id='dashboard_vu_{0}' class='dashboard-vu-wrapper'>", vunit.VisualUnitId);
                    htmlBuilder.AppendFormat("<div id='dashboard_vu_message_{0}' class='dashboard-vu-message hide'></div>", vunit.VisualUnitId);

                    htmlBuilder.AppendFormat("<div id='dashboard_vu_info_wrapper_{0}' class='dashboard-vu-info-wrapper'>", vunit.VisualUnitId);

                    var collapsedHtml = new StringBuilder();
                    // Both toggles are always written; collapsed only decides which one carries
                    // the hide class. For example, collapsed=true hides the collapse toggle and
                    // shows the expand toggle.
                    if (!collapsed)
                    {
                        // Each toggle's onclick calls doExpColVisualUnit with the unit id, passing
                        // false to collapse and true to expand.
                        collapsedHtml.AppendFormat("<span id='link_dashboard_vu_collapse_{0}' class='image large dashboard-vu-expanded' onclick='javascript:valtaToWorkspaceVU.doExpColVisualUnit({1}, false); return false;' title='Collapse this {2}'>&#9660;</span>", vunit.VisualUnitId, vunit.VisualUnitId, "report");
                        collapsedHtml.AppendFormat("<span id='link_dashboard_vu_expand_{0}' class='image large dashboard-vu-collapsed hide' onclick='javascript:valtaToWorkspaceVU.doExpColVisualUnit({1}, true); return false;' title='Expand this {2}'>&#9658;</span>", vunit.VisualUnitId, vunit.VisualUnitId, "report");
                    }
                    else
                    {
                        collapsedHtml.AppendFormat("<span id='link_dashboard_vu_collapse_{0}' class='image large dashboard-vu-expanded hide' onclick='javascript:valtaToWorkspaceVU.doExpColVisualUnit({1}, false); return false;' title='Collapse this {2}'>&#9660;</span>", vunit.VisualUnitId, vunit.VisualUnitId, "report");
                        collapsedHtml.AppendFormat("<span id='link_dashboard_vu_expand_{0}' class='image large dashboard-vu-collapsed' onclick='javascript:valtaToWorkspaceVU.doExpColVisualUnit({1}, true); return false;' title='Expand this {2}'>&#9658;</span>", vunit.VisualUnitId, vunit.VisualUnitId, "report");
                    }

                    htmlBuilder.AppendFormat("<div id='dashboard_vu_info_{0}' class='dashboard-vu-info float-left'>{1}</div>", vunit.VisualUnitId, collapsedHtml.ToString());
                    htmlBuilder.AppendFormat("<div id='dashboard_vu_actions_{0}' class='dashboard-vu-action float-right'></div>", vunit.VisualUnitId);
                    htmlBuilder.AppendFormat("<div class='clear-both'></div>");
                    htmlBuilder.Append("</div>");

                    // row 2 for extra data row
                    htmlBuilder.AppendFormat("<div id='dashboard_vu_info_params_wrapper_{0}' class='dashboard-vu-info-wrapper hide'>", vunit.VisualUnitId);
                    htmlBuilder.AppendFormat("<div id='dashboard_vu_info_params_{0}' class='dashboard-vu-info float-left'><span id='visual_unit_name_params_{1}' class='dashboard-vu-header'>{2}</span></div>", vunit.VisualUnitId, vunit.VisualUnitId, Helper.Encode(vunit.Name, Helper.EncodeType.Html));
                    htmlBuilder.AppendFormat("<div id='dashboard_vu_actions_params_{0}' class='float-right dashboard-vu-action'></div>", vunit.VisualUnitId);
                    htmlBuilder.AppendFormat("<div class='clear-both'></div>");
                    htmlBuilder.AppendFormat("</div>");

                    // dashboard_vu_params_{id} starts hidden and empty.
                    htmlBuilder.AppendFormat("<div id='dashboard_vu_params_{0}' class='dashboard-vu-params hide'></div>", vunit.VisualUnitId);


                    //KA-171 - showing search
                    if (!collapsed)
                    {
                        // The search bar starts hidden through the hide class, and its clear
                        // button also starts with display:none.
                        StringBuilder divSearchbuilder = new StringBuilder();
                        // row 2 for extra search row
                        divSearchbuilder.AppendFormat("<div id='dashboard_vu_search_{0}' class='hide' style='border-left: 2px solid #979797;border-right: 2px solid #979797;padding-left: 8px;'>", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("<span>Find: <input id='dashboard_vu_searchtext_{0}' type='text' style='border-left:none;border-right:none;border-top:none;height:20px;width: 56%' />  ", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("</span>");
                        divSearchbuilder.AppendFormat("<span id='dashboard_vu_searchimage_{0}'><img src='../images/search.png' alt='' class='search-image' onclick='javascript:valtaToActivePanelStatCase.focussearchbar({0}); return false;'  title='Search' style='padding-left:15px;padding-top:3px;padding-bottom:-1px' />", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("</span>");
                        divSearchbuilder.AppendFormat("<span id='dashboard_vu_searchclearimage_{0}' style='display:none;'><img src='../images/search-cancel.png' alt='' class='search-image' onclick='javascript:valtaToActivePanelStatCase.clearsearchbar({0}); return false;'  title='Clear search bar' style='padding-left:15px;padding-top:3px;padding-bottom:-1px' />", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("</span>");
                        divSearchbuilder.AppendFormat("</div>");
                        // The finished search markup is passed to AppendFormat as the format
                        // string. Any literal { or } added to it must therefore be doubled, or
                        // AppendFormat throws FormatException.
                        htmlBuilder.AppendFormat(divSearchbuilder.ToString());

                        // for collapsed result - shows up the loader image
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_data_{0}' class='dashboard-vu-data'><div class='ajax-loading-box'><span class='ajax-loading-image'></span>Loading...</div></div>", vunit.VisualUnitId);

                    }
                    else
                    {
                        StringBuilder divSearchbuilder = new StringBuilder();
                        // row 2 for extra search row
                        divSearchbuilder.AppendFormat("<div id='dashboard_vu_search_{0}' class='hide' style='border-left: 2px solid #979797;border-right: 2px solid #979797;padding-left: 8px;'>", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("<span>Find: <input id='dashboard_vu_searchtext_{0}' type='text' style='border-left:none;border-right:none;border-top:none;height:20px;width: 56%' />  ", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("</span>");
                        divSearchbuilder.AppendFormat("<span id='dashboard_vu_searchimage_{0}'><img src='../images/search.png' alt='' class='search-image' onclick='javascript:valtaToActivePanelStatCase.focussearchbar({0}); return false;'  title='Search' style='padding-left:15px;padding-top:3px;padding-bottom:-1px' />", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("</span>");
                        divSearchbuilder.AppendFormat("<span id='dashboard_vu_searchclearimage_{0}'  style='display:none;'><img src='../images/search-cancel.png' alt='' class='search-image' onclick='javascript:valtaToActivePanelStatCase.clearsearchbar({0}); return false;'  title='Clear search bar' style='padding-left:15px;padding-top:3px;padding-bottom:-1px' />", vunit.VisualUnitId);
                        divSearchbuilder.AppendFormat("</span>");
                        divSearchbuilder.AppendFormat("</div>");

                        htmlBuilder.AppendFormat(divSearchbuilder.ToString());
                        htmlBuilder.AppendFormat("<div id='dashboard_vu_data_{0}' class='dashboard-vu-data'></div>", vunit.VisualUnitId);
                    }

                    htmlBuilder.AppendFormat("<div id='dashboard_vu_data_{0}' class='dashboard-vu-data'></div>", vunit.VisualUnitId);
                    htmlBuilder.Append("</li>");

                    html = htmlBuilder.ToString();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.UIHandleError(ex, userContext == null ? "UserContext is null" : userContext.FullName);
            }

            return html;
        }

        /// <summary>
        /// Reads one field from the query string or the form, according to the requestMethodType
        /// flags, and returns it trimmed or as an empty string. InputHttpMethod is checked first
        /// and picks the source by HTTP method. Otherwise QueryString is checked before Form, so a
        /// value with both of those flags reads only the query string.
        /// </summary>
        public static string GetRequestFieldValue(string fieldName, Helper.RequestMethodType requestMethodType, HttpContext currContext)
        {
            var fieldValue = string.Empty;
            // fieldName must not be null, because Trim runs before the emptiness check; a name
            // made only of spaces trims to empty and returns an empty string.
            fieldName = fieldName.Trim();
            if (string.IsNullOrEmpty(fieldName))
            {
                return fieldValue;
            }

            if (currContext == null)
            {
                return fieldValue;
            }

            // this is a ValueProvider bit flag based check using the HttpMethodType enum
            if ((requestMethodType & Helper.RequestMethodType.InputHttpMethod) == Helper.RequestMethodType.InputHttpMethod)
            {
                // this is used when we need to determine if the http request is a POST or GET
                var httpMethod = currContext.Request.Method.ToUpper();
                // The method name was uppercased, so 'post' and 'POST' both match. PUT, DELETE and
                // other methods leave the value empty.
                if (httpMethod.Equals("POST"))
                {
                    // Reading Form on a request that has no form content type throws
                    // InvalidOperationException.
                    fieldValue = currContext.Request.Form[fieldName].ToString();
                }
                else if (httpMethod.Equals("GET"))
                {
                    // A missing query key gives an empty StringValues whose ToString is empty; a
                    // repeated key's values are joined with commas.
                    fieldValue = currContext.Request.Query[fieldName].ToString();
                }
            }
            else if ((requestMethodType & Helper.RequestMethodType.QueryString) == Helper.RequestMethodType.QueryString)
            {
                // we only want the value from the query string value parser
                fieldValue = currContext.Request.Query[fieldName].ToString();
            }
            else if ((requestMethodType & Helper.RequestMethodType.Form) == Helper.RequestMethodType.Form)
            {
                // we only want the value from the http form value parser
                fieldValue = currContext.Request.Form[fieldName].ToString();
            }

            // The value is trimmed, e.g. ' 42 ' becomes '42', and a missing value becomes an empty
            // string.
            if (string.IsNullOrEmpty(fieldValue))
            {
                fieldValue = string.Empty;
            }
            else
            {
                fieldValue = fieldValue.Trim();
            }

            return fieldValue;
        }


        /// <summary>
        /// in AjaxGetFilterableOptionsList method this variable is used to populate the filter context for drill through
        /// ths action   parameter type should be binding with ExploreFilterable class
        /// </summary>
        public class ExploreFilterable
        {
            public int id { get; set; }
            public int displayOrder { get; set; }
            public string filterValue { get; set; }
            public string filterDisplayText { get; set; }
            public string filterValueListId { get; set; }
            public string filterOptions { get; set; }
            public int InputFilterType { get; set; }
        }


        /// <summary>
        /// The Visual Unit should not be shared while generating link session. 
        /// This has logic to parse filter value and filter options from the acrion parameter
        /// </summary>
        /// <param name="visualUnitDetail"></param>
        /// <param name="filterable"></param>
        public static void ParseFilterValueAndOptions(DTO_VisualUnitDetail visualUnitDetail, VisualUnitApiDTO_ExploreFilterable filterable)
        {
            //else filterOptions parameters may be null, then take filterValue string value
            if (!string.IsNullOrEmpty(filterable.filterOptions))
            {
                // Options are compared after trimming and lowercasing, so ' Include_Any ' matches
                // include_any. For example, that option with a filterValue of A,B stores
                // '[INCLUDE] [ANY] [A,B]'.
                var filterOptions = filterable.filterOptions.Trim().ToLower();
                if (filterOptions == "include_any")
                {
                    visualUnitDetail.FilterValue = string.Format("[INCLUDE] [ANY] [{0}]", filterable.filterValue);
                }
                else if (filterOptions == "exclude_any")
                {
                    visualUnitDetail.FilterValue = string.Format("[EXCLUDE] [ANY] [{0}]", filterable.filterValue);
                }
                else if (filterOptions == "include_all")
                {
                    visualUnitDetail.FilterValue = string.Format("[INCLUDE] [ALL] [{0}]", filterable.filterValue);
                }
                else if (filterOptions == "exclude_all")
                {
                    visualUnitDetail.FilterValue = string.Format("[EXCLUDE] [ALL] [{0}]", filterable.filterValue);
                }
                else
                {
                    // An unrecognized option stores filterValue unchanged, which is the same
                    // result as no option at all.
                    visualUnitDetail.FilterValue = filterable.filterValue;
                }
            }
            else
            {
                visualUnitDetail.FilterValue = filterable.filterValue;
            }
        }

        #region private methods

        private static string GetDefaultConfig(string fileName)
        {
            string jsonConfig = string.Empty;
            return jsonConfig;
        }

        // Method to dynamically set the cookie domain
        public static string GetCookieDomain(Uri uri)
        {
            // For localhost, don't set Domain attribute
            if (uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                // Null tells setHLUsertokeninCookies to leave Domain unset. The comparison ignores
                // case, so LOCALHOST also matches.
                return null;
            }

            // Uri.Host excludes the port, so a base URL with an explicit port yields just the host
            // name as the cookie domain.
            return uri.Host;
        }

        public static string GetCookiePath(Uri uri)
        {
            // AbsolutePath is '/' for a base URL without a path, which maps to '/'. Otherwise
            // trailing slashes are removed, e.g. '/app/' becomes '/app'.
            string path = uri.AbsolutePath;

            // If we're serving at the root, return "/"
            if (string.IsNullOrWhiteSpace(path) || path == "/")
                return "/";

            // Optionally, remove trailing slash
            return path.TrimEnd('/');
        }



        #endregion
    }
}
