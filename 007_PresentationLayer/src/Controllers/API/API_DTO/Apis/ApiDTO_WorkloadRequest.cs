/*
 * Builds an API-facing copy of a workload request from a DTO_WorkloadRequest. The constructor is
 * the only code here. It assigns each declared property from the member of the same name on the
 * source, with no conversion, validation or computed values. The copy is therefore exactly as
 * consistent as the source object.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    /// Declaring a constructor with a parameter removes the implicit parameterless one, so new
    /// instances can only be made from a DTO_WorkloadRequest.
    /// </summary>
    public class ApiDTO_WorkloadRequest : ApiDTO
    {
        public int id { get; set; }
        public int actualRequesterId { get; set; }
        public int siteId { get; set; }
        public int priority { get; set; }
        public int requestType { get; set; }
        public int examTypeCode { get; set; }
        /// <summary>
        /// Start and end are held both as DateTime values and as separate date and time strings.
        /// The constructor copies both forms unchanged, so the two agree only if the source already
        /// agreed.
        /// </summary>
        public DateTime startingDateTime { get; set; }
        public DateTime endingDateTime { get; set; }
        public string startingDate { get; set; }
        public string startingTime { get; set; }
        public string endingDate { get; set; }
        public string endingTime { get; set; }
        public DateTime ts_creationDateTime { get; set; }
        public DateTime ts_modificationDateTime { get; set; }
        public int modifiedByUserId { get; set; }
        public bool isDeleted { get; set; }
        public int approverUserId { get; set; }
        /// <summary>
        /// The spelling "Reqester" here, and on effectiveReqesterFirstName, matches the source
        /// member it is copied from. Renaming either property means updating its assignment in the
        /// constructor too.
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
        /// <summary>
        /// Age is a string taken directly from the source; nothing in this class derives it from
        /// the creation or modification timestamps.
        /// </summary>
        public string? Age { get; set; }
        /// <summary>
        /// requestStatus (int) and Status (string) are copied independently, so no check ties one
        /// to the other.
        /// </summary>
        public int requestStatus { get; set; }
        public int effectiveRequesterId { get; set; }
        public string? effectiveRequesterEmailAddress { get; set; }
        public string? effectiveReqesterFirstName { get; set; }
        public string? effectiveRequesterLastName { get; set; }
        public string? callbackNumber { get; set; }
        public string? examTypeName { get; set; }
        /// <summary>
        /// Seven weekday flags, reqMon through reqSun, one per day. They are copied as given; for
        /// example, a request with only reqMon and reqFri true keeps exactly those two set.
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
        /// Six per-category counts, each copied unchanged; no total is computed here, so a caller
        /// wanting one must sum the six fields itself.
        /// </summary>
        public int PF_Count { get; set; }
        public int CT_Count { get; set; }
        public int MR_Count { get; set; }
        public int US_Count { get; set; }
        public int OT_Count { get; set; }
        public int MG_Count { get; set; }

        /// <summary>
        /// A null argument throws NullReferenceException at the first member read. Every member is
        /// a value type or an immutable string, so later changes to the source object do not alter
        /// this copy.
        /// </summary>
        public ApiDTO_WorkloadRequest(DTO_WorkloadRequest dtoWorlLoadRequest)
        {
            this.id = dtoWorlLoadRequest.id;
            this.actualRequesterId = dtoWorlLoadRequest.actualRequesterId;
            this.siteId = dtoWorlLoadRequest.siteId;
            this.priority = dtoWorlLoadRequest.priority;
            this.requestType = dtoWorlLoadRequest.requestType;
            this.examTypeCode = dtoWorlLoadRequest.examTypeCode;
            this.startingDateTime = dtoWorlLoadRequest.startingDateTime;
            this.endingDateTime = dtoWorlLoadRequest.endingDateTime;
            // The date and time strings are assigned without parsing. A malformed or null value
            // from the source passes straight through despite the non-nullable string
            // declarations.
            this.startingDate = dtoWorlLoadRequest.startingDate;
            this.startingTime = dtoWorlLoadRequest.startingTime;
            this.endingDate = dtoWorlLoadRequest.endingDate;
            this.endingTime = dtoWorlLoadRequest.endingTime;
            this.ts_creationDateTime = dtoWorlLoadRequest.ts_creationDateTime;
            this.ts_modificationDateTime = dtoWorlLoadRequest.ts_modificationDateTime;
            this.modifiedByUserId = dtoWorlLoadRequest.modifiedByUserId;
            this.isDeleted = dtoWorlLoadRequest.isDeleted;
            this.approverUserId = dtoWorlLoadRequest.approverUserId;
            this.actualReqesterFirstName = dtoWorlLoadRequest.actualReqesterFirstName;
            this.actualRequesterLastName = dtoWorlLoadRequest.actualRequesterLastName;
            this.ApproverFirstName = dtoWorlLoadRequest.ApproverFirstName;
            this.ApproverLastName = dtoWorlLoadRequest.ApproverLastName;
            this.Status = dtoWorlLoadRequest.Status;
            this.priorityName = dtoWorlLoadRequest.priorityName;
            this.requestSummary = dtoWorlLoadRequest.requestSummary;
            this.comment = dtoWorlLoadRequest.comment;
            this.actualRequesterEmailAddress = dtoWorlLoadRequest.actualRequesterEmailAddress;
            this.ApproveEmailAddress = dtoWorlLoadRequest.ApproveEmailAddress;
            this.siteName = dtoWorlLoadRequest.siteName;
            this.ModifierLastName = dtoWorlLoadRequest.ModifierLastName;
            this.ModifierEmailAddress = dtoWorlLoadRequest.ModifierEmailAddress;
            this.ModifierFirstName = dtoWorlLoadRequest.ModifierFirstName;
            this.Age = dtoWorlLoadRequest.Age;
            this.requestStatus = dtoWorlLoadRequest.requestStatus;
            this.effectiveRequesterId = dtoWorlLoadRequest.effectiveRequesterId;
            this.effectiveRequesterEmailAddress = dtoWorlLoadRequest.effectiveRequesterEmailAddress;
            this.effectiveReqesterFirstName = dtoWorlLoadRequest.effectiveReqesterFirstName;
            this.effectiveRequesterLastName = dtoWorlLoadRequest.effectiveRequesterLastName;
            this.callbackNumber = dtoWorlLoadRequest.callbackNumber;
            this.examTypeName = dtoWorlLoadRequest.examTypeName;
            this.reqMon = dtoWorlLoadRequest.reqMon;
            this.reqTue = dtoWorlLoadRequest.reqTue;
            this.reqWed = dtoWorlLoadRequest.reqWed;
            this.reqThu = dtoWorlLoadRequest.reqThu;
            this.reqFri = dtoWorlLoadRequest.reqFri;
            this.reqSat = dtoWorlLoadRequest.reqSat;
            this.reqSun = dtoWorlLoadRequest.reqSun;
            // TZCode is copied alongside the DateTime fields, but no time-zone adjustment is
            // applied to them here.
            this.TZCode = dtoWorlLoadRequest.TZCode;
            this.PF_Count = dtoWorlLoadRequest.PF_Count;
            this.CT_Count = dtoWorlLoadRequest.CT_Count;
            this.MR_Count = dtoWorlLoadRequest.MR_Count;
            this.US_Count = dtoWorlLoadRequest.US_Count;
            this.OT_Count = dtoWorlLoadRequest.OT_Count;
            // A property added to this class keeps its default value (0, false, null or
            // DateTime.MinValue) unless a matching assignment is added to this constructor.
            this.MG_Count = dtoWorlLoadRequest.MG_Count;
        }
    }
}
