using ValtaTo.CommonPlatform;

namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// Represents the TokenVendorApiDTO.
    /// </summary>
    /// <remarks>API Attributes: +DataType:ListenerInformation -Format:JSON</remarks>
    public class TokenVendorApiDTO : ApiDTO
    {
        /// <summary>
        /// CustomerGuid.
        /// </summary>
        public string CustomerGuid { get; set; }
        /// <summary>
        /// IP Address.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// ListenerGuid.
        /// </summary>
        public string ListenerGuid { get; set; }

        /// <summary>
        /// SecretKey.
        /// </summary>
        /// <remarks>API Attributes: +DataType:SecretKey -Format:Object</remarks>
        public string SecretKey { get; set; }

        /// <summary>
        /// All four fields start empty rather than null, including SecretKey. An empty key is what
        /// a request that omits it carries.
        /// </summary>
        public TokenVendorApiDTO()
        {
            this.CustomerGuid = string.Empty;
            this.IPAddress = string.Empty;
            this.ListenerGuid = string.Empty;
            this.SecretKey = string.Empty;
        }

    }


}
