/*
 * Role security details response with a data string, a count, feature securities, and attribute
 * names and descriptions; no constructor runs, so every reference member starts null.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetRoleSecurityDetails : ApiDTO
    {
        public string roleSecData { get; set; }
        public int roleSecCount { get; set; }
        public List<DTO_FeatureSecurity> FeaturesSecurity { get; set; }

        public DTO_RoleAttributes dTO_RoleAttributes { get; set; }
        public List<string> AttributeName { get; set; }
        public List<string> AttributeDescription { get; set; }

        
    }
}
