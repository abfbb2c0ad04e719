using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A cell's text as an export sorts it: a date, else a number, else the text (lower case); not valid when empty.
    /// </summary>
    public class SortableValue
    {
        public bool IsValid { get; set; }
        public double Numeric { get; set; }
        public string String { get; set; }
        public DateTime? Date { get; set; }
    }
}
