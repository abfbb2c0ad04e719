/*
 * Carries a build's name, string key and URI; there is no constructor, so all three start null.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class BuildApiDTO_Build : ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public string Name { get; set; }
        public string _key { get; set; }
        public Uri URI { get; set; }
        #endregion
        #region Constructors
        #endregion
        #region Methods
        #endregion
    }
}
