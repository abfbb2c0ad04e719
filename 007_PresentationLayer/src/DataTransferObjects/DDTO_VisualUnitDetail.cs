using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A detail of a visual unit as the query is built from it: with its metadata's value, the user's attribute
    /// values that personalize it, and the result of the single-value report that it stands for.
    /// </summary>
    public class DDTO_VisualUnitDetail : DTO_VisualUnitDetail
    {
        public List<DTO_MetaDataUserAttribute> MetaDataUserAttribute { get; set; } = new List<DTO_MetaDataUserAttribute>();
        public DTO_MetaDataValue MetaDataValue { get; set; }
        public DTO_VisualUnit SVUName { get; set; }
        public DDTO_RunVisualUnitResult SVUResult { get; set; }
    }
}
