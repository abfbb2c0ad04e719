using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_WorkloadRequest : ValtaTo.CommonPlatform.ApiDTO
    {
        public int requestStatus { get; set; }
        public int effectiveRequesterId { get; set; }
        public string effectiveReqesterFirstName { get; set; }
        public string effectiveRequesterLastName { get; set; }
        public string effectiveRequesterEmailAddress { get; set; }
        public string callbackNumber { get; set; }
        public string examTypeName { get; set; }
        public bool reqMon { get; set; }
        public bool reqTue { get; set; }
        public bool reqWed { get; set; }
        public bool reqThu { get; set; }
        public bool reqFri { get; set; }
        public bool reqSat { get; set; }
        public bool reqSun { get; set; }
        public string TZCode { get; set; }
        public int PF_Count { get; set; }
        public int MR_Count { get; set; }
        public int MG_Count { get; set; }
        public int CT_Count { get; set; }
        public int US_Count { get; set; }
        public int OT_Count { get; set; }
        public int id { get; set; }
        public int actualRequesterId { get; set; }
        public int siteId { get; set; }
        public int priority { get; set; }
        public int requestType { get; set; }
        public DateTime startingDateTime { get; set; }
        public int examTypeCode { get; set; }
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
        public string actualReqesterFirstName { get; set; }
        public string actualRequesterLastName { get; set; }
        public string ApproverFirstName { get; set; }
        public string ApproverLastName { get; set; }
        public string Status { get; set; }
        public string priorityName { get; set; }
        public string requestSummary { get; set; }
        public string comment { get; set; }
        public string actualRequesterEmailAddress { get; set; }
        public string ApproveEmailAddress { get; set; }
        public string siteName { get; set; }
        public string ModifierFirstName { get; set; }
        public string ModifierLastName { get; set; }
        public string ModifierEmailAddress { get; set; }
        public string Age { get; set; }
    }
}
