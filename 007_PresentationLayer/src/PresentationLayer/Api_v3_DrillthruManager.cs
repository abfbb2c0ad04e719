/*
 * Request shapes for drill-through calls. DrillthruManagerApiDTO_DrillThruDP carries a cell
 * reference, ids and sort columns, plus one DrillthruManagerApiDTO_DrillThruDimDP entry per
 * dimension value. DrillthruManagerApiDTO_SearchColumnValues pairs a metadata id with a raw input
 * value. The first two set defaults in their constructors, so a partly filled request still has
 * non-null lists and strings.
 */
using System.Collections.Generic;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;

namespace ValtaTo.PresentationLayer;

// Gets the drill through parameters
public class DrillthruManagerApiDTO_DrillThruDP : ApiDTO
{
    public string cellId { get; set; }
    public int meId { get; set; }
    public int vuDeId { get; set; }
    public List<DrillthruManagerApiDTO_DrillThruDimDP> dimDPs { get; set; }
    public int vuId { get; set; }
    public List<DTO_MetadataDrillThruColumn> sortColumns { get; set; }
    public DrillthruManagerApiDTO_DrillThruDP() : base()
    {
        cellId = string.Empty;
        // Ids start at -1 rather than 0, so a request that omits them can be told apart from one
        // carrying id 0.
        meId = -1;
        vuDeId = -1;
        dimDPs = new List<DrillthruManagerApiDTO_DrillThruDimDP>();
        sortColumns = [];
        vuId = -1;
    }
}

public class DrillthruManagerApiDTO_DrillThruDimDP : ApiDTO
{
    public int mdId { get; set; }
    public int mdBId { get; set; }
    public string val { get; set; }
    public int drill { get; set; }
    public DrillthruManagerApiDTO_DrillThruDimDP() : base()
    {
        mdId = -1;
        mdBId = -1;
        val = string.Empty;
        // drill is the only field here with a positive default, 1; the ids start at -1.
        drill = 1;
    }
}

public class DrillthruManagerApiDTO_SearchColumnValues : ApiDTO
{
    public int MetadataId { get; set; }
    public object InputValue { get; set; }
    public DrillthruManagerApiDTO_SearchColumnValues() : base()
    {

    }
}
