/*
 * Finds and holds the user on whose behalf service calls run. The token constructors pass through
 * AuthenticateUser, which looks the user up through UserBL and throws an Unauthorized
 * FoundationsException when no user is found. The id constructor loads the user by a numeric id.
 * The four-argument constructor only checks the token with TokenStore. Later calls read the stored
 * user object, and the proxy methods let that user act as another user.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Net;

namespace ValtaTo.ServiceLayer
{
    public class ServiceClient : IService
    {
        public const string ERR_INVALID_TOKEN = "Invalid Token";

        /// <summary>
        /// Shared by every instance method; it stays null after the parameterless or four-argument
        /// constructor, and most methods below dereference it without a null check.
        /// </summary>
        private DTO_User userObject {get;set;}
        public string SessionKey { get; set; }
        public string AuthKey { get; set; }

        public ServiceClient() { }

        public ServiceClient(Helper.AuthType tokenType, string token, string authKey, bool signOutCalled = false)
        {
            Helper.AuthType authtype = tokenType;
            string authinfo = token;

            if (tokenType == Helper.AuthType.HLSessionId)
            {
                SessionKey = token;
                AuthKey = authKey;
            }

            // For auth types other than the three token types, AuthenticateUser sets no user and
            // throws Unauthorized, clearing the keys just stored.
            AuthenticateUser(authtype, authinfo);
            if (userObject == null)
            {
                Exception ex = new Exception("Service not available, maybe your session has expired?");
                throw ex;
            }
        }
        public ServiceClient(Helper.AuthType tokenType, string apiKey)
        {
            AuthenticateUser(tokenType, apiKey);
            if (userObject == null)
            {
                Exception ex = new Exception("Invalid APIKey?");
                throw ex;
            }
        }
        public ServiceClient(Helper.AuthType tokenType, string apiSecretKey, string token, string customerGUID) 
        {
            // The incoming customerGUID is overwritten by the out value and not kept, and no user
            // is loaded here.
            if (!TokenStore.ValidateToken(token, out customerGUID))
            {
                throw new FoundationsException(HttpStatusCode.Unauthorized, ERR_INVALID_TOKEN, "External Source Authentication Failed - Invalid token", true);
            }            
        }


		protected bool AuthenticateUser(Helper.AuthType authtype, string authinfo)
        {
            // Only these three types trigger a lookup; any other type leaves userObject null on a
            // new instance and reaches the throw below.
            switch (authtype)
            {
                case Helper.AuthType.AuthToken:
                case Helper.AuthType.ByUserToken:
                case Helper.AuthType.AuthTokenHTTPHeader:
                    try
                    {
                        userObject = UserBL.GetUserByAuthToken(authinfo);
                    }
                    catch(FoundationsException ex)
                    {
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    break;
            }

            if (userObject == null) {
                // The keys are reset so that an instance whose lookup failed holds no credentials.
                SessionKey = null;
                AuthKey = null;
                Exception ex = new FoundationsException(HttpStatusCode.Unauthorized, ERR_INVALID_TOKEN, "Cannot find user from token", true);
                throw ex;
            }

            return true;
		}

        public ServiceClient(string request, Helper.AuthType authtype = Helper.AuthType.WebApp)
        {
            // HLMaster and UserId parse the request as an id and return before the null check, so
            // an id with no user leaves userObject null. Any other type, including the default
            // WebApp, reaches the check with userObject null and throws.
            switch (authtype)
            {
                case Helper.AuthType.HLMaster:
                    userObject = UserBL.GetUserById(Helper.ConvertToInt32(request), false, false);
                    return;
                case Helper.AuthType.UserId:
                    userObject = UserBL.GetUserById(Helper.ConvertToInt32(request), false, false);
                    return;
            }
           
            if (userObject == null)
            {
                Exception ex = new Exception("Service not available, maybe your session has expired?");
                throw ex;
            }

        }


        public DTO_User currentuser()
        {

            // The trueUser flag tells callers whether they got the acting proxy user (false) or
            // the logged-on user (true).
            if (userObject.IsProxyMode())
            {
                userObject.GetProxyUser().trueUser = false;
                return userObject.GetProxyUser();
            }
            else
            {
                userObject.trueUser = true;
                return userObject;
            }


        }

        public MessageStatus.StatusType AssertContext()
        {
            return MessageStatus.StatusType.OK;
        }


        static public string SafeGetUserName(ServiceClient s)
        {
            if (s == null)
                return "null service client";

            return s.GetUserName(null);
        }

        public string GetUserName(string ifnotavailable_returnthis = null)
        {
            // A null argument becomes " null user object "; when a user is loaded, its FullName is
            // returned instead.
            ifnotavailable_returnthis = (ifnotavailable_returnthis == null)
                ? " null user object " : ifnotavailable_returnthis;

            if (userObject != null)
                return userObject.FullName;

            return ifnotavailable_returnthis;
        }

        public bool IsProxyMaster()
        {
            return userObject.IsProxyMode();
        }

        /// <summary>
        /// Unlike currentuser, this returns the logged-on user even in proxy mode.
        /// </summary>
        public DTO_User LoggedOnUser()
        {
            return userObject;

        }




        public void SetProxyId(int proxyuserid)
        {
            userObject.SetProxyUser(UserBL.GetUserShallowById(proxyuserid));

        }

        public void ClearProxy()
        {
            // The proxy is cleared only when its proxyMasterUserName equals this user's FullName.
            // The data-layer call runs before ClearProxyUser, so currentuser is evaluated while
            // the proxy is still attached.
            if (userObject.GetProxyUser() != null)
                if (userObject.GetProxyUser().proxyMasterUserName == userObject.FullName)
                {
                    DataLayer.UserDAL.ClearProxy(currentuser(), userObject);
                    userObject.ClearProxyUser();
                }
        }








    }
}
