using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UserAttribute
    {
        public int MetaDataId { get; set; }
        public string FieldName { get; set; }
        public List<int> KeyValues { get; set; }
        public List<DTO_FilterValue> displaytextandkeyset { get; set; }
    }
}
