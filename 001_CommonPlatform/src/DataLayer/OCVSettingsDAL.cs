using Foundations.CommonPlatform.DataLayer;

namespace ValtaTo.DataLayer
{
    public class OCVSettingsDAL : BaseDAL
    {
    }
}
