/*
 * Account-area payloads covering user creation, account settings, browser details, access lists,
 * dashboard sharing, sign-in, admin tools and tokens. Most derive from ApiDTO and so carry its
 * shared members, such as the MessageResults collection that the share-user copy writes to when it
 * is given no source. Constructors set fixed defaults so a fresh object holds known values, and
 * several ids start at negative numbers. Two constructors map business-layer DTOs into API shapes,
 * and the two OpenID classes mirror standard token and user-info field names without deriving from
 * ApiDTO.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;
using DTO_AdminTool = ValtaTo.DataTransferObjects.DTO_AdminTool;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    /// Payload for creating or editing a user; ReCaptchaVerified and AgreeTOS start true, so they
    /// read false only when a caller sets them false.
    /// </summary>
    public class AccountApiDTO_User : ApiDTO
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string ReenterPassword { get; set; }
        public string emailAddress { get; set; }
        public string password { get; set; }
        public int roleId { get; set; }
        public string DomainSlashUserid { get; set; }
        public string NationalProviderID { get; set; }
        public string SiteCode { get; set; }
        public string OrganizationName { get; set; }
        public bool ForceUserToChangePassword { get; set; }

        public Helper.Authentication authSource { get; set; }
        public string secId { get; set; }
        public string samAccountName { get; set; }

        public bool ReCaptchaVerified { get; set; } = true;

        public bool AgreeTOS { get; set; } = true;
    }


    /// <summary>
    /// Account settings and notification preferences; the constructor gives every string empty text
    /// rather than null and creates an empty attribute list.
    /// </summary>
    public class AccountApiDTO_AccountInfo : ApiDTO
    {
        public string name { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public bool isExternalEmail { get; set; }
        public string OrganizationName { get; set; }
        public string NationalProviderID { get; set; }
        public string oldPassword { get; set; }
        public string newPassword { get; set; }
        public string ReenterPassword { get; set; }
        public bool ForceUserToChangePassword { get; set; }

        // preferences
        public bool emailSummaryReport { get; set; }
        public bool emailNewNotes { get; set; }
        public bool emailNewDictValues { get; set; }
        public bool emailListenerActivity { get; set; }
        public bool engine { get; set; }
        public List<DTO_UserAttribute> UserAttributes { get; set; }

        public Helper.DisplayMode DisplayMode { get; set; }

        public AccountApiDTO_AccountInfo()
        {
            this.name = string.Empty;
            this.firstName = string.Empty;
            this.lastName = string.Empty;
            this.email = string.Empty;
            this.isExternalEmail = false;
            this.OrganizationName = string.Empty;
            this.NationalProviderID = string.Empty;
            this.oldPassword = string.Empty;
            this.newPassword = string.Empty;
            this.ReenterPassword = string.Empty;
            this.ForceUserToChangePassword = false;

            // Summary report, new-note and listener-activity emails start on, while new dictionary
            // values and engine start off.
            this.emailSummaryReport = true;
            this.emailNewNotes = true;
            this.emailNewDictValues = false;
            this.emailListenerActivity = true;
            this.engine = false;
            this.UserAttributes = new List<DTO_UserAttribute>();
            this.DisplayMode = Helper.DisplayMode.Desktop;
        }
    }

    /// <summary>
    /// Empty payload that carries only the ApiDTO base members.
    /// </summary>
    public class BrowserApiDto : ApiDTO
    {
        public BrowserApiDto() { }
    }
       

    /// <summary>
    /// Browser and device details for a user; fingerprint is a 64-bit value, and no constructor
    /// runs, so every string starts null.
    /// </summary>
    public class AccountApiDTO_BrowserDetails : ApiDTO
    {
        public int Id { get; set; }
        public string userAgent { get; set; }
        public int userId { get; set; }
        public bool isMobile { get; set; }
        public string screenResolution { get; set; }
        public long fingerprint { get; set; }
        public string browserName { get; set; }
        public string engine { get; set; }
        public int browserMajorVersion { get; set; }
        public string browserVersion { get; set; }
        public string OSName { get; set; }
        public string osVersion { get; set; }
        public DateTime createdOn { get; set; }
    }
    
    /// <summary>
    /// Registration outcome as a status string plus a message.
    /// </summary>
    public class AccountApiDTO_Register:ApiDTO
    {
        public string userStatus { get; set; }
        public string statusMessage { get; set; }        
    }

    /// <summary>
    /// Access list held as plain strings and created empty.
    /// </summary>
    public class AccountApiDTO_ACL : ApiDTO
    {
        public List<string> aclList { get; set; }
        public AccountApiDTO_ACL()
        {
            aclList = new List<string>();
        }
    }

    /// <summary>
    /// Users a dashboard is shared with; none of the lists is created, so each stays null until
    /// assigned.
    /// </summary>
    public class AccountApiDTO_ShareDashboard_User : ApiDTO
    {
        public List<DTO_ShareUserInfo> SharedUsers { get; set; }
        public int sharedUsersCount { get; set; }
        public List<string> sharedUsersName { get; set; }
    }

    /// <summary>
    /// Request to share one dashboard with several users; dashBoardId starts at -1 and the user id
    /// list starts empty.
    /// </summary>
    public class AccountApiDTO_ShareDashboard_UserRequest : ApiDTO
    {
        public int dashBoardId { get; set; }
        public List<int> userId { get; set; }
        public AccountApiDTO_ShareDashboard_UserRequest()
        {
            dashBoardId = -1;
            userId = new List<int>();
        }
    }


    /// <summary>
    /// Sign-in request; both fields start as empty text rather than null.
    /// </summary>
    public class AccountApiDTO_RequestUserSignIn : ApiDTO
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }

        public AccountApiDTO_RequestUserSignIn()
        {
            this.EmailAddress = string.Empty;
            this.Password = string.Empty;
        }
    }

    /// <summary>
    /// API copy of a share-user record.
    /// </summary>
    public class ApiDTO_ShareUserInfo : ApiDTO
    {
        public int UserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// FullName is always computed as FirstName, a space and LastName, and its setter discards
        /// whatever is assigned; for example, "Ann" and "Lee" give "Ann Lee", and two empty names
        /// give a single space.
        /// </summary>
        public string FullName { get { return FirstName + " " + LastName; } set { } }

        public string ShareType { get; set; }
         /// <summary>
         /// is used for requestsignin api
         /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Sets the user id to -1 and the name and share-type strings to empty text; EmailAddress
        /// stays null.
        /// </summary>
        public ApiDTO_ShareUserInfo()
        {
            this.FirstName = string.Empty;
            this.LastName = string.Empty;
            this.UserId = -1;
            this.ShareType = string.Empty;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so a null request keeps those defaults; in
        /// that case it adds an Error message result under the "SharedUsers" key and copies
        /// nothing.
        /// </summary>
        public ApiDTO_ShareUserInfo(DTO_ShareUserInfo request) : this()
        {
            if (request == null)
            {
                this.MessageResults.Add(new MessageResult("SharedUsers", "UNAUTHORIZED ACCESS", Helper.Status.Error, string.Empty));
                return;
            }
            this.UserId = request.UserId;
            this.FirstName = request.FirstName;
            this.LastName = request.LastName;
            this.FullName = request.LastName;
            this.EmailAddress = request.EmailAddress;
            this.ShareType = request.ShareType;
        }
    }


    /// <summary>
    /// Request naming a dashboard plus search text; dashBoardId starts at -1 and searchstring
    /// starts empty.
    /// </summary>
    public class ApiDTO_DashboardId : ApiDTO
    {
        public int dashBoardId { get; set; }
        public string searchstring { get; set; }
        private string _Searchstring
        {
            get
            {
                return _searchstring;
            }
            set
            {
                searchstring = value == null ? string.Empty : value;
            }
        }
        private string _searchstring = string.Empty;
        public ApiDTO_DashboardId()
        {
            dashBoardId = -1;
            searchstring = string.Empty;
        }

    }

    /// <summary>
    /// Admin tool in API form; SPName and Description come from the source's ToolSPName and
    /// ToolDescription.
    /// </summary>
    public class AccountApiDTO_AdminTool : ApiDTO
    {
        //Admin
        public int Id { get; set; }
        public string Guid { get; set; }
        public string SPName { get; set; }
        public string Description { get; set; }
        public List<DTO_AdminToolParam> ParamList { get; set; }
        public int AccessType { get; set; }
        public string DiscoverHelpText { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Sets Id to -1, every string to empty text, ParamList to an empty list and AccessType to
        /// 0.
        /// </summary>
        public AccountApiDTO_AdminTool()
        {
            this.Id = -1;
            this.Guid = string.Empty;
            this.SPName = string.Empty;
            this.Description = string.Empty;
            this.ParamList = new List<DTO_AdminToolParam>();
            this.AccessType = 0;
            this.DisplayName = string.Empty;
            this.DiscoverHelpText = string.Empty;
        }
        /// <summary>
        /// Copies each field straight from request without chaining to the parameterless
        /// constructor, so request must not be null.
        /// </summary>
        public AccountApiDTO_AdminTool(DTO_AdminTool request)
        {
            this.Id = request.Id;
            this.Guid = request.Guid;
            this.SPName = request.ToolSPName;
            this.Description = request.ToolDescription;
            this.ParamList = request.ParamList;
            this.AccessType = request.AccessType;
            this.DiscoverHelpText = request.DiscoverHelpText;
            this.DisplayName = request.DisplayName;
        }

    }
    /// <summary>
    /// Wraps a business-layer admin tool and starts with a new, empty one.
    /// </summary>
    public class AppApiDTO_GetAdminTool : ApiDTO
    {
        //Admin Tool
        public DTO_AdminTool AdminTool { get; set; }

        public AppApiDTO_GetAdminTool()
        {
            this.AdminTool = new DTO_AdminTool();

        }
    }

    /// <summary>
    /// Token result holding a status flag, a data string and a dynamically typed userData whose
    /// shape is only known at run time.
    /// </summary>
    public class AccountApiDTO_Token : ApiDTO
    {
        public bool Status { get; set; }
        public string data { get; set; }
        public dynamic userData { get; set; }
    }

    /// <summary>
    /// User details; id starts at -99 and every string starts empty.
    /// </summary>
    public class APIDTO_PIVUserData : ApiDTO
    {
        public int id { get; set; }
        public string name { get; set; }
        public string token { get; set; }
        public string email { get; set; }
        public string issuerName { get; set; }
        public APIDTO_PIVUserData()
        {
            this.id = -99;
            this.name = string.Empty;
            this.token = string.Empty;
            this.email = string.Empty;
            this.issuerName = string.Empty;
        }
    }
    /// <summary>
    /// Token response whose property names follow the OAuth 2.0 and OpenID Connect token fields,
    /// where expires_in is a count of seconds; this class does not derive from ApiDTO.
    /// </summary>
    public class OpenIDAccessToken
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string id_token { get; set; }
        public string refresh_token { get; set; }

    }
    /// <summary>
    /// User-info claims in the same snake_case form; iss and aud are the standard issuer and
    /// audience claims, and the other fields are kept as named.
    /// </summary>
    public class OpenIDUserOutputData
    {
        public string id { get; set; }
        public string name { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string email { get; set; }
        public string picture { get; set; }
        public string fediamadSamAccountName { get; set; }
        public string fediamsecid { get; set; }
        public string iss { get; set; }
        public string aud { get; set; }
    }

    /// <summary>
    /// Refresh-token and current-token responses reuse AccountApiDTO_Token unchanged, which gives
    /// each call its own type.
    /// </summary>
    public class AccountApiDTO_RefreshToken : AccountApiDTO_Token
    {
    }

    public class AccountApiDTO_CurrentToken : AccountApiDTO_Token
    {
    }
}
