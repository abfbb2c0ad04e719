/*
 * One chart filter as returned to the client: the visual unit detail it applies to, plus raw and
 * display values, each as a single string and as a list. The constructor sets all five properties
 * to non-null empty values.
 */
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.BusinessLayer.Utils.FoundationsResponse
{
    public class ChartFilter
    {
        public DTO_VisualUnitDetail filterVUDetail { get; set; }
        public string rawValue { get; set; }
        public List<string> rawValueList { get; set; }
        public string displayValue { get; set; }
        public List<string> displayValueList { get; set; }
        public ChartFilter()
        {
            filterVUDetail = new DTO_VisualUnitDetail();
            rawValue = string.Empty;
            rawValueList = new List<string>();
            displayValue = string.Empty;
            displayValueList = new List<string>();
        }
    }
}
