using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_SaveUserVisualUnitViewerType : ServiceResponse
    {
        public VisualUnitViewerType UpdatedViewerType { get; set; }
        public int VisualUnitId { get; set; }
    }
}
