/*
 * Response envelope sent back to API callers. It carries a status code and message, a user status,
 * free-form hints and data, and an execution time string, and HLFormsResponse adds form lock and
 * existence details.
 */
using ValtaTo.DataTransferObjects;
using System.Net;

namespace  ValtaTo.PresentationLayer.ControllerHelpers
{
    public class HLResponse
    {
        public HttpStatusCode statusCode { get; set; }
        public string statusMessage { get; set; }
        public string UserStatus { get; set; }
        public object hints { get; set; }
        public string executionTime { get; set; }
        public object data { get; set; }

        /// <summary>
        /// Defaults to OK with "Success"; hints, data and executionTime stay null until a caller
        /// sets them.
        /// </summary>
        public HLResponse()
        {
            this.statusCode = HttpStatusCode.OK;
            this.statusMessage = "Success";
            this.UserStatus = "";
        }

        public HLResponse(HttpStatusCode statusCode, string statusMessage)
        {
            this.statusCode = statusCode;
            this.statusMessage = statusMessage;
            this.UserStatus = "";
        }


    }

    public class HLFormsResponse : HLResponse
    {
        public Response_LockedForm lockData { get; set; }
        public Response_FormExists formExists { get; set; }




    }

}
