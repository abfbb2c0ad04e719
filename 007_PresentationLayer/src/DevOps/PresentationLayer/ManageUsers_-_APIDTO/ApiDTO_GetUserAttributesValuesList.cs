/*
 * A request names an attribute list by name, id and filter text, which default to empty, -1 and
 * empty. The response's single value-list member is set to null explicitly, so callers must check
 * it before use.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetUserAttributesValuesList : ApiDTO
    {
        public string listname { get; set; }

        public int listid { get; set; }

        public string filtertext { get; set; }

        public ApiDTO_GetUserAttributesValuesList()
        {
            listname = string.Empty;
            listid = -1;
            filtertext = string.Empty;
        }
    }

    public class ApiDTO_GetUserAttributesValueList : ApiDTO
    {
        public DTO_GetUserAttributesValues userAttributesValueList { get; set; }

        public ApiDTO_GetUserAttributesValueList()
        {
            userAttributesValueList = null;
        }
    }
}
