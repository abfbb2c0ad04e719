using ValtaTo.CommonPlatform;
using System.Net;

namespace PresentationLayer.APIDTOs
{
    /// <remarks>API Attributes: +DataType:All -Format:Binary</remarks>
    public class NodeMonitorApiDTO_Node : ApiDTO
    {
        /// <remarks>API Attributes: +DataType:Name -Format:Text</remarks>
        public HttpStatusCode statusCode { get; set; }
        /// <remarks>API Attributes: +DataType:Name -Format:Text</remarks>
        public string statusMessage { get; set; }
        /// <remarks>API Attributes: +DataType:All -Format:Binary</remarks>
        public object data { get; set; }

        /// <summary>
        /// The defaults report success. Any failure path must overwrite both statusCode and
        /// statusMessage. data stays null unless set.
        /// </summary>
        public NodeMonitorApiDTO_Node()
        {
            statusCode = HttpStatusCode.OK;
            statusMessage = "Success";
        }
    }

}
