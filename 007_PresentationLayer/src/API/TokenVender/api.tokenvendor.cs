using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Collections.Generic;



namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// HLTokenApiDTO
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class HLTokenApiDTO : ApiDTO
    {

        /// <summary>
        /// StatusCode
        /// </summary>
        /// <remarks>API Attributes: +DataType:StatusCode -Format:Numeric</remarks>
        public int StatusCode { get; set; }


        /// <summary>
        /// StatusMessage
        /// </summary>
        /// <remarks>API Attributes: +DataType:None -Format:Text</remarks>
        public string StatusMessage { get; set; }


        /// <summary>
        /// BucketName.
        /// </summary>
        /// <remarks>API Attributes: +DataType:BucketName -Format:Text</remarks>
        public string BucketName { get; set; }

        /// <summary>
        /// Credentials.
        /// </summary>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// Listener Information.
        /// </summary>
        public List<DTO_Listener> listenerinfo { get; set; }

        /// <summary>
        /// crypto
        /// </summary>
        /// <remarks>API Attributes: +DataType:Name -Format:Boolean</remarks>
        public bool crypto { get; set; }

        /// <summary>
        /// delafterupload
        /// </summary>
        /// <remarks>API Attributes: +DataType:StatusCode -Format:Numeric</remarks>
        public bool delafterupload { get; set; }

        /// <summary>
        /// These defaults describe a failure. A response that is never filled in reports status
        /// code 0 and the error message below.
        /// </summary>
        public HLTokenApiDTO()
        {
            // Zero is the failed state. Code that builds a successful response must set a real
            // status code.
            this.StatusCode = 0;
            // This is left in place unless the caller overwrites it, so it also appears whenever a
            // token lookup ends early.
            this.StatusMessage = "[Error] Failed to get authentication token from HLTokenService";
            this.BucketName = string.Empty;
            // An empty Credentials object, not null, so serializers and callers can read it
            // without a null check.
            this.Credentials = new Credentials();
            // An empty list rather than null when no listeners are attached.
            this.listenerinfo = new List<DTO_Listener>();
            this.crypto = false;
            this.delafterupload = false;
        }
    }

}
