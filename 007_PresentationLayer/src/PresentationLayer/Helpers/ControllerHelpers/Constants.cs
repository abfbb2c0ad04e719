namespace ValtaTo.PresentationLayer.ControllerHelpers
{
    /// <summary>
    /// Constants to pass within header.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Header param to pass string user object.
        /// </summary>
        public const string HLUSERCONTEXT  = "HLUserContext" ;
        /// <summary>
        /// Header param to get logged user object, this is used within such as AuditThisAPICall to get user.
        /// </summary>
        public const string HLLOGGEDINUSERCONTEXT = "LoggedOnUser" ;

        /// <summary>
        /// This prefix carries both a leading and a trailing slash, so paths joined to it need
        /// neither.
        /// </summary>
        public const string APIV3 = "/api/v3/";         //  v3 is the current version to use

        public const string APISignIn = "/signin"; 

        public const string CREATELINKS = "CreateLinks" ;
    }
}
