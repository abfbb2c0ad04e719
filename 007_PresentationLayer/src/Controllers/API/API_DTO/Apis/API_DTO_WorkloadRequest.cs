/*
 * Flattens a DTO_WorkloadRequest into an API object whose members mirror the source one to one.
 * Ids and codes are ints, and start and end appear both as DateTime values and as separate date
 * and time strings. The people involved are given by id, name and email address, followed by seven
 * weekday flags and six per-type counts. An instance is created either empty, for a caller to
 * fill, or by the copy constructor, which reads each source member of the same name.
 * ApiDTO_WorkloadRequest holds the same member set but has no empty constructor.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    /// Each member is a plain auto-property with no validation, so whatever the copy constructor or
    /// a caller assigns is what the object carries.
    /// </summary>
    public class Api_DTO_WorkloadRequest : ApiDTO
    {
        public int id { get; set; }
        public int actualRequesterId { get; set; }
        public int siteId { get; set; }
        public int priority { get; set; }
        public int requestType { get; set; }
        public int examTypeCode { get; set; }
        /// <summary>
        /// The DateTime pair and the four string fields below describe the same start and end in
        /// two forms; nothing in this class derives one from the other or checks that they agree.
        /// </summary>
        public DateTime startingDateTime { get; set; }
        public DateTime endingDateTime { get; set; }
        public string? startingDate { get; set; }
        public string? startingTime { get; set; }
        public string? endingDate { get; set; }
        public string? endingTime { get; set; }
        public DateTime ts_creationDateTime { get; set; }
        public DateTime ts_modificationDateTime { get; set; }
        public int modifiedByUserId { get; set; }
        public bool isDeleted { get; set; }
        public int approverUserId { get; set; }
        /// <summary>
        /// The spelling actualReqesterFirstName, like effectiveReqesterFirstName, matches the
        /// source member it is copied from, so a rename has to change the copy constructor's
        /// assignment as well.
        /// </summary>
        public string? actualReqesterFirstName { get; set; }
        public string? actualRequesterLastName { get; set; }
        public string? ApproverFirstName { get; set; }
        public string? ApproverLastName { get; set; }
        public string? Status { get; set; }
        public string? priorityName { get; set; }
        public string? requestSummary { get; set; }
        public string? comment { get; set; }
        public string? actualRequesterEmailAddress { get; set; }
        public string? ApproveEmailAddress { get; set; }
        public string? siteName { get; set; }
        public string? ModifierLastName { get; set; }
        public string? ModifierEmailAddress { get; set; }
        public string? ModifierFirstName { get; set; }
        public string? Age { get; set; }
        /// <summary>
        /// requestStatus and Status are separate members, an int and a string, copied
        /// independently; neither is computed from the other here.
        /// </summary>
        public int requestStatus { get; set; }
        public int effectiveRequesterId { get; set; }
        public string? effectiveRequesterEmailAddress { get; set; }
        public string? effectiveReqesterFirstName { get; set; }
        public string? effectiveRequesterLastName { get; set; }
        public string? callbackNumber { get; set; }
        public string? examTypeName { get; set; }
        /// <summary>
        /// Seven independent flags, one per weekday name; no rule here requires any of them to be
        /// set, so all seven may be false.
        /// </summary>
        public bool reqMon { get; set; }
        public bool reqTue { get; set; }
        public bool reqWed { get; set; }
        public bool reqThu { get; set; }
        public bool reqFri { get; set; }
        public bool reqSat { get; set; }
        public bool reqSun { get; set; }
        public string? TZCode { get; set; }
        /// <summary>
        /// The six counts are plain ints copied as they stand; no total is kept, and nothing here
        /// stops them from being negative.
        /// </summary>
        public int PF_Count { get; set; }
        public int CT_Count { get; set; }
        public int MR_Count { get; set; }
        public int US_Count { get; set; }
        public int OT_Count { get; set; }
        public int MG_Count { get; set; }

        /// <summary>
        /// Leaves every member at its type default: 0 for ints, false for bools, DateTime.MinValue
        /// for the DateTime members and null for strings.
        /// </summary>
        public Api_DTO_WorkloadRequest()
        {

        }
        /// <summary>
        /// Copies all 53 members from the source, one assignment each; a null argument fails with
        /// NullReferenceException on the first read. Adding a member to this class needs a matching
        /// line here, or the member stays at its default.
        /// </summary>
        public Api_DTO_WorkloadRequest(DTO_WorkloadRequest dTO_WorkloadRequest)
        {
            this.id = dTO_WorkloadRequest.id;
            this.actualRequesterId = dTO_WorkloadRequest.actualRequesterId;
            this.siteId = dTO_WorkloadRequest.siteId;
            this.priority = dTO_WorkloadRequest.priority;
            this.requestType = dTO_WorkloadRequest.requestType;
            this.startingDateTime = dTO_WorkloadRequest.startingDateTime;
            this.examTypeCode = dTO_WorkloadRequest.examTypeCode;
            this.endingDateTime = dTO_WorkloadRequest.endingDateTime;
            this.startingDate = dTO_WorkloadRequest.startingDate;
            this.startingTime = dTO_WorkloadRequest.startingTime;
            this.endingDate = dTO_WorkloadRequest.endingDate;
            this.endingTime = dTO_WorkloadRequest.endingTime;
            this.ts_creationDateTime = dTO_WorkloadRequest.ts_creationDateTime;
            this.ts_modificationDateTime = dTO_WorkloadRequest.ts_modificationDateTime;
            this.modifiedByUserId = dTO_WorkloadRequest.modifiedByUserId;
            this.isDeleted = dTO_WorkloadRequest.isDeleted;
            this.approverUserId = dTO_WorkloadRequest.approverUserId;
            this.actualReqesterFirstName = dTO_WorkloadRequest.actualReqesterFirstName;
            this.actualRequesterLastName = dTO_WorkloadRequest.actualRequesterLastName;
            this.ApproverFirstName = dTO_WorkloadRequest.ApproverFirstName;
            this.ApproverLastName = dTO_WorkloadRequest.ApproverLastName;
            this.Status = dTO_WorkloadRequest.Status;
            this.priorityName = dTO_WorkloadRequest.priorityName;
            this.requestSummary = dTO_WorkloadRequest.requestSummary;
            this.comment = dTO_WorkloadRequest.comment;
            this.actualRequesterEmailAddress = dTO_WorkloadRequest.actualRequesterEmailAddress;
            this.ApproveEmailAddress = dTO_WorkloadRequest.ApproveEmailAddress;
            this.siteName = dTO_WorkloadRequest.siteName;
            this.ModifierFirstName = dTO_WorkloadRequest.ModifierFirstName;
            this.ModifierLastName = dTO_WorkloadRequest.ModifierLastName;
            this.ModifierEmailAddress = dTO_WorkloadRequest.ModifierEmailAddress;
            this.Age = dTO_WorkloadRequest.Age;
            this.requestStatus = dTO_WorkloadRequest.requestStatus;
            this.effectiveRequesterId = dTO_WorkloadRequest.effectiveRequesterId;
            this.effectiveReqesterFirstName = dTO_WorkloadRequest.effectiveReqesterFirstName;
            this.effectiveRequesterLastName = dTO_WorkloadRequest.effectiveRequesterLastName;
            this.effectiveRequesterEmailAddress = dTO_WorkloadRequest.effectiveRequesterEmailAddress;
            this.callbackNumber = dTO_WorkloadRequest.callbackNumber;
            this.examTypeName = dTO_WorkloadRequest.examTypeName;
            this.reqMon = dTO_WorkloadRequest.reqMon;
            this.reqTue = dTO_WorkloadRequest.reqTue;
            this.reqWed = dTO_WorkloadRequest.reqWed;
            this.reqThu = dTO_WorkloadRequest.reqThu;
            this.reqFri = dTO_WorkloadRequest.reqFri;
            this.reqSat = dTO_WorkloadRequest.reqSat;
            this.reqSun = dTO_WorkloadRequest.reqSun;
            this.TZCode = dTO_WorkloadRequest.TZCode;
            this.PF_Count = dTO_WorkloadRequest.PF_Count;
            this.MR_Count = dTO_WorkloadRequest.MR_Count;
            this.MG_Count = dTO_WorkloadRequest.MG_Count;
            this.CT_Count = dTO_WorkloadRequest.CT_Count;
            this.US_Count = dTO_WorkloadRequest.US_Count;
            this.OT_Count = dTO_WorkloadRequest.OT_Count;
        }
    }
}
