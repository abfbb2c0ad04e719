/*
 * A comment on a leave request, linked by requestId, with the posting provider and user. The
 * constructor sets both ids to -1 and fills the text and poster objects so none start null; the
 * timestamp is DateTime.MinValue.
 */
using ValtaTo.CommonPlatform;
using System;

namespace ValtaTo.PresentationLayer
{
    public class LeaveManagerApiDTO_LeaveComments : ApiDTO
    {
        public int id { get; set; }
        public int requestId { get; set; }
        public DateTime ts_creationDateTime { get; set; }
        public ApiDTO_MinimalProvider postedBy { get; set; }
        public ApiDTO_MinimalUser postedByUser { get; set; }
        public string Comment { get; set; }

        public LeaveManagerApiDTO_LeaveComments()
        {
            id = -1;
            requestId = -1;
            ts_creationDateTime = new DateTime();
            postedBy = new ApiDTO_MinimalProvider();
            Comment = string.Empty;
            postedByUser = new ApiDTO_MinimalUser();
        }
    }
}
