/*
 * Response listing feature securities; the list is created empty so callers can add to it
 * directly.
 */
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class APiDTO_GetSecurities:ApiDTO
    {
        public List<DTO_FeatureSecurity> securityList { get; set; }

        public APiDTO_GetSecurities()
        {
            securityList = new List<DTO_FeatureSecurity>();
        }
    }
}
