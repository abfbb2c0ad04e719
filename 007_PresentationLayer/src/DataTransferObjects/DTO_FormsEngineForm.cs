using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormsEngineForm : ICloneable
    {
        public object Clone() => MemberwiseClone();

        public int FormConfigId { get; set; }
        public string Template { get; set; }
        public string TitleBgColor { get; set; }
        public string FormName { get; set; }
        public string TableName { get; set; }
        public string Description { get; set; }
        public string StatusTable_fk { get; set; }
        public string WorkFlowTable { get; set; }
        public string FilterOn { get; set; }
        public string FieldMapTable { get; set; }
        public string FieldAuditsTable { get; set; }
        public string SQLHelper { get; set; }
        public List<string> AdditionalJsFiles { get; set; }
        public bool EnableNavigationPopup { get; set; }
        public bool IsGlobal { get; set; }
        public bool IsSingleton { get; set; }
    }
}
