using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FoundationsContentGuide
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<DTO_FoundationsContentGuideSection> Sections { get; set; } = new List<DTO_FoundationsContentGuideSection>();
    }
}
