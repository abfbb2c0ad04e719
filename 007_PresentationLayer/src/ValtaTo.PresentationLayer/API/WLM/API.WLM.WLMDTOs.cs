using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System;
using System.Collections.Generic;

namespace PresentationLayer.APIDTOs
{

    /// <summary>
    /// WlmAccountInfo
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class WlmApiDTO_AccountInfo : ApiDTO
    {
        /// <summary>
        /// Id
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int Id { get; set; }
    }

    /// <summary>
    /// WlmPermissions
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class WlmAPIDTO_WlmPermissions : ApiDTO
    {
        /// <summary>
        /// CanChangeSite
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool CanChangeSite { get; set; }

        /// <summary>
        /// CanDelegateUser
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool CanDelegateUser { get; set; }

        /// <summary>
        /// CanDecline
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool CanDecline { get; set; }

        /// <summary>
        /// CanAccept
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool CanAccept { get; set; }

        /// <summary>
        /// CanCancel
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool CanCancel { get; set; }
        /// <summary>
        /// CanSubmit and CanMessage are set only in the constructor below and carry no API
        /// attribute remarks, unlike the other flags.
        /// </summary>
        public bool CanSubmit { get; set; }
        public bool CanMessage { get; set; }


        /// <summary>
        /// These are the permissions a caller gets before any rule narrows them. Cancel, change
        /// site, submit and message start allowed. Decline and accept start denied. CanDelegateUser
        /// is not assigned, so it keeps the bool default of false.
        /// </summary>
        public WlmAPIDTO_WlmPermissions()
        {
            // Allowed flags start true. Code that restricts a user must clear them explicitly.
            // Leaving one untouched grants it.
            this.CanCancel = true;
            this.CanChangeSite = true;
            // Accept and decline start false. Code that lets a user act on a request must set
            // these itself.
            this.CanDecline = false;
            this.CanAccept = false;
            this.CanSubmit = true;
            this.CanMessage = true;
        }
    }

    /// <summary>
    /// WlmConfig
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class WlmApiDTO_ConfigInfo : ApiDTO
    {
        /// <summary>
        /// Config
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public Dictionary<String, Dictionary<int, String>> Config { get; set; }

        /// <summary>
        /// Config is created empty so lookups by outer key work without a null check. A missing key
        /// still throws on the indexer.
        /// </summary>
        public WlmApiDTO_ConfigInfo()
        {
            // The outer key is a string. Each inner dictionary maps an int to a string. An empty
            // outer dictionary means no configuration was loaded.
            Config = new Dictionary<string, Dictionary<int, string>>();
        }
    }

    /// <summary>
    /// WlmWorkloadRequest
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class WlmAPIDTO_WorkloadRequest : ApiDTO
    {
        /// <summary>
        /// Id
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int id { get; set; }
        /// <summary>
        /// ActualRequestor
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int actualRequesterId { get; set; }
        /// <summary>
        /// SiteId
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int siteId { get; set; }
        /// <summary>
        /// Priority
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int priority { get; set; }
        /// <summary>
        /// RequestType
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int requestType { get; set; }
        /// <summary>
        /// ExamTypeCode
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int examTypeCode { get; set; }
        /// <summary>
        /// StartingDateTime
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public DateTime startingDateTime { get; set; }
        /// <summary>
        /// EndingDateTime
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public DateTime endingDateTime { get; set; }
        /// <summary>
        /// CreationDateTime
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public DateTime ts_creationDateTime { get; set; }
        /// <summary>
        /// ModificationDateTime
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public DateTime ts_modificationDateTime { get; set; }
        /// <summary>
        /// ModifiedByUserId
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int modifiedByUserId { get; set; }
        /// <summary>
        /// IsDeleted
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool isDeleted { get; set; }
        /// <summary>
        /// ApproverUserId
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int approverUserId { get; set; }
        /// <summary>
        /// ActualReqesterFirstName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string actualReqesterFirstName { get; set; }
        /// <summary>
        /// ActualReqesterLastName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string actualRequesterLastName { get; set; }
        /// <summary>
        /// ApproverFirstName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ApproverFirstName { get; set; }
        /// <summary>
        /// ApproverLastName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ApproverLastName { get; set; }
        /// <summary>
        /// Status
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string Status { get; set; }
        /// <summary>
        /// Priority
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string priorityName { get; set; }
        /// <summary>
        /// RequestSummary
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string requestSummary { get; set; }
        /// <summary>
        /// Comment
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string comment { get; set; }
        /// <summary>
        /// ActualRequesterEmailAddress
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string actualRequesterEmailAddress { get; set; }
        /// <summary>
        /// ApprovalEmailAddress
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ApproveEmailAddress { get; set; }
        /// <summary>
        /// SiteName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string siteName { get; set; }
        /// <summary>
        /// ModifierLastName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ModifierLastName { get; set; }
        /// <summary>
        /// ModifierEmailAddress
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ModifierEmailAddress { get; set; }
        /// <summary>
        /// ModifierFirstName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ModifierFirstName { get; set; }
        /// <summary>
        /// RequestStatus
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int requestStatus { get; set; }
        /// <summary>
        /// EffectiveRequestorId
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int effectiveRequesterId { get; set; }
        /// <summary>
        /// EffectRequestorEmailAddress
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string effectiveRequesterEmailAddress { get; set; }
        /// <summary>
        /// EffectiveRequestorFirstName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string effectiveReqesterFirstName { get; set; }
        /// <summary>
        /// EffectiveRequestorLastName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string effectiveRequesterLastName { get; set; }

        /// <summary>
        /// CallbackNumber
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string callbackNumber { get; set; }

        /// <summary>
        /// ExamType
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string examTypeName { get; set; }

        /// <summary>
        /// reqMonFlag
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool reqMon { get; set; }

        /// <summary>
        /// reqTueFlag
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool reqTue { get; set; }

        /// <summary>
        /// reqWedFlag
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool reqWed { get; set; }

        /// <summary>
        /// reqThuFlag
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool reqThu { get; set; }

        /// <summary>
        /// reqFriFlag
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool reqFri { get; set; }

        /// <summary>
        /// reqSatFlag
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool reqSat { get; set; }

        /// <summary>
        /// reqSunFlag
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool reqSun { get; set; }

        /// <summary>
        /// TZCode
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string TZCode { get; set; }

        /// <summary>
        /// PF_Count
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int PF_Count { get; set; }

        /// <summary>
        /// CT_Count
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int CT_Count { get; set; }

        /// <summary>
        /// MR_Count
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int MR_Count { get; set; }

        /// <summary>
        /// US_Count
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int US_Count { get; set; }

        /// <summary>
        /// OT_Count
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int OT_Count { get; set; }

        /// <summary>
        /// MG_Count
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int MG_Count { get; set; }
    }

    /// <summary>
    /// WlmWlmComment
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class WlmAPIDTO_wlmComment : ApiDTO
    {
        /// <summary>
        /// Id
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int id { get; set; }

        /// <summary>
        /// RequestId
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int requestId { get; set; }
        /// <summary>
        /// PostedById
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public int postedById { get; set; }
        /// <summary>
        /// IsDeleted
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public bool isDeleted { get; set; }
        /// <summary>
        /// Comment
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string Comment { get; set; }
        /// <summary>
        /// FirstName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string FirstName { get; set; }
        /// <summary>
        /// LastName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string LastName { get; set; }
        /// <summary>
        /// EmailAddress
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string EmailAddress { get; set; }
        /// <summary>
        /// CreationDateTime
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public DateTime ts_creationDateTime { get; set; }
    }

    /// <summary>
    /// WlmPermittedSite
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:JSON</remarks>
    public class WlmAPIDTO_PermittedSite : ApiDTO
    {
        /// <summary>
        /// SiteId
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:JSON</remarks>
        public int Id { get; set; }
        /// <summary>
        /// SiteName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:JSON</remarks>
        public string SiteName { get; set; }
        /// <summary>
        /// TZCode
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:JSON</remarks>
        public string TzCode { get; set; }

        /// <summary>
        /// This is the only constructor, so every instance is built from a DTO_PermittedSite. A
        /// null argument throws a NullReferenceException on the first property read.
        /// </summary>
        public WlmAPIDTO_PermittedSite(DTO_PermittedSite request)
        {
            // Only the id, name and time zone code are copied. Any other field on the source is
            // dropped from the API shape.
            this.Id = request.Id;
            this.SiteName = request.SiteName;
            this.TzCode = request.TzCode;
        }
    }
}
