using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FilteredAttributes
    {
        public List<DTO_MetaData> data { get; set; } = new List<DTO_MetaData>();
    }
}
