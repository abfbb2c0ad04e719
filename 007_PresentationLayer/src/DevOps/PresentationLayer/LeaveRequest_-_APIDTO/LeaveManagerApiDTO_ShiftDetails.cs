/*
 * Holds a time range and a requester id with two data mapper blobs; there is no constructor, so
 * both blobs stay null until set.
 */
using ValtaTo.CommonPlatform;
using System;

namespace ValtaTo.PresentationLayer
{
    public class LeaveManagerApiDTO_ShiftDetails: ApiDTO
    {
        public DateTime startDateTime { get; set; }
        public DateTime endDateTime { get; set; }
        public int requesterId { get; set; }
        public DataMapperApiDTO_DataMapperBlob shiftDetails { get; set; }
        public DataMapperApiDTO_DataMapperBlob recommendations { get; set; }
    }
}
