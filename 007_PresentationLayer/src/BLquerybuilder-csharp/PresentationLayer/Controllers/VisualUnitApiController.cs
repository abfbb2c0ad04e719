/*
 * Declares the request and response shapes that the visual unit API moves between client and
 * server, covering targets and rubric ranges, favourites, deletes, aggregates, explore and preview
 * queries, saving, snapshots and notes, chart and table settings, and measure sets. Nearly all of
 * them derive from ApiDTO; a few derive from ClientDtoRequest, and a few nested row types have no
 * base at all. The classes hold data and have no behaviour, apart from one property setter that
 * normalises a description. Most constructors preset ids to -1, strings to empty and lists to new
 * empty collections. Members a constructor skips keep the C# defaults: 0, false, or null for
 * reference types.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    /// Target settings for one metadata item of a visual unit on a dashboard; it has the same
    /// members and defaults as SaveVUTarget below, but this one derives from ApiDTO.
    /// </summary>
    public class VisualUnitApiDTO_SaveVUTarget : ApiDTO
    {
        /// <summary>
        /// defaultTargetId and userTargetId are not set by the constructor, so they start at 0
        /// while the other ids start at -1.
        /// </summary>
        public int defaultTargetId { get; set; }
        public int userTargetId { get; set; }
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public int metaDataId { get; set; }
        public string aggregateFunction { get; set; }
        public int targetType { get; set; }
        /// <summary>
        /// Nullable, so that no value can be told apart from a real target of 0; the constructor
        /// starts it at null.
        /// </summary>
        public float? targetValue { get; set; }
        public bool changePreset { get; set; }
        /// <summary>
        /// Held as a string even though its default is the digit "0", so callers compare text
        /// rather than numbers.
        /// </summary>
        public string TargetInputType { get; set; }

        public VisualUnitApiDTO_SaveVUTarget()
        {
            this.dashBoardId = -1;
            this.visualUnitId = -1;
            this.metaDataId = -1;
            this.aggregateFunction = string.Empty;
            this.targetType = -1;
            this.targetValue = null;
            this.changePreset = false;
            this.TargetInputType = "0";
        }
    }
    /// <summary>
    /// One named band of a rubric, with its bounds, its notify flags and the target it belongs to;
    /// RubricRange further down has the same shape but uses SaveVUTarget for TargetInfo.
    /// </summary>
    public class VisualUnitApiDTO_RubricRange : ApiDTO
    {
        public int rangeType { get; set; }
        /// <summary>
        /// lowValue and highValue are nullable but start at 0, not null, so a fresh range has both
        /// bounds present and equal.
        /// </summary>
        public int? lowValue { get; set; }
        public int? highValue { get; set; }
        public string rangeName { get; set; }
        public bool notify { get; set; }
        public bool emailnotify { get; set; }
        public VisualUnitApiDTO_SaveVUTarget TargetInfo { get; set; }
        public int targetId { get; set; }
        public VisualUnitApiDTO_RubricRange()
        {
            this.rangeType = -1;
            this.lowValue = 0;
            this.highValue = 0;
            this.rangeName = string.Empty;
            this.notify = false;
            this.emailnotify = false;
            // Built up front so TargetInfo is not null unless a caller sets it to null; its own
            // ids start at -1.
            this.TargetInfo = new VisualUnitApiDTO_SaveVUTarget();
            // targetId starts at -1, the same starting value that TargetInfo uses for its ids.
            this.targetId = -1;
        }
    }
    /// <summary>
    /// Identifies a visual unit on a dashboard by id, with display names for both; the ids start at
    /// -1 and the names start empty.
    /// </summary>
    public class VisualUnitApiDTO_Favourite : ApiDTO
    {
        public int DashBoardId { get; set; }
        public int VisualUnitId { get; set; }
        public string DashBoardName { get; set; }
        public string Name { get; set; }

        public VisualUnitApiDTO_Favourite()
        {
            this.DashBoardId = -1;
            this.VisualUnitId = -1;
            this.DashBoardName = string.Empty;
            this.Name = string.Empty;
        }
    }
    /// <summary>
    /// Toggle is a string flag that starts at "N"; VisualUnitId starts at -1.
    /// </summary>
    public class VisualUnitApiDTO_ToggleEmail : ApiDTO
    {
        public int VisualUnitId { get; set; }
        public string Toggle { get; set; }
        public VisualUnitApiDTO_ToggleEmail()
        {
            this.VisualUnitId = -1;
            this.Toggle = "N";
        }
    }
    /// <summary>
    /// Has no constructor, so both ids and privacyLock start at 0 and Mode starts at the enum's
    /// zero value, not at -1 as in the other requests.
    /// </summary>
    public class VisualUnitApiDTO_DeleteVisualUnit : ApiDTO
    {
        public int DashBoardId { get; set; }
        public int VisualUnitId { get; set; }
        public Utilities.Helper.DeleteMode Mode { get; set; }
        public int privacyLock { get; set; }

    }

    /// <summary>
    /// Request for a list of aggregates. hlDataType starts at -1 but hlMeasureId starts at 0, so
    /// only the data type uses the -1 starting value here.
    /// </summary>
    public class VisualUnitApiDTO_GetAggregateList : ApiDTO
    {
        public int hlDataType { get; set; }
        public int hlMeasureId { get; set; }
        public string categoryName { get; set; }
        public VisualUnitApiDTO_GetAggregateList()
        {
            this.hlDataType = -1;
            this.hlMeasureId = 0;
            this.categoryName = string.Empty;
        }
    }

    /// <summary>
    /// Response wrapper whose aggregateList starts as an empty list, so readers can enumerate it
    /// without a null check.
    /// </summary>
    public class VisualUnitApiDTO_GetAggregate : ApiDTO
    {
        public List<DataTransferObjects.DTO_MetaDataAggregate> aggregateList { get; set; }
        public VisualUnitApiDTO_GetAggregate()
        {
            this.aggregateList = new List<DataTransferObjects.DTO_MetaDataAggregate>();
        }
    }

    /// <summary>
    /// Lightweight visual unit description. The constructor sets only the strings, so id and
    /// viewerType start at 0.
    /// </summary>
    public class VisualUnitApiDTO_minimalVisualUnit : ApiDTO
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int viewerType { get; set; }
        public string visualUnitAppGuid { get; set; }
        public string dashboardAppGuid { get; set; }
        public VisualUnitApiDTO_minimalVisualUnit()
        {
            this.name = string.Empty;
            this.description = string.Empty;
            this.visualUnitAppGuid = string.Empty;
            this.dashboardAppGuid = string.Empty;
        }
    }

    /// <summary>
    /// Result of creating a visual unit: the new id starts at -1, newVU starts at null and the HTML
    /// and name start empty.
    /// </summary>
    public class VisualUnitApiDTO_CreatVisualUnit : ApiDTO
    {
        public int newVisualUnitId { get; set; }
        public bool isSingleVU { get; set; }
        public string visualUnitInfoAsHtml { get; set; }
        public string newVisualUnitName { get; set; }
        /// <summary>
        /// Explicitly null until a creation fills it in; callers must check it before use.
        /// </summary>
        public DTO_VisualUnit newVU { get; set; }

        public VisualUnitApiDTO_CreatVisualUnit()
        {
            this.newVisualUnitId = -1;
            this.isSingleVU = false;
            this.visualUnitInfoAsHtml = string.Empty;
            this.newVU = null;
            this.newVisualUnitName = string.Empty;
        }
    }

    /// <summary>
    /// Same shape as VisualUnitApiDTO_MetaDataAggregateList further down. Neither has a
    /// constructor, so AggregateList is null until it is assigned.
    /// </summary>
    public class VisualUnitApiDTO_GetMetaDataAggregateListResponse : ApiDTO
    {
        public List<DataTransferObjects.DTO_MetaDataAggregate> AggregateList { get; set; }
    }
    /// <summary>
    /// Usage counts gathered before an edit is saved. Only the two counts are set to 0 by the
    /// constructor, so roleNames, MeasureList and dashboardName start null.
    /// </summary>
    public class VisualUnitApiDTO_CheckEditSaveVisualUnit : ApiDTO
    {
        public int usersUsingVUs { get; set; }
        public int dashBoardsUsingVUs { get; set; }
        /// <summary>
        /// An int rather than a bool; with no constructor value it starts at 0.
        /// </summary>
        public int allowPrivacyChange { get; set; }
        public string dashboardName { get; set; }
        public List<string> roleNames { get; set; }
        public List<DTO_VisualUnitDetail> MeasureList { get; set; }

        public VisualUnitApiDTO_CheckEditSaveVisualUnit()
        {
            this.usersUsingVUs = 0;
            this.dashBoardsUsingVUs = 0;
        }
    }
    /// <summary>
    /// Pairs a base visual unit with a detached flag. It has no constructor, so basevu starts null
    /// and detached starts false.
    /// </summary>
    public class VisualUnitApiDTO_UserVU : ApiDTO
    {
        public bool detached { get; set; }
        public DTO_VisualUnit basevu { get; set; }
    }
    /// <summary>
    /// Carries both the request to save a visual unit under a new identity and the response fields
    /// written back after the save.
    /// </summary>
    public class VisualUnitApiDTO_SaveAsNewVisualUnit : ApiDTO
    {
        public int dashBoardId { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        /// <summary>
        /// The setter runs the value through Utilities.Helper.ConvertToString and stores the result
        /// in both _description and description. The getter reads _description, so assigning
        /// description directly leaves this property unchanged.
        /// </summary>
        public string descriptionString
        {
            get { return _description; }
            set
            {
                _description = Utilities.Helper.ConvertToString(value);
                description = _description;
            }
        }
        /// <summary>
        /// Held as an int in the request and set from the TableStacked enum value;
        /// viewerTypeResponse carries the same notion as the enum type.
        /// </summary>
        public int viewerType { get; set; }
        public string preview { get; set; }
        public int refreshInterval { get; set; }
        public int privacyLock { get; set; }
        /// <summary>
        /// A "Y"/"N" string that the constructor starts at "Y", so drill-through is on unless the
        /// client sends otherwise.
        /// </summary>
        public string allowDrillThru { get; set; }
        public int drillthrusetId { get; set; }
        /// <summary>
        /// Backing store for descriptionString. It is public, and its initialiser runs before the
        /// constructor body; the constructor then sets only description, so both start empty.
        /// </summary>
        public string _description = string.Empty;
        /// <summary>
        /// changeddrillthruset, drillthrusetId and IsEnabledAutoNavigation are not set by the
        /// constructor and start at false, 0 and false.
        /// </summary>
        public bool changeddrillthruset { get; set; }
        public bool IsEnabledAutoNavigation { get; set; }

        /// <summary>
        /// The four query parts (measures, filters, row and column dimensions) that the explore,
        /// preview and edit-save shapes also carry; all four start as empty lists.
        /// </summary>
        public List<VisualUnitApiDTO_ExploreMeasure> measures { get; set; }
        public List<VisualUnitApiDTO_ExploreFilterable> filterable { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionRow> dimensionRow { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionCol> dimensionCol { get; set; }

        // Response
        public int newVisualUnitId { get; set; }
        /// <summary>
        /// Response members; newVisualUnitId starts at -1 and isSingleVU at false until the server
        /// fills them in.
        /// </summary>
        public bool isSingleVU { get; set; }
        public string visualUnitInfoAsHtml { get; set; }
        public Utilities.Helper.VisualUnitViewerType viewerTypeResponse { get; set; }
        /// <summary>
        /// Starts at 10, the same value that VisualUnitApiDTO_EditSaveVisualUnit uses.
        /// </summary>
        public int DrillthruPageSize { get; set; }

        public VisualUnitApiDTO_SaveAsNewVisualUnit()
        {
            this.dashBoardId = -1;
            this.id = -1;
            this.name = string.Empty;
            this.description = string.Empty;
            this.viewerType = (int)Utilities.Helper.VisualUnitViewerType.TableStacked;
            // preview starts at "N" here, while the explore request starts it at "Y".
            this.preview = "N";
            this.refreshInterval = 0;
            this.privacyLock = 0;
            this.allowDrillThru = "Y";
            this.measures = new List<VisualUnitApiDTO_ExploreMeasure>();
            this.filterable = new List<VisualUnitApiDTO_ExploreFilterable>();
            this.dimensionRow = new List<VisualUnitApiDTO_ExploreDimensionRow>();
            this.dimensionCol = new List<VisualUnitApiDTO_ExploreDimensionCol>();
            this.newVisualUnitId = -1;
            this.isSingleVU = false;
            this.visualUnitInfoAsHtml = string.Empty;
            this.viewerTypeResponse = Utilities.Helper.VisualUnitViewerType.TableStacked;
            this.DrillthruPageSize = 10;
        }
    }

    /// <summary>
    /// Request to run a query for exploration. preview starts at "Y" and refineMode at true;
    /// exploreTempVUId and BuildQuery are not set and start at 0 and false.
    /// </summary>
    public class VisualUnitApiDTO_ExploreVisualUnit : ApiDTO
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int viewerType { get; set; }
        public string preview { get; set; }
        public int refreshInterval { get; set; }
        public int exploreTempVUId { get; set; }
        public List<VisualUnitApiDTO_ExploreMeasure> measures { get; set; }
        public List<VisualUnitApiDTO_ExploreFilterable> filterable { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionRow> dimensionRow { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionCol> dimensionCol { get; set; }
        public bool refineMode { get; set; }
        public bool BuildQuery { get; set; }

        public VisualUnitApiDTO_ExploreVisualUnit()
        {
            this.id = -1;
            this.name = string.Empty;
            this.description = string.Empty;
            this.viewerType = (int)Utilities.Helper.VisualUnitViewerType.TableStacked;
            // This "Y" default is where the explore request differs from the save and edit-save
            // requests, which start at "N".
            this.preview = "Y";
            this.refreshInterval = 0;
            this.measures = new List<VisualUnitApiDTO_ExploreMeasure>();
            this.filterable = new List<VisualUnitApiDTO_ExploreFilterable>();
            this.dimensionRow = new List<VisualUnitApiDTO_ExploreDimensionRow>();
            this.dimensionCol = new List<VisualUnitApiDTO_ExploreDimensionCol>();
            this.refineMode = true;
        }
    }
    /// <summary>
    /// Preview request. Unlike the save and explore shapes, its four query lists are not created by
    /// the constructor and start null. The three settings objects are DataTransferObjects types,
    /// not the VisualUnitApiDTO_ settings classes below.
    /// </summary>
    public class VisualUnitApiDTO_Preview : ApiDTO
    {
        public int VisualUnitId { get; set; }
        public int TempVisualUnitId { get; set; }
        /// <summary>
        /// A string flag with no default, so it starts null.
        /// </summary>
        public string IsDrillThru { get; set; }
        public Utilities.Helper.VisualUnitViewerType ViewerType { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        public List<VisualUnitApiDTO_ExploreMeasure> measures { get; set; }
        public List<VisualUnitApiDTO_ExploreFilterable> filterable { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionRow> dimensionRow { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionCol> dimensionCol { get; set; }
        public int exploreTempVUId { get; set; }
        public bool refineMode { get; set; }
        public VisualUnitApiDTO_Preview()
        {
            this.ChartSwitch = new DTO_ChartSwitch();
            this.ChartSettings = new DTO_ChartSettings();
            this.TableSettings = new DTO_TableSettings();
        }
    }
    /// <summary>
    /// Response holding the snapshot entries for a feed; the list starts empty rather than null.
    /// </summary>
    public class VisualUnitApiDTO_GetSnapshotGuids : ApiDTO
    {
        public List<DTO_SnapshotForFeed> SnapshotGuids { get; set; }

        public VisualUnitApiDTO_GetSnapshotGuids()
        {
            this.SnapshotGuids = new List<DataTransferObjects.DTO_SnapshotForFeed>();
        }
    }

    /// <summary>
    /// Identifies a user's visual unit on a dashboard; both ids start at -1.
    /// </summary>
    public class UserVisualUnitApiDTO_Info : ApiDTO
    {
        public int dashBoardId { get; set; }
        public int visualunitId { get; set; }

        public UserVisualUnitApiDTO_Info()
        {
            this.dashBoardId = -1;
            this.visualunitId = -1;
        }
    }

    /// <summary>
    /// Derives from ClientDtoRequest instead of ApiDTO. The keys start empty while both times start
    /// null, so a missing time can be told apart from an empty one.
    /// </summary>
    public class VisualUnitApiDTO_PatientTimeline : BusinessLayer.Utils.FoundationsRequest.ClientDtoRequest
    {
        public string patientKey { get; set; }
        public string contextKey { get; set; }
        /// <summary>
        /// Times travel as strings; this class does no parsing or range checking between startTime
        /// and endTime.
        /// </summary>
        public string startTime { get; set; }
        public string endTime { get; set; }
        public VisualUnitApiDTO_PatientTimeline()
        {
            this.patientKey = string.Empty;
            this.contextKey = string.Empty;
            this.startTime = null;
            this.endTime = null;
        }
    }

    /// <summary>
    /// A column dimension entry in a query, ordered by displayOrder. It has the same members as
    /// VisualUnitApiDTO_ExploreDimensionRow and no base class or constructor, so every member
    /// starts at 0.
    /// </summary>
    public class VisualUnitApiDTO_ExploreDimensionCol
    {
        public int id { get; set; }
        public int displayOrder { get; set; }
        public int metaDataBinId { get; set; }
    }

    /// <summary>
    /// Request to save edits to an existing visual unit, including its query parts, chart and table
    /// settings, details and tooltip.
    /// </summary>
    public class VisualUnitApiDTO_EditSaveVisualUnit : ApiDTO
    {
        public int id { get; set; }
        /// <summary>
        /// tempVuId, id, vuDeId and DrillthruSetMetadatId all start at -1, but DashBoardId and
        /// privacyLock are not set and start at 0.
        /// </summary>
        public int tempVuId { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int viewerType { get; set; }
        public string preview { get; set; }
        public int refreshInterval { get; set; }
        public int vuDeId { get; set; }
        public int privacyLock { get; set; }
        public string allowDrillThru { get; set; }
        public int DrillthruSetMetadatId { get; set; }
        public List<VisualUnitApiDTO_ExploreMeasure> measures { get; set; }
        public List<VisualUnitApiDTO_ExploreFilterable> filterable { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionRow> dimensionRow { get; set; }
        public List<VisualUnitApiDTO_ExploreDimensionCol> dimensionCol { get; set; }
        /// <summary>
        /// These use the VisualUnitApiDTO_ settings classes and are built in the constructor, so
        /// each starts with its own defaults, such as ApplySettings false and sort order
        /// Descending.
        /// </summary>
        public VisualUnitApiDTO_ChartSwitch saveChartSwitch { get; set; }
        public VisualUnitApiDTO_ChartSettings saveChartSettings { get; set; }
        public VisualUnitApiDTO_TableSettings saveTableSettings { get; set; }
        public string dashboardName { get; set; }
        public bool IsEnabledAutoNavigation { get; set; }
        /// <summary>
        /// Built in the constructor, so vuDetails is not null unless a caller sets it to null.
        /// </summary>
        public VisualUnitApiDTO_VisualUnit vuDetails { get; set; }
        public string tooltipContent { get; set; }
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        public string callerType { get; set; }
        public int DrillthruPageSize { get; set; }
        public int DashBoardId { get; set; }

        public VisualUnitApiDTO_EditSaveVisualUnit()
        {
            this.id = -1;
            this.vuDeId = -1;
            this.name = string.Empty;
            this.description = string.Empty;
            this.viewerType = (int)Utilities.Helper.VisualUnitViewerType.TableStacked;
            this.preview = "N";
            this.refreshInterval = 0;
            this.measures = new List<VisualUnitApiDTO_ExploreMeasure>();
            this.filterable = new List<VisualUnitApiDTO_ExploreFilterable>();
            this.dimensionRow = new List<VisualUnitApiDTO_ExploreDimensionRow>();
            this.dimensionCol = new List<VisualUnitApiDTO_ExploreDimensionCol>();
            this.vuDetails = new VisualUnitApiDTO_VisualUnit();
            this.tooltipContent = string.Empty;
            this.saveChartSettings = new VisualUnitApiDTO_ChartSettings();
            this.saveTableSettings = new VisualUnitApiDTO_TableSettings();
            this.saveChartSwitch = new VisualUnitApiDTO_ChartSwitch();
            this.callerType = string.Empty;
            this.tempVuId = -1;
            this.DrillthruPageSize = 10;
            this.DrillthruSetMetadatId = -1;
        }
    }
    /// <summary>
    /// New note for a snapshot. Only note is preset, to empty; visualUnitId starts at 0 and
    /// snapshotGuid at null.
    /// </summary>
    public class VisualUnitApiDTO_AddNewNote : ApiDTO
    {
        public string note { get; set; }
        public int visualUnitId { get; set; }
        public string snapshotGuid { get; set; }

        public VisualUnitApiDTO_AddNewNote()
        {
            this.note = string.Empty;
        }
    }
    /// <summary>
    /// Ids returned after a note is added: one numeric and one GUID string. Neither is preset.
    /// </summary>
    public class VisualUnitApiDTO_AddNewSnapshotNoteIds : ApiDTO
    {
        public int SnapshotNoteId { get; set; }
        public string SnapshotNoteGuid { get; set; }
    }

    /// <summary>
    /// One filter in a query. It has no constructor, so the strings start null and the ints start
    /// at 0.
    /// </summary>
    public class VisualUnitApiDTO_ExploreFilterable
    {
        public int id { get; set; }
        public int displayOrder { get; set; }
        public string filterValue { get; set; }
        public string filterDisplayText { get; set; }
        /// <summary>
        /// Typed as object so it can hold a value of any type; readers must cast or check its
        /// runtime type.
        /// </summary>
        public object filterValueListId { get; set; }
        public string filterOptions { get; set; }
        public int InputFilterType { get; set; }
        public int bpId { get; set; }
    }

    /// <summary>
    /// One measure in a query, with its aggregate function, axis subtype and links to a business
    /// parameter, single value report and measure set; every member starts at 0 or null.
    /// </summary>
    public class VisualUnitApiDTO_ExploreMeasure
    {
        public int id { get; set; }
        public int displayOrder { get; set; }
        public string aggregateFunction { get; set; }
        public int axisSubType { get; set; }
        public int businessParameterId { get; set; }
        public int singleValueReportId { get; set; }
        public int measureSetId { get; set; }
    }
    /// <summary>
    /// A row dimension entry with the same members as the column one; the two lists are kept
    /// separate in the query shapes.
    /// </summary>
    public class VisualUnitApiDTO_ExploreDimensionRow
    {
        public int id { get; set; }
        public int displayOrder { get; set; }
        public int metaDataBinId { get; set; }
    }
    /// <summary>
    /// A key and text pair for input items. It has no constructor, so KeyValue starts at 0 and
    /// DisplayText at null.
    /// </summary>
    public class VisualUnitApiDTO_refinementProfileInputItems
    {
        public int KeyValue { get; set; }
        public string DisplayText { get; set; }
    }
    /// <summary>
    /// Category, series and filter metadata choices for a chart switch. The ids start at -1 and
    /// ApplySwitchValues starts false, so a fresh instance asks for no switch.
    /// </summary>
    public class VisualUnitApiDTO_ChartSwitch
    {
        public bool ApplySwitchValues { get; set; }
        public int CategoryMetaDataId { get; set; }
        public int CategoryMetaDataBinId { get; set; }
        public int SeriesMetaDataId { get; set; }
        public int SeriesMetaDataBinId { get; set; }
        public int FilterMetaDataId { get; set; }
        public int FilterMetaDataBinId { get; set; }

        public VisualUnitApiDTO_ChartSwitch()
        {
            this.ApplySwitchValues = false;
            this.CategoryMetaDataId = -1;
            this.CategoryMetaDataBinId = -1;
            this.SeriesMetaDataId = -1;
            this.SeriesMetaDataBinId = -1;
            this.FilterMetaDataId = -1;
            this.FilterMetaDataBinId = -1;
        }
    }
    /// <summary>
    /// Locates a note within a snapshot of a visual unit; the GUID strings start empty and the id
    /// at -1.
    /// </summary>
    public class VisualUnitApiDTO_DeleteSnapshotNote : ApiDTO
    {
        public int visualUnitId { get; set; }
        public string snapshotGuid { get; set; }
        public string noteGuid { get; set; }

        public VisualUnitApiDTO_DeleteSnapshotNote()
        {
            this.visualUnitId = -1;
            this.snapshotGuid = string.Empty;
            this.noteGuid = string.Empty;
        }
    }

    /// <summary>
    /// Returns a notes count after a deletion; it starts at 0.
    /// </summary>
    public class VisualUnitApiDTO_DeleteSnapshotNoteCount : ApiDTO
    {
        public int notesCount { get; set; }

        public VisualUnitApiDTO_DeleteSnapshotNoteCount()
        {
            this.notesCount = 0;
        }
    }

    /// <summary>
    /// No constructor, so AggregateList stays null until it is assigned, unlike
    /// VisualUnitApiDTO_GetAggregate.
    /// </summary>
    public class VisualUnitApiDTO_MetaDataAggregateList : ApiDTO
    {
        public List<DataTransferObjects.DTO_MetaDataAggregate> AggregateList { get; set; }
    }

    /// <summary>
    /// Only visualUnitId is preset to -1; dashBoardId starts at 0.
    /// </summary>
    public class VisualUnitApiDTO_GetVisualUnitParameters : ApiDTO
    {
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }

        public VisualUnitApiDTO_GetVisualUnitParameters()
        {
            this.visualUnitId = -1;
        }
    }

    /// <summary>
    /// Chart display options. Every flag starts false and the sort order starts Descending;
    /// ApplySettings is a separate flag that also starts false.
    /// </summary>
    public class VisualUnitApiDTO_ChartSettings
    {
        public bool ApplySettings { get; set; }
        public bool showPercentageTrend { get; set; }
        public bool ShowChartSummation { get; set; }
        public Utilities.Helper.SortOrder ChartSortOrder { get; set; }
        public bool ShowChartAnimation { get; set; }
        public bool ShowChartDataLabel { get; set; }
        public bool ShowChartZeroValue { get; set; }
        public bool ShowStacked { get; set; }

        public VisualUnitApiDTO_ChartSettings()
        {
            this.ApplySettings = false;
            this.showPercentageTrend = false;
            this.ShowChartSummation = false;
            this.ChartSortOrder = Utilities.Helper.SortOrder.Descending;
            this.ShowChartAnimation = false;
            this.ShowChartDataLabel = false;
            this.ShowChartZeroValue = false;
            this.ShowStacked = false;
        }
    }

    /// <summary>
    /// Locates a snapshot of a visual unit by GUID; the id starts at -1 and the GUID empty.
    /// </summary>
    public class VisualUnitApiDTO_DeleteSnapshot : ApiDTO
    {
        public int visualUnitId { get; set; }
        public string snapshotGuid { get; set; }

        public VisualUnitApiDTO_DeleteSnapshot()
        {
            this.visualUnitId = -1;
            this.snapshotGuid = string.Empty;
        }
    }
    /// <summary>
    /// Response with a visual unit's parameters, its dashboard and what saves are allowed.
    /// </summary>
    public class VisualUnitApiDTO_VisualUnitParameters : ApiDTO
    {
        public VisualUnitApiDTO_VisualUnit vuParams { get; set; }
        /// <summary>
        /// forceVUSave, saveAllowed and saveAsAllowed are ints, not bools, and start at 0;
        /// dashboardId also starts at 0.
        /// </summary>
        public int forceVUSave { get; set; }
        public int saveAllowed { get; set; }
        public int saveAsAllowed { get; set; }
        public int dashboardId { get; set; }
        public string dashboardName { get; set; }
        public Utilities.Helper.PrivacyLock dbPrivacyLock { get; set; }
        /// <summary>
        /// Not set by the constructor, so it starts null; vuParams, by contrast, is built up front.
        /// </summary>
        public ApiDTO_MinimalUser CreatedBy { get; set; }
        public bool isSingleValueReport { get; set; }

        public VisualUnitApiDTO_VisualUnitParameters()
        {
            this.vuParams = new VisualUnitApiDTO_VisualUnit();
            this.isSingleValueReport = false;
        }
    }
    /// <summary>
    /// Table display options. Zero values, grand totals (overall, column and row) and null-or-empty
    /// cells start on; percentages, repeated rows and subtotals start off.
    /// </summary>
    public class VisualUnitApiDTO_TableSettings
    {
        public bool ApplySettings { get; set; }
        public bool ShowTableZeroValues { get; set; }
        public bool ShowTablePercentages { get; set; }
        public bool ShowGrandTotals { get; set; }
        public bool ShowGrandTotalCol { get; set; }
        public bool ShowGrandTotalRow { get; set; }
        public bool ShowNullOrEmpty { get; set; }
        public bool ShowRepeatedRows { get; set; }
        public bool ShowSubTotals { get; set; }

        public VisualUnitApiDTO_TableSettings()
        {
            this.ApplySettings = false;
            this.ShowTableZeroValues = true;
            this.ShowTablePercentages = false;
            this.ShowGrandTotals = true;
            this.ShowGrandTotalCol = true;
            this.ShowGrandTotalRow = true;
            this.ShowNullOrEmpty = true;
            this.ShowRepeatedRows = false;
            this.ShowSubTotals = false;
        }
    }

    /// <summary>
    /// Response holding the measure sets; the list starts empty.
    /// </summary>
    public class VisualUnitApiDTO_MeasureSetResponse : ApiDTO
    {
        public List<VisualUnitApiDTO_MeasureSet> MeasureSetList { get; set; }
        public VisualUnitApiDTO_MeasureSetResponse()
        {
            this.MeasureSetList = new List<VisualUnitApiDTO_MeasureSet>();
        }
    }
    /// <summary>
    /// A named measure set with an audit trail. Id starts at -1, the strings empty and MeasureList
    /// null.
    /// </summary>
    public class VisualUnitApiDTO_MeasureSet : ApiDTO
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public Utilities.Helper.HLDataType DataType { get; set; }
        /// <summary>
        /// Its element type DDTO_VisualUnitDetail differs from the DTO_VisualUnitDetail used in
        /// VisualUnitApiDTO_CheckEditSaveVisualUnit.
        /// </summary>
        public List<DDTO_VisualUnitDetail> MeasureList { get; set; }

        public VisualUnitApiDTO_MeasureSet()
        {
            this.Id = -1;
            this.Guid = string.Empty;
            this.Name = string.Empty;
            this.Description = string.Empty;
            this.CreatedBy = string.Empty;
            // DateTime.Now gives local time taken when the object is built, so a fresh instance
            // shows both stamps as that construction moment until real values are assigned.
            this.CreatedOn = DateTime.Now;
            this.LastUpdatedOn = DateTime.Now;
        }
    }
    /// <summary>
    /// Same members and defaults as VisualUnitApiDTO_RubricRange, but its TargetInfo is a
    /// SaveVUTarget, which derives from ClientDtoRequest.
    /// </summary>
    public class RubricRange : ApiDTO
    {
        public int rangeType { get; set; }
        public int? lowValue { get; set; }
        public int? highValue { get; set; }
        public string rangeName { get; set; }
        public bool notify { get; set; }
        public bool emailnotify { get; set; }
        public SaveVUTarget TargetInfo { get; set; }
        public int targetId { get; set; }
        public RubricRange()
        {
            this.rangeType = -1;
            // Nullable bounds that start at 0, not null.
            this.lowValue = 0;
            this.highValue = 0;
            this.rangeName = string.Empty;
            this.notify = false;
            this.emailnotify = false;
            this.TargetInfo = new SaveVUTarget();
            this.targetId = -1;
        }
    }
    /// <summary>
    /// Copy of VisualUnitApiDTO_SaveVUTarget built on ClientDtoRequest. defaultTargetId and
    /// userTargetId again start at 0 while the other ids start at -1.
    /// </summary>
    public class SaveVUTarget : BusinessLayer.Utils.FoundationsRequest.ClientDtoRequest
    {
        public int defaultTargetId { get; set; }
        public int userTargetId { get; set; }
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public int metaDataId { get; set; }
        public string aggregateFunction { get; set; }
        public int targetType { get; set; }
        public float? targetValue { get; set; }
        public bool changePreset { get; set; }
        public string TargetInputType { get; set; }
        public SaveVUTarget()
        {
            this.dashBoardId = -1;
            this.visualUnitId = -1;
            this.metaDataId = -1;
            this.aggregateFunction = string.Empty;
            this.targetType = -1;
            this.targetValue = null;
            this.changePreset = false;
            this.TargetInputType = "0";
        }
    }
    /// <summary>
    /// Action markup and, keyed by an int id, whether each entry is a single value report. The
    /// strings start empty and the dictionary starts empty.
    /// </summary>
    public class VisualUnitApiDTO_Actions : ApiDTO
    {
        public string actionsDisplayAsHtml { get; set; }
        public string paramsActionsDisplayAsHtml { get; set; }
        /// <summary>
        /// Starts empty; a lookup on a key that is absent throws with the indexer, so readers
        /// should use TryGetValue or ContainsKey.
        /// </summary>
        public Dictionary<int, bool> isSingleValueReportDict { get; set; }
        public VisualUnitApiDTO_Actions()
        {
            this.actionsDisplayAsHtml = string.Empty;
            this.paramsActionsDisplayAsHtml = string.Empty;
            this.isSingleValueReportDict = new Dictionary<int, bool>();
        }
    }

    /// <summary>
    /// Names an Excel report by GUID and file name; there is no constructor, so FileName starts
    /// null.
    /// </summary>
    public class ExcelReportApiDTO : ApiDTO
    {
        public Guid Guid { get; set; }

        public string FileName { get; set; }

    }

    /// <summary>
    /// Not an ApiDTO. It has no constructor, so AvailableViewerTypes starts null until it is
    /// assigned.
    /// </summary>
    public class APIMinimalVisualUnitInfo
    {
        public Utilities.Helper.VisualUnitViewerType ViewerType { get; set; }

        public List<Utilities.Helper.VisualUnitViewerType> AvailableViewerTypes { get; set; }
    }
}
