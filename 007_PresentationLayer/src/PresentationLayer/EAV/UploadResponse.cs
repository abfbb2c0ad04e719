/*
 * Upload result; its two GUIDs are the only members written to JSON.
 */
using ValtaTo.DataTransferObjects;
using Newtonsoft.Json;
using System;
using System.Net;


namespace ValtaTo.PresentationLayer
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UploadFileResponse : INirvanaDTO
    {
        [JsonProperty]
        public Guid TransactionGuid { get; set;}
        [JsonProperty]
        public Guid ClientGuid { get; set; }

        /// <summary>
        /// These lack [JsonProperty], so opt-in serialization leaves the status code and message
        /// out of JSON.
        /// </summary>
        public HttpStatusCode statusCode { get; set; }
        public string statusMessage { get; set; }
    }
}
