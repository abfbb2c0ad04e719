using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_RunDetail
    {
        public int _key { get; set; }
        public int fk_scopeId { get; set; }
        public int fk_statusId { get; set; }
        public int fk_userId { get; set; }
        public string Guid { get; set; }
        public string RunName { get; set; }
        public DateTime? ts_end { get; set; }
        public DateTime ts_start { get; set; }
    }
}
