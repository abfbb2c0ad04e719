using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FoundationsContentGuideSection
    {
        public string Color { get; set; }
        public int DisplayOrder { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string ProfilePic { get; set; }
    }
}
