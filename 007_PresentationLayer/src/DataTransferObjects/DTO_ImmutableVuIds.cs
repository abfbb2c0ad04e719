using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ImmutableVuIds
    {
        public List<int> ImmutableVuIds { get; set; } = new List<int>();
    }
}
