using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The counties that a heat map draws (FIPSCounty: each county's FIPS code, state and name).
    /// </summary>
    public class HeatmapDAL : BaseDAL
    {
        public static void Initialize(string moreinfo)
        {
            SchemaInitHelper.check_create_table("FIPSCounty", @"CREATE TABLE [FIPSCounty] (
                [FIPS] NVARCHAR(8) NOT NULL PRIMARY KEY,
                [State] NVARCHAR(64) NOT NULL,
                [County] NVARCHAR(128) NOT NULL)");
        }

        /// <summary>
        /// The counties of a state, FIPS code to name.
        /// </summary>
        public static IDictionary<string, string> GetFIPSforHeatmap(string state)
        {
            return Query<FIPSCountyRow>("SELECT [FIPS], [County] FROM [FIPSCounty] WHERE [State] = @state", new Dictionary<string, object> { { "state", state ?? string.Empty } })
                .ToDictionary(county => county.FIPS, county => county.County);
        }

        private class FIPSCountyRow
        {
            public string FIPS { get; set; }
            public string County { get; set; }
        }
    }
}
