/*
 * Holds the settings of one field in an app dimension as the API exchanges them: its identity,
 * order, type, flags held as text, pulldown values and SQL text. The field type comes in two
 * forms, and assigning the string form _FieldType parses it into the FieldType enum, so callers
 * can send text and read an enum. A new instance starts with -1 ids, order 10, type Unexpected,
 * and the Available, PrimaryKey, ViewableInUI, Editable and Sortable flags set to "N".
 */
using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_AppDimensionField : ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public int Id { get; set; }
        public int? AppDimensionId { get; set; }
        public string FieldName { get; set; }
        public string FieldDescription { get; set; }
        public int? FieldOrder { get; set; }
        /// <summary>
        /// Private backing for _FieldType; it keeps whatever text was assigned, before any parsing.
        /// </summary>
        private string _fieldTypeString { get; set; }
        public Helper.AppDimensionFieldType FieldType { get; set; }
        public string _FieldType
        {
            get
            {
                return _fieldTypeString;
            }
            set
            {
                _fieldTypeString = value;
                // Only this setter keeps the two forms in step: assigning FieldType directly
                // leaves _fieldTypeString, and so the _FieldType getter, unchanged.
                FieldType = Helper.EnumParse<Helper.AppDimensionFieldType>(_fieldTypeString);
            }
        }
        public string Available { get; set; }
        public string PrimaryKey { get; set; }
        public string ViewableInUI { get; set; }
        public string Editable { get; set; }
        public string Sortable { get; set; }
        public string LastUpdatedOn { get; set; }
        public List<DTO_AppDimensionFieldPulldown> PulldownValues { get; set; }
        public string FetchSQL { get; set; }
        public string DefaultValue { get; set; }
        public string AllowEmptyOrNullValue { get; set; }
        public string AllowDuplicates { get; set; }
        public string Computed { get; set; }
        public string ComputeSQL { get; set; }
        public string ComputeSQLExt { get; set; }
        public bool UpdateFilters { get; set; }
        #endregion
        #region Constructors
        public AppApiDTO_AppDimensionField()
        {
            // Flags not set here (AllowEmptyOrNullValue, AllowDuplicates, Computed),
            // PulldownValues and the raw type string all start as null.
            this.Id = -1;
            this.AppDimensionId = -1;
            this.FieldName = string.Empty;
            this.FieldDescription = string.Empty;
            this.FieldOrder = 10;
            this.FieldType = Helper.AppDimensionFieldType.Unexpected;
            this.Available = "N";
            this.PrimaryKey = "N";
            this.ViewableInUI = "N";
            this.Editable = "N";
            this.Sortable = "N";
        }
        #endregion
        #region Methods
        #endregion
    }
}
