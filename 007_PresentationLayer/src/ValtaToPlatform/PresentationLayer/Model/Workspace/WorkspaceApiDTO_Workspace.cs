/*
 * Defines the request and response shapes exchanged by the workspace API; most of them are ApiDTO
 * subclasses that hold plain properties. WorkspaceApiDTO_Workspace can be built from a
 * DTO_DataWorkspace. That constructor copies fields, wraps the privacy value in a new
 * WorkspaceApiDTO_PrivacyLock and reduces the creator and last-editor users to ApiDTO_MinimalUser.
 * Its Name and Description setters turn null into an empty string, and setting PrivacyInt also
 * writes the value into the Privacy object. WorkspaceApiDTO_MyWorkspace writes itself to JSON as a
 * two-element array instead of an object. Several request types start ids at -1 and lists as
 * empty.
 */
using System;
using System.Collections.Generic;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer
{
    public class WorkspaceApiDTO_Workspace : ApiDTO
    {
        public int WorkspaceId { get; set; }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            // Null is stored as an empty string, so readers of Name never get null, even when the
            // source DTO passed to the copying constructor has a null name.
            set { _Name = value ?? string.Empty; }
        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set { _Description = value ?? string.Empty; }
        }

        public int NumberOfVUs { get; set; }

        public DateTime LastUpdatedOn { get; set; }

        public DateTime CreatedOn { get; set; }

        public WorkspaceApiDTO_PrivacyLock Privacy { get; set; }

        /// <summary>
        /// Backing value for PrivacyInt. Assigning this public field directly does not update
        /// Privacy.
        /// </summary>
        public int _Privacy;

        public int PrivacyInt
        {
            get { return _Privacy; }
            set
            {
                _Privacy = value.ConvertToInt32();
                // A missing Privacy object is created on demand. Privacy.Value then receives the
                // same converted number held in _Privacy, and any Label already on an existing
                // Privacy is kept.
                if (Privacy == null)
                    Privacy = new WorkspaceApiDTO_PrivacyLock();
                Privacy.Value = _Privacy;
            }
        }

        public List<DTO_VisualUnit> VisualUnits { get; set; }
        public string wsid { get; set; }
        public string Type { get; set; }
        public object AdditionalData { get; set; }
        public string ProfilePic { get; set; }
        public ApiDTO_MinimalUser CreatedBy { get; set; }
        public ApiDTO_MinimalUser LastUpdatedByUser { get; set; }
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public string rgborname_color { get; set; }
        public List<DTO_ShareUserInfo> SharedUsersInfo { get; set; }

        public Helper.DashBoardShareType ShareType { get; set; }

        public Helper.UserType UserTypeNum { get; set; }

        public List<DTO_Role> RolesForWorkSpace { get; set; }
        /// <summary>
        /// PrivacyLock is set from Privacy.Value only by the DTO_DataWorkspace constructor; setting
        /// PrivacyInt does not change it.
        /// </summary>
        public int PrivacyLock { get; set; }

        public int visualUnitId { get; set; }

        public bool allowEdit { get; set; }

        public string AppGUID { get; set; }
        /// <summary>
        /// Parameterless construction starts Name and Description as empty strings. Privacy, the
        /// lists and the user fields stay null until they are assigned.
        /// </summary>
        public WorkspaceApiDTO_Workspace()
        {
            Name = string.Empty;
            Description = string.Empty;
        }

        /// <summary>
        /// Converts a DTO_DataWorkspace into the API shape. request and request.Privacy must be
        /// non-null because both are dereferenced without checks, while CreatedBy and
        /// LastUpdatedByUser may be null.
        /// </summary>
        public WorkspaceApiDTO_Workspace(DTO_DataWorkspace request)
        {
            this.WorkspaceId = request.WorkspaceId;
            this.Description = request.Description;
            this.Name = request.Name;
            this.Description = request.Description;
            this.NumberOfVUs = request.NumberOfVUs;
            this.LastUpdatedOn = request.LastUpdatedOn;
            this.CreatedOn = request.CreatedOn;
            // A new PrivacyLock object is built here, so later changes to this.Privacy do not
            // touch the source DTO's privacy object.
            this.Privacy = new WorkspaceApiDTO_PrivacyLock()
            {
                Label = request.Privacy.Label,
                Value = request.Privacy.Value
            };
            this.PrivacyLock = this.Privacy.Value;
            this.VisualUnits = request.VUs;
            this.wsid = request.wsid;
            this.Type = request.Type;
            this.AdditionalData = request.AdditionalData;
            this.ProfilePic = request.ProfilePic;
            // The user's Id goes into both id and jsonSafeId, and FullName becomes displayName. A
            // null source user stays null.
            this.CreatedBy = request.CreatedBy == null ? null : new ApiDTO_MinimalUser()
            {
                id = request.CreatedBy.Id,
                displayName = request.CreatedBy.FullName,
                jsonSafeId = request.CreatedBy.Id
            };

            this.LastUpdatedByUser = request.LastUpdatedByUser == null ? null : new ApiDTO_MinimalUser()
            {
                id = request.LastUpdatedByUser.Id,
                displayName = request.LastUpdatedByUser.FullName,
                jsonSafeId = request.LastUpdatedByUser.Id
            };

            this.SharedRolesCount = request.SharedRolesCount;
            this.SharedUsersCount = request.SharedUsersCount;
            this.rgborname_color = request.rgborname_color;
            this.SharedUsersInfo = request.SharedUsersInfo;
            this.ShareType = request.ShareType;
            this.UserTypeNum = request.UserTypeNum;
            this.RolesForWorkSpace = request.RolesForWorkSpace;
            this.AppGUID = request.AppGUID;
        }

    }

    /// <summary>
    /// Pairs a display label with a numeric privacy value. The parameterless constructor leaves
    /// Label null and Value 0.
    /// </summary>
    public class WorkspaceApiDTO_PrivacyLock : ApiDTO
    {
        public string Label { get; set; }
        public int Value { get; set; }

        public WorkspaceApiDTO_PrivacyLock() { }
        public WorkspaceApiDTO_PrivacyLock(string label, int value)
        {
            Label = label;
            Value = value;
        }
    }

    public class WorkspaceApiDTO_WorkspaceSequence
    {
        /// <summary>
        /// Holds a list of ints in the order they are sent. It starts null because the constructor
        /// assigns nothing.
        /// </summary>
        public List<int> workspaceSequence { get; set; }
        public WorkspaceApiDTO_WorkspaceSequence() { }
    }

    [Newtonsoft.Json.JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class WorkspaceApiDTO_MyWorkspace : ApiDTO
    {
        public List<DTO_Workspace> Workspaces { get; set; }

        /// <summary>
        /// Writes a two-element JSON array: first the Workspaces list, then an object whose only
        /// key is "Links", holding the Links inherited from ApiDTO, shaped like
        /// [[workspaces...],{"Links":...}].
        /// </summary>
        public void JsonRep(Newtonsoft.Json.JsonWriter writer, Newtonsoft.Json.JsonSerializer serializer)
        {
            var metaLinks = new Dictionary<string, object>();
            var arrayWrapper = new List<object>();
            metaLinks.Add("Links", Links);
            arrayWrapper.Add(Workspaces);
            arrayWrapper.Add(metaLinks);

            serializer.Serialize(writer, arrayWrapper);
        }
    }

    /// <summary>
    /// Flat variant in which Privacy is a plain int rather than a PrivacyLock object.
    /// </summary>
    public class WorkspaceApiDTO_My : ApiDTO
    {
        public int WorkspaceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int NumberOfVUs { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public DateTime CreatedOn { get; set; }
        public int Privacy { get; set; }
        public List<DTO_VisualUnit> VUs { get; set; }
        public string wsid { get; set; }
        public string Type { get; set; }
        public object AdditionalData { get; set; }
        public string rgborname_color { get; set; }
        public string ProfilePic { get; set; }
        public ApiDTO_MinimalUser CreatedBy { get; set; }
        public ApiDTO_MinimalUser LastUpdatedByUser { get; set; }
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public int LatestVisited { get; set; }
        public int CreatedByUserId { get; set; }

        public Helper.DashBoardShareType ShareType { get; set; }

        public string AppGUID { get; set; }
    }

    public class WorkspaceApiDTO_SortOrder : ApiDTO_Bool
    {
    }

    public class WorkspaceApiDTO_Detach : ApiDTO_Bool
    {
        public int dashBoardId { get; set; }

        /// <summary>
        /// dashBoardId starts at -1 rather than 0 until a caller assigns it.
        /// </summary>
        public WorkspaceApiDTO_Detach()
        {
            dashBoardId = -1;
        }
    }


    public class WorkspaceApiDTO_DetachDashBoard : ApiDTO
    {
        public int dashBoardId { get; set; }
        public string wsid { get; set; }
        /// <summary>
        /// Starts with dashBoardId -1 and an empty wsid rather than null.
        /// </summary>
        public WorkspaceApiDTO_DetachDashBoard()
        {
            dashBoardId = -1;
            wsid = string.Empty;
        }
    }

    public class WorkspaceApiDTO_GetDashBoardresp : ApiDTO
    {
        public string dashBoardName { get; set; }
        public string dashBoardDescription { get; set; }
        public int lockStatus { get; set; }
        public bool allowEdit { get; set; }
        public string UserFavWorkspace { get; set; }
        /// <summary>
        /// lockStatus starts at -1 and allowEdit at false. UserFavWorkspace is not initialized, so
        /// it starts null.
        /// </summary>
        public WorkspaceApiDTO_GetDashBoardresp()
        {
            dashBoardName = string.Empty;
            dashBoardDescription = string.Empty;
            allowEdit = false;
            lockStatus = -1;
        }
    }

    /// <summary>
    /// Has no constructor, so lockStatus and deleteUserDashBoardsCount start at 0 and allowDelete
    /// at false.
    /// </summary>
    public class WorkspaceApiDTO_CheckDeleteDashBoard : ApiDTO
    {
        public int lockStatus { get; set; }
        public int deleteUserDashBoardsCount { get; set; }
        public bool allowDelete { get; set; }

    }

    public class WorkspaceApiDTO_MinimalWorkspace : ApiDTO
    {
        public int dashBoardId { get; set; }
        public string Guid { get; set; }
        public ApiDTO_Status Status { get; set; }
        /// <summary>
        /// Status stays null until it is set, so readers must check it before use.
        /// </summary>
        public WorkspaceApiDTO_MinimalWorkspace()
        {
            Guid = string.Empty;
            Status = null;
        }
    }

    public class WorkspaceApiDTO_ReorderDashBoardVUs : ApiDTO
    {
        public int dashBoardId { get; set; }
        public List<int> summaryNormalVUIds { get; set; }
        public List<int> reportNormalVUIds { get; set; }
        /// <summary>
        /// Both id lists start empty rather than null, so they can be iterated without a null
        /// check.
        /// </summary>
        public WorkspaceApiDTO_ReorderDashBoardVUs()
        {
            dashBoardId = -1;
            summaryNormalVUIds = new List<int>();
            reportNormalVUIds = new List<int>();
        }
    }


    public class WorkspaceApiDTO_GetReorderDashBoardVUs : ApiDTO
    {

        public string vuDataSummariesAsHtml { get; set; }
        public string vuDataReportsAsHtml { get; set; }
        public int vuReportCount { get; set; }
        public int vuSummaryCount { get; set; }
        /// <summary>
        /// Starts with empty HTML strings and zero counts.
        /// </summary>
        public WorkspaceApiDTO_GetReorderDashBoardVUs()
        {
            vuDataReportsAsHtml = string.Empty;
            vuDataSummariesAsHtml = string.Empty;
            vuSummaryCount = 0;
            vuReportCount = 0;


        }
    }

    public class WorkspaceApiDTO_ReorderDashBoards : ApiDTO
    {
        public List<string> dashBoardIds { get; set; }

        /// <summary>
        /// Ids are held as strings, and the list starts empty rather than null.
        /// </summary>
        public WorkspaceApiDTO_ReorderDashBoards()
        {
            dashBoardIds = new List<string>(); ;
        }
    }
}
