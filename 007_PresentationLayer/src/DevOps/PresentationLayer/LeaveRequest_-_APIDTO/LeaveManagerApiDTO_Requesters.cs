/*
 * Lists requesters as key-value pairs; the constructor creates the list empty so it is not null by
 * default.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class LeaveManagerApiDTO_Requesters : ApiDTO
    {
        public List<KVPair> Requesters { get; set; }

        public LeaveManagerApiDTO_Requesters()
        {
            Requesters = new List<KVPair>();
        }
    }
}
