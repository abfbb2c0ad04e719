using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_PermittedSite
    {
        public int Id { get; set; }
        public string SiteName { get; set; }
        public string TzCode { get; set; }
    }
}
