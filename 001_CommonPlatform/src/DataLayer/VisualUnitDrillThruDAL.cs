using Foundations.CommonPlatform.DataLayer;

namespace ValtaTo.DataLayer
{
    public class VisualUnitDrillThruDAL : BaseDAL
    {
    }
}
