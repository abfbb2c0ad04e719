using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AdminTool
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string ToolSPName { get; set; }
        public string ToolDescription { get; set; }
        public List<DTO_AdminToolParam> ParamList { get; set; }
        public int AccessType { get; set; }
        public string DiscoverHelpText { get; set; }
        public string DisplayName { get; set; }
    }
}
