using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A named set of measures.
    /// </summary>
    public class DTO_MeasureSet
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid Guid { get; set; }
        public DateTime CreatedOn { get; set; }

        public DTO_MeasureSet()
        {
        }

        public DTO_MeasureSet(int id)
        {
            Id = id;
        }
    }
}
