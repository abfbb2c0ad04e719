/*
 * Describes a named cache and when it was last filled; CachesApiDTO_Caches reuses the generic
 * ApiDTO_List to carry many of them, adding no members.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer
{
    public class CachesApiDTO_Cache: ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public string Name { get; set; }
        public DateTime LastCachedOn { get; set; }
        #endregion
        #region Constructors
        #endregion
        #region Methods
        #endregion
    }
    public class CachesApiDTO_Caches : ApiDTO_List<CachesApiDTO_Cache>
    {
    }
}
