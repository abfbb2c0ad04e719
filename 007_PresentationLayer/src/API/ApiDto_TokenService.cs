using System.Collections.Generic;
using ValtaTo.CommonPlatform;


namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// Send
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class SendApiDTO : ApiDTO
    {
        /// <summary>
        /// CustomerGuid
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:List</remarks>
        public string CustomerGuid { get; set; }
        /// <summary>
        /// DbCustomer
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string Dbcustomer { get; set; }
        /// <summary>
        /// DbLoad
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string Dbload { get; set; }
        /// <summary>
        /// IP
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string Ip { get; set; }

        /// <summary>
        /// Every string starts empty rather than null, so a request that omits a field reaches the
        /// handler as an empty string.
        /// </summary>
        public SendApiDTO()
        {
            this.CustomerGuid = string.Empty;
            this.Dbcustomer = string.Empty;
            this.Dbload = string.Empty;
            this.Ip = string.Empty;
        }
    }
}
