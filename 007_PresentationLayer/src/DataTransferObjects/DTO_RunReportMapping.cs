using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_RunReportMapping
    {
        public int _key { get; set; }
        public string errormessage { get; set; }
        public int fk_drillThruId { get; set; }
        public int fk_reportId { get; set; }
        public int fk_runId { get; set; }
        public int fk_runtypeId { get; set; }
        public int fk_statusId { get; set; }
        public int fk_userId { get; set; }
        public DateTime ts_start { get; set; }
    }
}
