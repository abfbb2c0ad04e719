using Foundations.CommonPlatform.DataLayer;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// DFX's data. Nothing in the program reads or writes DFX data, so its start creates no tables.
    /// </summary>
    public class DFXDAL : BaseDAL
    {
        public static void Initialize()
        {
        }
    }
}
