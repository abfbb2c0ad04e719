/*
 * Forwards heatmap initialization and FIPS lookups, keyed by a state SQL string, straight to
 * HeatmapDAL, adding no checks or error handling.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.DataLayer;

using Foundations.CommonPlatform;

using System.Collections.Generic;

namespace ValtaTo.BusinessLayer
{
    public class HeatmapBL
    {
        public static void Initialize(string moreinfo)
        {
            HeatmapDAL.Initialize(moreinfo);
        }

        public static IDictionary<string, string> GetFIPSforHeatmap(string stateSQL)
        {
            return HeatmapDAL.GetFIPSforHeatmap(stateSQL);
        }

    }
}
