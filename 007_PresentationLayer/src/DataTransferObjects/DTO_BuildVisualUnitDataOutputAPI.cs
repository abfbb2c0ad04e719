using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_BuildVisualUnitDataOutputAPI
    {
        public string Action { get; set; }
        public string Measure { get; set; }
        public string MeasureText { get; set; }
        public double MeasureValue { get; set; }
        public string Progress { get; set; }
        public string TargetText { get; set; }
        public string TargetType { get; set; }
        public double TargetValue { get; set; }
    }
}
