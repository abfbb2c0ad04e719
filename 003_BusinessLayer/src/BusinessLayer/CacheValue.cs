using ValtaTo.DataTransferObjects;

namespace Foundations.CoreQuery
{
    /// <summary>
    /// A report result kept in the runtime cache: for whom and from which definition it was run, when, and for how
    /// long it holds (refreshInterval; -1 once it is dropped).
    /// </summary>
    public class CacheValue
    {
        public DTO_User userObject;
        public DDTO_VisualUnit vuDef;
        public DDTO_RunVisualUnitResult ddtoRunVisualUnitResult;
        public int refreshInterval;
        public long createdTicks;
        public DTO_UserVisualUnit userVisualUnit;
        public bool isPersonalized;

        public CacheValue(DTO_User userObject, DDTO_VisualUnit vuDef, DDTO_RunVisualUnitResult ddtoRunVisualUnitResult, int refreshInterval, long createdTicks,
            DTO_UserVisualUnit userVisualUnit, bool isPersonalized)
        {
            this.userObject = userObject;
            this.vuDef = vuDef;
            this.ddtoRunVisualUnitResult = ddtoRunVisualUnitResult;
            this.refreshInterval = refreshInterval;
            this.createdTicks = createdTicks;
            this.userVisualUnit = userVisualUnit;
            this.isPersonalized = isPersonalized;
        }
    }

    public static class AppConstant
    {
        public const int INT_INVALID_ID = -1;
    }
}
