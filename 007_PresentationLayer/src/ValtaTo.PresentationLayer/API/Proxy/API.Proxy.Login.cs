using ValtaTo.CommonPlatform;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;


namespace PresentationLayer.APIDTOs
{
  public class ProxyApiDTO_ProxyUsers: ApiDTO
    {
        public string searchstring { get; set; }

        /// <summary>
        /// An empty search string, never null, when the client omits it.
        /// </summary>
        public ProxyApiDTO_ProxyUsers()
        {
            searchstring = string.Empty;
        }
    }

    /// <summary>
    /// GetUsers_Proxy
    /// </summary>
    /// <remarks>API Attributes: +DataType:username -Format:Text</remarks>
    public class ProxyApiDTO_GetUsers_Proxy : ApiDTO
    {
        /// <summary>
        /// getusers
        /// </summary>
        /// <remarks>API Attributes: +DataType:username -Format:List</remarks>
        public List<DTO_ProxyUser> proxyUserList { get; set; }
        /// <summary>
        /// The list is created empty so a response with no proxy users serializes as an empty list,
        /// not null.
        /// </summary>
        public ProxyApiDTO_GetUsers_Proxy()
        {
            proxyUserList = new List<DTO_ProxyUser>();
        }
    }

    /// <summary>
    /// GetProxyUserId
    /// </summary>
    /// <remarks>API Attributes: +DataType:userId -Format:Text</remarks>
    public class ProxyApiDTO_ProxyUserId : ApiDTO
    {
        /// <summary>
        /// userId
        /// </summary>
        /// <remarks>API Attributes: +DataType:userId -Format:Text</remarks>
        public int userId { get; set; }
        public ProxyApiDTO_ProxyUserId()
        {
            // -1 marks that no proxy user id has been set. A valid id must be compared against -1,
            // not 0.
            userId = -1;
        }
    }

    /// <summary>
    /// SwitchedToProxyUser
    /// </summary>
    /// <remarks>API Attributes: +DataType:none -Format:Boolean</remarks>
    public class PoxyApiDTO_SwitchedToProxyUser : ApiDTO
    {/// <summary>
     /// SwitchToProxy
     /// </summary>
     /// <remarks>API Attributes: +DataType:none -Format:Boolean</remarks>
        public bool SwitchToProxy { get; set; }
        public PoxyApiDTO_SwitchedToProxyUser()
        {
            // The switch is off unless the handler explicitly sets it.
            SwitchToProxy = false;
        }
    }
}
