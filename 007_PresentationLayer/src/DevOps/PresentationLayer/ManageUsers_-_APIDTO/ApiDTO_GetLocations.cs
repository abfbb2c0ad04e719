/*
 * Returns location records in a list that the constructor creates empty, so it is not null by
 * default.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetLocations : ApiDTO
    {
        public List<DTO_Location> locationInfo { get; set; }

        public ApiDTO_GetLocations()
        {
            locationInfo = new List<DTO_Location>();
        }
    }
}
