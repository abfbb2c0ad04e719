using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_OCVSettings
    {
        public string AllowedPrivileges { get; set; }
        public string Description { get; set; }
        public string Hint { get; set; }
        public int Id { get; set; }
        public bool IsSearchable { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Pattern { get; set; }
        public string StoredProcedure { get; set; }
        public string StoredProcParams { get; set; }
        public string ValidationMessage { get; set; }
    }
}
