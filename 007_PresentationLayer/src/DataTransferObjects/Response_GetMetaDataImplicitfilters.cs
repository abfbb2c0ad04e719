using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetMetaDataImplicitfilters : ServiceResponse
    {
        public List<DTO_ImplicitFilter> ImplicitFilterlist { get; set; } = new List<DTO_ImplicitFilter>();
    }
}
