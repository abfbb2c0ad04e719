using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FoundationsGuideEAVData
    {
        public int EAVId { get; set; }
        public int EntityId { get; set; }
        public int Id { get; set; }
        public int? Translation_key { get; set; }
        public string Value { get; set; }
        public int Version { get; set; }
        public DTO_FoundationsGuideLabel Label { get; set; }

        public static DTO_FoundationsGuideEAVData Create(string value) => new DTO_FoundationsGuideEAVData { Value = value };

        public static DTO_FoundationsGuideEAVData Create(DTO_FoundationsGuideLabel label) => new DTO_FoundationsGuideEAVData { Label = label };
    }
}
