using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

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
        public IEnumerable<DDTO_VisualUnitDetail> MeasureList { get; set; }
    }
}
