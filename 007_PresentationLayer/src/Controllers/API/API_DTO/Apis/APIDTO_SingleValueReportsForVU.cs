/*
 * Wraps a list of brief visual-unit records for a reports response; the constructor starts the
 * list empty, never null.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class APIDTO_SingleValueReportsForVU : ApiDTO
    {
        public List<DTO_BriefVisualUnitInfo> SingleValueReportList { get; set; }
        public APIDTO_SingleValueReportsForVU()
        {
            this.SingleValueReportList = new List<DTO_BriefVisualUnitInfo>();
        }
    }
}
