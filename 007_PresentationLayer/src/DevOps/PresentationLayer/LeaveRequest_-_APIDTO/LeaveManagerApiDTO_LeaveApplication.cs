/*
 * Carries one leave request: the requester, type and status codes, start and end as strings, audit
 * timestamps, the users who modified or approved it, and its comments. The constructor fills each
 * reference member with a placeholder so none start null: -1 for numeric codes, empty strings, and
 * empty objects and lists.
 */
using ValtaTo.CommonPlatform;
using System;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class LeaveManagerApiDTO_LeaveApplication: ApiDTO
    {

        public int id { get; set; }
        public ApiDTO_MinimalProvider requester { get; set; }
        public int vacationType { get; set; }
        public int requestStatus { get; set; }
        /// <summary>
        /// Start and end are strings rather than DateTime, so their format is whatever the sender
        /// supplies.
        /// </summary>
        public string startingDateTime { get; set; }
        public string endingDateTime { get; set; }
        public DateTime ts_creationDateTime { get; set; }
        public DateTime ts_modificationDateTime { get; set; }
        public ApiDTO_MinimalProvider modifiedByUser { get; set; }
        public ApiDTO_MinimalProvider approvedByUser { get; set; }
        public List<LeaveManagerApiDTO_LeaveComments> comments { get; set; }
        public DateTime lastReadByCurrentUser { get; set; }
        public ApiDTO_MinimalUser user { get; set; }

        public LeaveManagerApiDTO_LeaveApplication()
        {
            id = -1;
            requester = new ApiDTO_MinimalProvider();
            vacationType = -1;
            requestStatus = -1;
            startingDateTime = string.Empty;
            endingDateTime = string.Empty;
            // new DateTime() equals DateTime.MinValue, the same value the property would hold by
            // default.
            ts_creationDateTime = new DateTime();
            ts_modificationDateTime = new DateTime();
            modifiedByUser = new ApiDTO_MinimalProvider();
            approvedByUser = new ApiDTO_MinimalProvider();
            comments = new List<LeaveManagerApiDTO_LeaveComments>();
            user = new ApiDTO_MinimalUser();
        }
    }
}
