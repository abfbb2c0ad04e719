/*
 * Carries drill-through data between the API and the client: a view-unit and dashboard key, the
 * full drill-through result for a clicked cell, and the export request and reply pair.
 * DrillThruAutoNext_Drillthru is either filled with defaults or built from a
 * DrillThruVisualUnitWithId, whose members it takes over one to one. The export request defaults
 * to the first page of ten rows, so a caller that sets only the unit and cell asks for a bounded
 * first page.
 */
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;
namespace ValtaTo.PresentationLayer
{
	public class DrillthruManagerApiDTO_drillthruVU : ApiDTO
	{
		public int vuId { get; set; }
		public int dashboardId { get; set; }
		public DrillthruManagerApiDTO_drillthruVU() { }
	}
	#region DrillThruAutoNext_Drillthru
	public class DrillThruAutoNext_Drillthru : ApiDTO
	{
		public int rowCount { get; set; }
		public int drillThruSetId { get; set; }
		public string drillThruDataAsHtml { get; set; }
		public string drillThruInfoAsHtml { get; set; }
		public string drillThruSetAsHtml { get; set; }
		public bool allowAssignDrillView { get; set; }
		public bool allowDataExport { get; set; }
		public bool allowPatientLookup { get; set; }
		public bool allowDataFix { get; set; }
		public bool allowUserNote { get; set; }
		public bool allowActivePanel { get; set; }
		public bool allowCreateDrillThruSet { get; set; }
		public Dictionary<string, object> drillThroughDataAsJSON { get; set; }
		public Dictionary<string, object> renderMetadata { get; set; }
		public string DrillthruQuery { get; set; }
		public List<SearchColumnValues> InputSearchList { get; set; }
		public List<DTO_MetadataDrillThruColumn> SortColumns { get; set; }
		public List<DTO_MetadataDrillThruColumn> SortableColumns { get; set; } //column sort order
		public int DisplayTotalpages { get; set; }
		public bool RevisitDrillthru { get; set; }
		public string? displayMessage { get; set; }
		public List<KeyValuePair<string, string>>? DrillThruInfo { get; set; }
		public bool ishelprequest { get; set; }
		public string cellValue { get; set; }
		public string currentClickedMeasure { get; set; }
		public List<DTO_DrillThruSetForPresentation>? DrillThruSets { get; set; }
		/// <summary>
		/// Builds an empty result with no rows, drillThruSetId at -1, one display page, the listed
		/// permission flags off and empty strings, lists and dictionaries, so those members are
		/// non-null. allowPatientLookup, allowDataFix, allowUserNote, allowActivePanel and
		/// ishelprequest keep the bool default of false, while cellValue, currentClickedMeasure and
		/// DrillThruSets are left null.
		/// </summary>
		public DrillThruAutoNext_Drillthru()
		{
			rowCount = 0;
			drillThruSetId = -1;
			drillThruDataAsHtml = string.Empty;
			drillThruInfoAsHtml = string.Empty;
			drillThruSetAsHtml = string.Empty;
			allowAssignDrillView = false;
			allowDataExport = false;
			allowCreateDrillThruSet = false;
			drillThroughDataAsJSON = new Dictionary<string, object>();
			renderMetadata = new Dictionary<string, object>();
			DrillthruQuery = string.Empty;
			InputSearchList = new List<SearchColumnValues>();
			SortColumns = new List<DTO_MetadataDrillThruColumn>();
			// DisplayTotalpages starts at 1, not 0, so an empty result still reports a single
			// page.
			DisplayTotalpages = 1;
			RevisitDrillthru = false;
			displayMessage = string.Empty;
			SortableColumns = new List<DTO_MetadataDrillThruColumn>();
			DrillThruInfo = new List<KeyValuePair<string, string>>();
		}
		/// <summary>
		/// Maps a business-layer drill-through result onto the API shape member by member. No
		/// defaults apply here, so any null in the request, such as an unset list or message,
		/// passes straight through.
		/// </summary>
		public DrillThruAutoNext_Drillthru(DrillThruVisualUnitWithId request)
		{
			rowCount = request.rowCount;
			drillThruSetId = request.drillThruSetId;
			drillThruDataAsHtml = request.drillThruDataAsHtml;
			drillThruInfoAsHtml = request.drillThruInfoAsHtml;
			drillThruSetAsHtml = request.drillThruSetAsHtml;
			allowAssignDrillView = request.allowAssignDrillView;
			allowDataExport = request.allowDataExport;
			allowPatientLookup = request.allowPatientLookup;
			allowDataFix = request.allowDataFix;
			allowUserNote = request.allowUserNote;
			allowActivePanel = request.allowActivePanel;
			allowCreateDrillThruSet = request.allowCreateDrillThruSet;
			drillThroughDataAsJSON = request.drillThroughDataAsJSON;
			renderMetadata = request.renderMetadata;
			DrillthruQuery = request.DrillthruQuery;
			InputSearchList = request.InputSearchList;
			SortColumns = request.SortColumns;
			SortableColumns = request.SortableColumns;
			DisplayTotalpages = request.DisplayTotalpages;
			RevisitDrillthru = request.RevisitDrillthru;
			// displayMessage is read through a cast to ClientDtoResponse, which selects the member
			// as declared on that type.
			displayMessage = ((ClientDtoResponse)request).displayMessage;
			ishelprequest = request.ishelprequest;
			cellValue = request.cellValue;
			currentClickedMeasure = request.currentClickedMeasure;
			DrillThruSets = request.DrillThruSets;
			DrillThruInfo = request.DrillThruInfo;
		}
	}
	#endregion DrillThruAutoNext_Drillthru
	public class DrillthruManagerApiDTO_ExportVUDrillThruDataResponse : ApiDTO
	{
		public int rowCount { get; set; }
		public string fileGuid { get; set; }
		/// <summary>
		/// The reply starts with zero rows and an empty fileGuid until the export fills them.
		/// </summary>
		public DrillthruManagerApiDTO_ExportVUDrillThruDataResponse() {
			rowCount = 0;
			fileGuid = string.Empty;
		}
	}
	public class DrillthruManagerApiDTO_ExportVUDrillThruDataRequest : ApiDTO
	{
		public int vuId { get; set; }
		public int vuTempId { get; set; }
		public string? cellId { get; set; }
		public string? cellValue { get; set; }
		public string currentClickedMeasure { get; set; }
		public int pageSize { get; set; }
		public int pageNumber { get; set; }
		public DrillthruManagerApiDTO_DrillThruDP drillThruDP { get; set; }
		public int drillThruSetId { get; set; }
		public int dashBoardId { get; set; }
		public string? drillThruSearchString { get; set; }
		public List<DrillthruManagerApiDTO_SearchColumnValues> InputSearchList { get; set; }
		public string EngineType { get; set; }

		/// <summary>
		/// Defaults describe page 1 with a page size of 10, with vuId, vuTempId and drillThruSetId
		/// at -1 and EngineType "oldengine". dashBoardId keeps the int default of 0, and
		/// drillThruDP gets a fresh instance so it is never null after construction.
		/// </summary>
		public DrillthruManagerApiDTO_ExportVUDrillThruDataRequest()
		{
			vuId = -1;
			vuTempId = -1;
			cellId = string.Empty;
			cellValue = string.Empty;
			currentClickedMeasure = string.Empty;
			pageSize = 10;
			pageNumber = 1;
			drillThruDP = new DrillthruManagerApiDTO_DrillThruDP();
			drillThruSetId = -1;
			drillThruSearchString = string.Empty;
			InputSearchList = new List<DrillthruManagerApiDTO_SearchColumnValues>();
			EngineType = "oldengine";
		}
	}
}
