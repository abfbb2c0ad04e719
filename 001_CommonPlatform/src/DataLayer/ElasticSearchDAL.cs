using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Elasticsearch's side of the reports: the SQL of a visual unit whose fact group is "elastic", in Elasticsearch
    /// SQL (its fact table names the index).
    /// </summary>
    public class ElasticSearchDAL : BaseDAL
    {
        /// <summary>
        /// A visual unit's SQL as Elasticsearch SQL reads it: names quoted with double quotes, text without the N prefix.
        /// </summary>
        public static DDTO_RunVisualUnitResult ComputeElasticSQL(DTO_User userContext, DDTO_VisualUnit visualUnit, int measureId, bool isDrillThru, int drillThruSetId, string searchString,
            bool disableSort, List<SearchColumnValues> inputSearchList, bool skipFetchRowCount, string sortColumns, bool isElastic)
        {
            DDTO_RunVisualUnitResult result = VisualUnitDAL.BuildQuery(visualUnit, measureId, isDrillThru, drillThruSetId, inputSearchList, skipFetchRowCount, sortColumns, disableSort);
            result.SearchString = searchString ?? string.Empty;
            result.SqlString = Regex.Replace(Regex.Replace(result.SqlString, @"\[((?:[^\]]|\]\])*)\]", m => "\"" + m.Groups[1].Value.Replace("]]", "]") + "\""), @"(?<![\w'])N'", "'")
                .Replace("@SearchString", "'" + result.SearchString.Replace("'", "''") + "'");
            return result;
        }
    }
}
