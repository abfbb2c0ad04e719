using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DataMetadataDrillThruColumn
    {
        public string AllowedPrivileges { get; set; }
        public int fk_ocvid { get; set; }
        public int Id { get; set; }
        public string storedProcedureToFetchTargetObject { get; set; }
    }
}
