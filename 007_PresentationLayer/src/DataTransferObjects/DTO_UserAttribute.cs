using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's values of a metadata attribute (their keys, and texts with keys).
    /// </summary>
    public class DTO_UserAttribute
    {
        public int userId { get; set; }
        public int MetaDataId { get; set; }
        public string FieldName { get; set; }
        public List<int> KeyValues { get; set; } = new List<int>();
        public List<DTO_FilterValue> displaytextandkeyset { get; set; } = new List<DTO_FilterValue>();
        public bool managerAttribute { get; set; }
        public bool showInUserSettings { get; set; }
    }
}
