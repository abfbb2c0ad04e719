/*
 * Response envelope with an HTTP status, messages, hints, execution time and an untyped data
 * payload. The parameterless constructor defaults to 200 OK and "Success". The three-argument
 * constructor takes the status and both messages from the caller and leaves the other members
 * null.
 */
using ValtaTo.CommonPlatform;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Xml.Serialization;

namespace ValtaTo.PresentationLayer
{
    public class Log4netApiDTO_ConfigData : ApiDTO
    {

        public HttpStatusCode statusCode { get; set; }
        public string statusMessage { get; set; }
        public string UserStatus { get; set; }
        public Object hints { get; set; }
        public string executionTime { get; set; }
        public object data { get; set; }

        public Log4netApiDTO_ConfigData()
        {
            statusCode = HttpStatusCode.OK;
            statusMessage = "Success";
        }
        public Log4netApiDTO_ConfigData(HttpStatusCode statusCode, string statusMessage, string UserStatus)
        {
            this.statusCode = statusCode;
            this.statusMessage = statusMessage;
            this.UserStatus = UserStatus;
        }
    }

}
