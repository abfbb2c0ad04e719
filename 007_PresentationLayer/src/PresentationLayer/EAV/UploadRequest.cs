/*
 * Upload request payload used for both JSON and WCF. Opt-in member serialization sends only
 * [JsonProperty] members to JSON, and the DataMember attributes fix the WCF contract name and
 * field order.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using ValtaTo;
using ValtaTo.Utilities;
using ValtaTo.ServiceLayer;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;

namespace  ValtaTo.PresentationLayer
{
    [JsonObject(MemberSerialization.OptIn)]
    [DataContract(Name = "UploadRequest")]
    public class UploadFileRequest : INirvanaDTO
    {
        /// <summary>
        /// The data contract name is "userID" while JSON keeps the property name "userId", so the
        /// two wire formats spell it differently.
        /// </summary>
        [JsonProperty]
        [DataMember(Name = "userID", Order=0)]
        public long userId { get; set; }

        [JsonProperty]
        [DataMember(Name = "tokenId", Order = 1)]
        public String tokenId { get; set; }

        [JsonProperty]
        [DataMember(Name = "clientId", Order = 2)]
        public Guid clientId { get; set; }

        /// <summary>
        /// UInt16, so values range from 0 to 65535.
        /// </summary>
        [JsonProperty]
        [DataMember(Name = "functionTypeId", Order = 3)]
        public UInt16 functionTypeId { get; set; }


        [JsonProperty]
        [DataMember(Name = "nodeId", Order = 4)]
        public String nodeId { get; set; }

        /// <summary>
        /// An omitted value leaves 0, which names no EAV member because that enum starts at 1.
        /// </summary>
        [JsonProperty]
        [DataMember(Name = "EAV", Order = 5)]
        public EAV EAV { get; set; }

        [JsonProperty]
        [DataMember(Name = "pipeRedirection", Order = 6)]
        public String pipeRedirection { get; set; }

        [JsonProperty]
        [DataMember(Name = "pipeF1", Order = 7)]
        public ValtaToFunctions pipeF1 { get; set; }

        [JsonProperty]
        [DataMember(Name = "pipeF2", Order = 8)]
        public ValtaToFunctions pipeF2 { get; set; }

        [JsonProperty]
        [DataMember(Name = "pipeF3", Order = 9)]
        public ValtaToFunctions pipeF3 { get; set; }

        /// <summary>
        /// Typed as object, so its runtime shape depends on the serializer that fills it.
        /// </summary>
        [JsonProperty]
        [DataMember(Name = "data", Order = 10)]
        public object data { get; set; }

    }

}
