using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormsEngineResponse_Status
    {
        public bool IsReadOnly { get; set; }
        public string LastUpdatedBy { get; set; }
        public string LastUpdatedOn { get; set; }
        public string PDFName { get; set; }
        public string ReportStatus { get; set; }
        public int StatusId { get; set; }
    }
}
