using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetMetaDataMeasureList : ServiceResponse
    {
        public List<DTO_MetaData> MetaDataList { get; set; } = new List<DTO_MetaData>();
    }
}
