/*
 * Works out which viewers can show a visual unit, and which chart variation it is, from how many
 * measures and X and Y axis fields it holds. With exactly one measure, each supported pair of axis
 * counts sets a fixed enum value and a fixed viewer list. Any other measure count, including zero,
 * builds the variation as a name and parses it into the enum. The variation comes back through the
 * ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using System.Data.Common;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// Returns viewers in the order they were added. With one measure and an axis pair that no
        /// branch matches, such as two X and two Y fields, the list is empty and the ref value is
        /// left as the caller passed it.
        /// </summary>
        public  static List<VisualUnitViewerType> GetAvailableChartTypes(DTO_VisualUnit dtoVisualUnit, ref ChartVariationType chartVariationType)
        {
            List<VisualUnitViewerType> lstVisualUnitViewerType = new List<VisualUnitViewerType>();
            
            // Only exactly one measure takes this path. Zero measures fall to the else branch.
            if (dtoVisualUnit.MeasureList.Count == 1)
            {
                if (dtoVisualUnit.XAxisList.Count == 1 && dtoVisualUnit.YAxisList.Count == 1)
                {
                    chartVariationType = ChartVariationType.C_NM_2DX1;
                    
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Chart);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Pivot);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.GridView);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Kpi);
                    
                    // Both axis counts are 1 here, so the X list is always the one chosen.
                    List<DTO_VisualUnitDetail> compareXAxis = (dtoVisualUnit.XAxisList.Count != 0) ? dtoVisualUnit.XAxisList : dtoVisualUnit.YAxisList;

                    // A geographic viewer is offered only when the first axis field name contains
                    // "County" and EnableHeatmap returns 1. A null field name skips it.
                    if (compareXAxis.Count > 0 && compareXAxis[0].MetaData.FieldName != null && compareXAxis[0].MetaData.FieldName.Contains("County"))
                    {
                        if (EnableHeatmap() == 1)
                            lstVisualUnitViewerType.Add(VisualUnitViewerType.GeoViewer);
                    }             
                }
                else if ((dtoVisualUnit.XAxisList.Count == 1 && dtoVisualUnit.YAxisList.Count == 0) ||
                    (dtoVisualUnit.XAxisList.Count == 0 && dtoVisualUnit.YAxisList.Count == 1))
                {
                    chartVariationType = ChartVariationType.C_NM_1DXS;

                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Chart);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Pivot);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.GridView);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Kpi);
                    
                    // Exactly one list is non-empty here, so this picks the single axis field on
                    // whichever side it sits.
                    List<DTO_VisualUnitDetail> compareXAxis = (dtoVisualUnit.XAxisList.Count != 0) ? dtoVisualUnit.XAxisList : dtoVisualUnit.YAxisList;

                    if (compareXAxis.Count > 0 && compareXAxis[0].MetaData.FieldName != null && compareXAxis[0].MetaData.FieldName.Contains("County"))
                    {
                        if (EnableHeatmap() == 1)
                            lstVisualUnitViewerType.Add(VisualUnitViewerType.GeoViewer);
                    }            
                }
                else if ((dtoVisualUnit.XAxisList.Count == 2 && dtoVisualUnit.YAxisList.Count == 0) ||
                    (dtoVisualUnit.XAxisList.Count == 0 && dtoVisualUnit.YAxisList.Count == 2))
                {
                    // Both fields sit on the same side, and no Chart viewer is offered.
                    chartVariationType = ChartVariationType.C_NM_1DX2;

                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Pivot);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.GridView);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Kpi);
                }
                else if (dtoVisualUnit.XAxisList.Count == 2 && dtoVisualUnit.YAxisList.Count == 1)
                {
                    // Three-axis layouts also get no Chart viewer.
                    chartVariationType = ChartVariationType.C_NM_3DX2Y1;

                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Pivot);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.GridView);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Kpi);
                }
                else if (dtoVisualUnit.XAxisList.Count == 1 && dtoVisualUnit.YAxisList.Count == 2)
                {
                    chartVariationType = ChartVariationType.C_NM_3DX1Y2;

                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Pivot);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.GridView);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Kpi);
                }
            }
            else
            {
                // The name stays empty when the axis total is neither 1 nor 2, and it is still
                // passed to the parse below.
                string variationType = String.Empty;
                if (dtoVisualUnit.XAxisList.Count + dtoVisualUnit.YAxisList.Count == 1)
                {
                    // The format string has no placeholder, so the result is the literal "C_NM_1D"
                    // whatever the measure count is.
                    variationType = String.Format("C_NM_1D", dtoVisualUnit.MeasureList.Count);

                    // A Chart is offered for up to three measures. For example, 3 measures get a
                    // Chart and 4 do not.
                    if (dtoVisualUnit.MeasureList.Count < 4)
                        lstVisualUnitViewerType.Add(VisualUnitViewerType.Chart);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Pivot);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.GridView);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Kpi);
                    // A LineChart is added only when there are exactly two measures.
                    if (dtoVisualUnit.MeasureList.Count == 2)
                        lstVisualUnitViewerType.Add(VisualUnitViewerType.LineChart);  
                }
                else if (dtoVisualUnit.XAxisList.Count + dtoVisualUnit.YAxisList.Count == 2)
                {
                    variationType = String.Format("C_NM_2D");
                    
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Pivot);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.GridView);
                    lstVisualUnitViewerType.Add(VisualUnitViewerType.Kpi);
                }

                // The built name is parsed into the enum and overwrites the ref value on every
                // call that reaches this branch.
                chartVariationType = ValtaTo.Utilities.Helper.EnumParse<ChartVariationType>(variationType, false); 
            }

            return lstVisualUnitViewerType;
        }
    }
}
