/*
 * An empty request type plus a response that carries attribute metadata and a separate list of
 * integer value counts. The constructor creates both lists empty.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetUserAttributesReq : ApiDTO
    {
        
    }
    public class ApiDTO_GetUserAttributes : ApiDTO
    {
        public List<DTO_MetaData> userAttributesFieldList { get; set; }

        public List<int> userAttributesFieldList_ValueCount { get; set; }

        public ApiDTO_GetUserAttributes()
        {
            userAttributesFieldList = new List<DTO_MetaData>();
            userAttributesFieldList_ValueCount = new List<int>();
        }
    }
}
