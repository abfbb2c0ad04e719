/*
 * Defines the shapes used to list, read, add and delete business parameters.
 * BusinessParameterApiDTO_BusinessParameter is the main one: conduit properties take raw typed
 * values (an Int64 id, an int creator, DateTime stamps, an int scope, a type string) and mirror
 * them into the public members as int, text or enum, so consumers read ready-made text and enums.
 * Every conduit is private except the type string. The add, GUID-result and delete-result types
 * carry the inputs and outcomes of those operations, and the two Get types wrap a single parameter
 * in either the API form or the data-layer form.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.IdentityModel.Tokens;

namespace ValtaTo.PresentationLayer
{
    public class BusinessParameterApiDTO_List : ApiDTO
    {
        #region List of Business Parameters
        /// <summary>
        /// No list is created here, so it is null until assigned.
        /// </summary>
        public List<DTO_BusinessParameter> BusinessParametersList { get; set; }
        #endregion

        #region ApiDTO constructor
        public BusinessParameterApiDTO_List()
        {
        }
        #endregion
    }//end of class BusinessParameterApiDTO_List

    /// <summary>
    /// DTO for getting list of BPs and also for Add/Edit
    /// </summary>
    public class BusinessParameterApiDTO_GetBusinessParameters : ApiDTO
    {
        #region Property
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string sourcePage { get; set; }
        #endregion
        #region Constructor
        public BusinessParameterApiDTO_GetBusinessParameters() { this.sourcePage = string.Empty; }
        #endregion
    }

    /// <summary>
    /// DTO for getting list of BPs and also for Add/Edit
    /// </summary>
    public class BusinessParameterApiDTO_BusinessParameters : ApiDTO
    {
        #region Property
        public List<DTO_BusinessParameter> BusinessParameters { get; set; }
        #endregion
        #region Constructor
        /// <summary>
        /// The list starts empty rather than null, so a response with no parameters serializes as
        /// an empty collection.
        /// </summary>
        public BusinessParameterApiDTO_BusinessParameters() { this.BusinessParameters = new List<DTO_BusinessParameter>(); }
        #endregion
    }//end of class BusinessParameters

    /// <summary>
    /// DTO for BP
    /// </summary>
    public class BusinessParameterApiDTO_BusinessParameter : ApiDTO
    {
        #region Int64 version of Id
        private Int64 _idInt64 { get; set; }
        /// <summary>
        /// Setting this stores the 64-bit value and copies it into Id through ConvertToInt32;
        /// assigning Id directly never updates this value, so the two can differ.
        /// </summary>
        private Int64 _Id
        {
            get
            { return _idInt64; }
            set
            {
                _idInt64 = value;
                Id = _idInt64.ConvertToInt32();
            }
        }
        #endregion

        #region Properties
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }

        private string _Description { get; set; }
        /// <summary>
        /// A null assignment becomes the empty string, so text set through this property is never
        /// null.
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value == null ? string.Empty : value; }
        }

        private int _createdByInt { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// CreatedBy is text, so the creator id arrives here as an int and ConvertToString turns it
        /// into CreatedBy; the int is kept privately as well.
        /// </summary>
        private int _CreatedBy
        {
            get
            { return _createdByInt; }
            set
            {
                _createdByInt = value;
                CreatedBy = _createdByInt.ConvertToString();
            }
        }

        private DateTime _createdOnDate { get; set; }
        public string CreatedOn { get; set; }
        /// <summary>
        /// Same pattern for the creation stamp: the DateTime is kept privately and CreatedOn
        /// receives the text ConvertToString produces, so its format is whatever that helper
        /// yields.
        /// </summary>
        private DateTime _CreatedOn
        {
            get
            { return _createdOnDate; }
            set
            {
                _createdOnDate = value;
                CreatedOn = _createdOnDate.ConvertToString();
            }
        }

        private DateTime _lastUpdatedOnDate { get; set; }
        public string LastUpdatedOn { get; set; }
        /// <summary>
        /// Mirrors the last-update stamp into LastUpdatedOn in the same way.
        /// </summary>
        private DateTime _LastUpdatedOn
        {
            get
            { return _lastUpdatedOnDate; }
            set
            {
                _lastUpdatedOnDate = value;
                LastUpdatedOn = _lastUpdatedOnDate.ConvertToString();
            }
        }

        private int _scopeInt { get; set; }
        public Helper.BusinessParameterScope Scope { get; set; }
        /// <summary>
        /// The numeric scope is mapped to the BusinessParameterScope enum through EnumParse;
        /// ScopeName is separate and is not derived from it.
        /// </summary>
        private int _Scope
        {
            get
            { return _scopeInt; }
            set
            {
                _scopeInt = value;
                Scope = Helper.EnumParse<Helper.BusinessParameterScope>(_scopeInt);
            }
        }
        public string ScopeName { get; set; }

        public int SourceId { get; set; }
        public string SourceName { get; set; }

        private string _dataTypeString { get; set; }
        public Helper.HLDataType DataType { get; set; }
        /// <summary>
        /// Unlike the other conduits this one is public, so a caller or serializer can send the
        /// type as text and have DataType parsed from it.
        /// </summary>
        public string _DataType
        {
            get
            { return _dataTypeString; }
            set
            {
                _dataTypeString = value;
                DataType = Helper.EnumParse<Helper.HLDataType>(_dataTypeString);
            }
        }

        public string BPValue { get; set; }

        private string _ValidUntilString { get; set; }
        /// <summary>
        /// Null becomes an empty string here too; this text is independent of the nullable
        /// ValidUntil below.
        /// </summary>
        public string ValidUntilString { get { return _ValidUntilString; } set { _ValidUntilString = value == null ? string.Empty : value; } }

        public string Available { get; set; }

        private DateTime? _validUntilDate { get; set; }
        /// <summary>
        /// Plain pass-through around a nullable date; the constructor sets it to DateTime.MaxValue,
        /// so a new instance holds a value, not null, until a caller clears it.
        /// </summary>
        public DateTime? ValidUntil { get { return _validUntilDate; } set { _validUntilDate = value; } }

        public string ValidUntilFormatted { get; set; }

        public int UsedIn { get; set; }

        public bool IsSecured { get; set; }

        public int? ForDepartmentId { get; set; }

        public int? ForUserId { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Every string member starts empty and Id, SourceId and UsedIn start at -1;
        /// ForDepartmentId and ForUserId stay null.
        /// </summary>
        public BusinessParameterApiDTO_BusinessParameter()
        {
            this.Id = -1;
            this.Guid = string.Empty;
            this.Name = string.Empty;
            // Writes the backing member directly; the public setter would give the same result
            // because the value is not null.
            this._Description = string.Empty;
            this.CreatedBy = string.Empty;
            this.CreatedOn = string.Empty;
            this.LastUpdatedOn = string.Empty;
            this.Scope = Helper.BusinessParameterScope.Unknown;
            this.ScopeName = string.Empty;
            this.SourceId = -1;
            this.SourceName = string.Empty;
            this.DataType = Helper.HLDataType.Unknown;
            this.BPValue = string.Empty;
            this._ValidUntilString = string.Empty;
            this.ValidUntilFormatted = string.Empty;
            this.UsedIn = -1;
            this.IsSecured = false;
            // This runs after DataType was set to Unknown, and its setter passes the empty string
            // to EnumParse, so DataType ends as whatever EnumParse returns for empty text rather
            // than necessarily Unknown.
            this._DataType = string.Empty;
            this.Available = string.Empty;
            this.ValidUntil = DateTime.MaxValue;
        }
        #endregion
    }//end of class BusinessParameter

    /// <summary>
    /// DTO for adding a new BP
    /// </summary>
    public class BusinessParameterApiDTO_AddNewBusinessParameter : ApiDTO
    {
        #region Properties
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SourceId { get; set; }
        public int ScopeId { get; set; }
        public int? ScopeForDepartmentId { get; set; }
        public int? ScopeForUserId { get; set; }
        public string DataType { get; set; }
        public string BPValue { get; set; }
        /// <summary>
        /// ValidUntil is text in this request, unlike the DateTime? on the read model, so the date
        /// arrives unparsed.
        /// </summary>
        public string ValidUntil { get; set; }
        public bool IsSecured { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Text members start empty, SourceId at 1 and ScopeId at 0, while the department and user
        /// targets stay null.
        /// </summary>
        public BusinessParameterApiDTO_AddNewBusinessParameter()
        {
            this.Guid = string.Empty;
            // A chained assignment: each of the five properties receives the same empty string.
            this.Name = this.Description = this.DataType = this.BPValue = this.ValidUntil = string.Empty;
            this.SourceId = 1;
            this.ScopeId = 0;
            this.ScopeForDepartmentId = null;
            this.ScopeForUserId = null;
        }
        #endregion
    }

    //Return DTO for the new BP GUID
    public class BusinessParameterApiDTO_AddNewBusinessParameterGuid: ApiDTO
    {
        /// <summary>
        /// Holds the GUID returned after an add; it is an empty string if none was set.
        /// </summary>
        public string BusinessParameterGuid { get; set; }

        #region Constructor
        public BusinessParameterApiDTO_AddNewBusinessParameterGuid()
        {
            this.BusinessParameterGuid = string.Empty;
        }
        #endregion
    }
    public class BusinessParameterApiDTO_DeleteBusinessParameter : ApiDTO
    {
        /// <summary>
        /// Both flags start false and are set independently of each other.
        /// </summary>
        public bool referenced { get; set; }
        public bool deleted { get; set; }

        #region Constructor
        public BusinessParameterApiDTO_DeleteBusinessParameter()
        {
            referenced = false;
            deleted = false;
        }
        #endregion
    }
    /// <summary>
    /// Unlike the surrounding types, this request does not derive from ApiDTO; its single API-form
    /// parameter is created with the defaults above, so it is not null on a new instance.
    /// </summary>
    public class ApiDTO_GetBusinessParameterReq
    {
        #region Property
        public BusinessParameterApiDTO_BusinessParameter BusinessParameter { get; set; }
        #endregion
        #region Constructor
        public ApiDTO_GetBusinessParameterReq()
        {
            this.BusinessParameter = new BusinessParameterApiDTO_BusinessParameter();
        }
        #endregion

    }
    /// <summary>
    /// The response holds the data-layer DTO_BusinessParameter rather than the API form, and it is
    /// also created up front.
    /// </summary>
    public class ApiDTO_GetBusinessParameter : ApiDTO
    {
        #region Property
        public DTO_BusinessParameter BusinessParameter { get; set; }
        #endregion

        #region Constructor
        public ApiDTO_GetBusinessParameter()
        {
            this.BusinessParameter = new DTO_BusinessParameter();
        }
        #endregion

    }
}
