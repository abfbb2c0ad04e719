using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A condition on a list: its type and the values it takes.
    /// </summary>
    public class Conditions
    {
        public string conditionType { get; set; }
        public List<string> conditionData { get; set; } = new List<string>();
        public APIConditionType conditionTypeEnum { get; set; }
    }

    /// <summary>
    /// The kinds of conditions the users' list takes: by status.
    /// </summary>
    public enum APIConditionType
    {
        kStatus
    }
}
