using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_GetAppDimensionFieldPulldownValues
    {
        public DataSet AppDimensionFieldPulldownValues { get; set; }
    }
}
