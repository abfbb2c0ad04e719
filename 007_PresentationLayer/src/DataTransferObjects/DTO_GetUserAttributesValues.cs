using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_GetUserAttributesValues
    {
        public int MetaDataId { get; set; }
        public List<DTO_MetaDataValue> ValueList { get; set; } = new List<DTO_MetaDataValue>();
    }
}
