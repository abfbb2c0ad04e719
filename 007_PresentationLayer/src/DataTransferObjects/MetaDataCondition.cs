using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The conditions that a list of metadata fields is narrowed by.
    /// </summary>
    public class MetaDataCondition
    {
        public List<Conditions> conditions { get; set; } = new List<Conditions>();
    }
}
