/*
 * Defines the request and response shapes the forms engine exchanges: single field edits with
 * validation attributes, drill-through paging and filter requests, form metadata, a schema built
 * from sections and field instances, widget definitions, posted form submissions with their
 * fields, and status replies. Most are ApiDTO subclasses whose constructors set non-null defaults,
 * often -1 or "-1" for ids, so a partly filled instance carries empty strings or lists instead of
 * nulls. Members without a default stay null or zero. FormsEngineApiDTO_Form holds the one piece
 * of logic, splitting a bracketed, comma-separated list of script files.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.ComponentModel.DataAnnotations;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    /// FieldId, FieldNewValue, SectionId and MetadataId carry [Required] for DataAnnotations
    /// validation; the other members are optional.
    /// </summary>
    public class FormsEngineApiDTO_FormFiller : ApiDTO
    {
        [Required]
        public string FieldId { get; set; }
        [Required]
        public List<string> FieldNewValue { get; set; }
        public string[] FieldOldValue { get; set; }
        public string value { get; set; }
        public string[] segmentValues { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        [Required]
        public string SectionId { get; set; }
        public string SectionName { get; set; }
        [Required]
        public int MetadataId { get; set; }
        /// <summary>
        /// No constructor sets defaults, so unmarked members arrive null or zero when a request
        /// leaves them out.
        /// </summary>
        public int DrillThruSetId { get; set; }
        public DateTime TimeStamp { get; set; }
        public int LesionKey { get; set; }
    }
    public class FormsEngineApiDTO_DrillThruFiller : ApiDTO
    {
        public string section { get; set; }     //The asp.net core existing code decides which section does the report belogs to, based on where the report
                                                //might be sitting in gallery. But for autotest we'll need to know where forcefully do we want to set the
                                                //report should be sitting and be picked into. That's why this property has been added.
                                                //What it does is, it tells AutoTest where does a report belongs to, in what section.
        public string type { get; set; }
        /// <summary>
        /// Paging has no defaults here, so an unset request carries page number and size 0;
        /// FormsEngineApiDTO_DrillThruData below starts at page 1.
        /// </summary>
        public int pageNumber { get; set; }
        public int pageSize { get; set; }

        /// <summary>
        /// Each filter name maps to a list of text values, unlike the object values in
        /// FormsEngineApiDTO_DrillThruData.
        /// </summary>
        public Dictionary<string, List<string>> filters { get; set; }
        public string language { get; set; }   
    }
    public class FormsEngineApiDTO_DrillThruData : ApiDTO
    {
        public string reportName { get; set; }
        public string section { get; set; }
        public string appType { get; set; }
        public bool detailedView { get; set; }
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public bool disableSort { get; set; }
        public Dictionary<string, object> filters { get; set; }

        /// <summary>
        /// Defaults are section "1", page 1, detailedView false and empty report name and app type;
        /// pageSize stays 0, disableSort false and filters null.
        /// </summary>
        public FormsEngineApiDTO_DrillThruData()
        {
            this.reportName = string.Empty;
            this.section = "1";
            this.appType = string.Empty;
            this.detailedView = false;
            this.pageNumber = 1;
        }
    }
    /// <summary>
    /// Apart from relatedTables, these members are public fields, not properties; System.Text.Json
    /// with default options skips fields, whereas Newtonsoft includes them.
    /// </summary>
    public class FormsEngineApiDTO_RelatedMetaData : ApiDTO
    {
        public Dictionary<string, string> relatedTables { get; set; }
        public List<int> updatethismetadataid;
        public string updatethistable;
        public List<string> updatethiscolumn;
        public string updatecolumndatatype;
        public string lookupthistable;
        public string lookupthiscolumn;

        public string rootcontexttable;
        public string rootcontextprimarykey;
        public string updateTablePrimaryKey;

        /// <summary>
        /// Lists and most strings start empty, but relatedTables is set to null and
        /// rootcontexttable and rootcontextprimarykey are not set, so those three are null on a new
        /// instance.
        /// </summary>
        public FormsEngineApiDTO_RelatedMetaData() {
            updatethismetadataid = new List<int>();
            updatethistable = string.Empty;
            updatethiscolumn = new List<string>();
            updatecolumndatatype = string.Empty;
            lookupthistable = string.Empty;
            lookupthiscolumn = string.Empty;
            relatedTables = null;
            updateTablePrimaryKey = string.Empty;
        }
    }
    public class FormsEngineApiDTO_FormStatus : ApiDTO
    {
        public string formSection { get; set; }
        public DTO_User formUser { get; set; }
        public int formConfigId { get; set; }
        public string dataObjectId { get; set; }
        public string formName { get; set; }
        public string formStatus { get; set; }
        public string formStatusVal { get; set; }
        public string formComment { get; set; }
        /// <summary>
        /// commentHighLight is the string "false" by default, whereas commentHighlight on
        /// FormsEngineApiDTO_PostFormObject is a bool, so moving a value between them needs a
        /// conversion.
        /// </summary>
        public string commentHighLight { get; set; }
        public string formPDFName { get; set; }
        public bool buttonClickAudit { get; set; }
        public string workflowProcName { get; set; }
        public bool isReadOnly { get; set; }
        public string ViewState { get; set; }
        public string hidden_url_path { get; set; }
        public string hidden_filehandler_basepath { get; set; }

        /// <summary>
        /// Every string starts empty except formSection, which starts as "-1", and
        /// commentHighLight, which starts as "false"; formConfigId is -1 and formUser a new
        /// DTO_User, so no member is null on a new instance.
        /// </summary>
        public FormsEngineApiDTO_FormStatus()
        {
            this.formSection = "-1";
            this.formUser = new DTO_User();
            this.formConfigId = -1;
            this.dataObjectId = string.Empty;
            this.formName = string.Empty;
            this.formStatus = string.Empty;
            this.formStatusVal = string.Empty;
            this.formComment = string.Empty;
            this.commentHighLight = "false";
            this.formPDFName = string.Empty;
            this.buttonClickAudit = false;
            this.workflowProcName = string.Empty;
            this.isReadOnly = false;
            this.ViewState = string.Empty;
            this.hidden_url_path = string.Empty;
            this.hidden_filehandler_basepath = string.Empty;
        }
    }
    public class FormsEngineApiDTO_Form : ApiDTO
    {
        public int FormConfigId { get; set; }
        public string Template { get; set; }
        public string TitleBgColor { get; set; }
        public string FormName { get; set; }
        public string dataObjectId { get; set; }
        public string guid { get; set; }
        public string TableName { get; set; }
        public string Description { get; set; }
        public string StatusTable_fk { get; set; }
        public string WorkFlowTable { get; set; }
        public string FilterOn { get; set; }
        public string FieldMapTable { get; set; }
        public string FieldAuditsTable { get; set; }
        public string SQLHelper { get; set; }
        public List<string> AdditionalJsFiles { get; set; }
        /// <summary>
        /// Raw text behind AdditionalJsFilestoList, kept exactly as converted.
        /// </summary>
        private string _AdditionalJsFiles { get; set; }
        /// <summary>
        /// Private conduit that turns a bracketed, comma-separated string into AdditionalJsFiles;
        /// within these types nothing assigns it, and its getter returns the stored text, not the
        /// list.
        /// </summary>
        private string AdditionalJsFilestoList
        {
            get
            {
                return _AdditionalJsFiles;
            }
            set
            {
                // ConvertToString runs first so the value is text before trimming and splitting.
                _AdditionalJsFiles = Helper.ConvertToString(value);
                // Trim strips every leading and trailing '[' or ']', and Split cuts on commas
                // without trimming spaces. For example, "[a.js,b.js]" gives "a.js" and "b.js",
                // "[a.js, b.js]" gives "a.js" and " b.js", and an empty string gives one empty
                // entry.
                AdditionalJsFiles = _AdditionalJsFiles.Trim(['[', ']']).Split(',').ToList();
            }
        }
        public string formExists { get; set; }

        /// <summary>
        /// Only the name, object id, guid and formExists are defaulted to empty; the other members,
        /// AdditionalJsFiles included, stay null.
        /// </summary>
        public FormsEngineApiDTO_Form()
        {
            this.FormName = string.Empty;
            this.dataObjectId = string.Empty;
            this.guid = string.Empty;
            this.formExists = string.Empty;
        }
        /// <summary>
        /// Copies the form's configuration from DTO_FormsEngineForm; dataObjectId, guid and
        /// formExists are not set here, so they are null on an instance built this way, unlike with
        /// the parameterless constructor.
        /// </summary>
        public FormsEngineApiDTO_Form(DTO_FormsEngineForm request)
        {
            this.FormConfigId = request.FormConfigId;
            this.Template = request.Template;
            this.TitleBgColor = request.TitleBgColor;
            this.FormName = request.FormName;
            this.TableName = request.TableName;
            this.Description = request.Description;
            this.StatusTable_fk = request.StatusTable_fk;
            this.WorkFlowTable = request.WorkFlowTable;
            this.FilterOn = request.FilterOn;
            this.FieldMapTable = request.FieldMapTable;
            this.FieldAuditsTable = request.FieldAuditsTable;
            this.SQLHelper = request.SQLHelper;
            // The list is taken from the request directly rather than through
            // AdditionalJsFilestoList, so no bracket trimming or splitting happens on this path.
            this.AdditionalJsFiles = request.AdditionalJsFiles;
        }
    }
    public class FormsEngineApiDTO_Widget : ApiDTO
    {
        public string id { get; set; }
        public string name { get; set; }
        public int displayOrder { get; set; }
        public string type { get; set; }
        public string custom { get; set; }
        public string value { get; set; }
        public string multiSelectSections { get; set; }
        public bool multiple { get; set; }
        public bool required { get; set; }
        public List<string> empty { get; set; }
        public string domain { get; set; }
        public string validator { get; set; }
        public string help { get; set; }
        public bool audit { get; set; }

        /// <summary>
        /// displayOrder starts at -1, every string starts empty and every flag false.
        /// </summary>
        public FormsEngineApiDTO_Widget()
        {
            this.id = string.Empty;
            this.name = string.Empty;
            this.displayOrder = -1;
            this.type = string.Empty;
            this.custom = string.Empty;
            this.value = string.Empty;
            this.multiSelectSections = string.Empty;
            this.multiple = false;
            this.required = false;
            // The empty list starts with two entries, null and the empty string, rather than with
            // no entries.
            this.empty = new List<string>() { null, "" };
            this.domain = string.Empty;
            this.validator = string.Empty;
            this.help = string.Empty;
            this.audit = false;
        }
    }
    public class FormsEngineApiDTO_FormSchema : ApiDTO
    {
        public string feature { get; set; }
        public string name { get; set; }
        public string version { get; set; }
        public string titleBgColor { get; set; }
        public List<FormsEngineApiDTO_FormSection> sections { get; set; }

        /// <summary>
        /// A new schema has version "v1.0" and an empty section list, so sections can be appended
        /// without a null check.
        /// </summary>
        public FormsEngineApiDTO_FormSchema()
        {
            this.feature = string.Empty;
            this.name = string.Empty;
            this.version = "v1.0";
            this.titleBgColor = string.Empty;
            this.sections = new List<FormsEngineApiDTO_FormSection>();
        }
    }
    /// <summary>
    /// Has no constructor, so all three identifiers start null.
    /// </summary>
    public class FormsEngineApiDTO_CheckForm : ApiDTO
    {
        public string FormName { get; set; }
        public string dataObjectId { get; set; }
        public string guid { get; set; }
    }
    public class FormsEngineApiDTO_FormSection : ApiDTO
    {
        public string name { get; set; }
        public bool display { get; set; }
        public bool multiple { get; set; }
        public string subform { get; set; }
        public List<FormsEngineApiDTO_Fields> instances { get; set; }
        public string sectionGroups { get; set; }
        /// <summary>
        /// Here dataObjectId is an int, unlike the string dataObjectId on the form types.
        /// </summary>
        public int dataObjectId { get; set; }
        public List<string> onceOnly { get; set; }

        /// <summary>
        /// Sections start with display true, multiple false, subform null, object id 1, and empty
        /// instance and onceOnly lists.
        /// </summary>
        public FormsEngineApiDTO_FormSection()
        {
            this.name = string.Empty;
            this.display = true;
            this.multiple = false;
            this.subform = null;
            this.instances = new List<FormsEngineApiDTO_Fields>();
            this.sectionGroups = string.Empty;
            this.dataObjectId = 1;
            this.onceOnly = new List<string>();
        }
    }
    public class FormsEngineApiDTO_Fields : ApiDTO
    {
        /// <summary>
        /// One string per instance here, whereas FormsEngineApiDTO_SectionGroupFields holds a list
        /// of strings.
        /// </summary>
        public string fields { get; set; }

        public FormsEngineApiDTO_Fields()
        {
            this.fields = string.Empty;
        }

    }
    public class FormsEngineApiDTO_SectionGroupFields : ApiDTO
    {
        public List<string> fields { get; set; }

        public FormsEngineApiDTO_SectionGroupFields()
        {
            this.fields = new List<string>();
        }
    }
    public class FormFieldWrapper : ApiDTO
    {
        public FormField FormField { get; set; }

        /// <summary>
        /// The constructor sets nothing, so FormField is null until assigned.
        /// </summary>
        public FormFieldWrapper()
        {
        }
    }
    /// <summary>
    /// FieldName, FieldValue and FieldIndex are separate lists; nothing here keeps their lengths
    /// equal.
    /// </summary>
    public class FormField : ApiDTO
    {
        public int FieldId { get; set; }
        public string FieldDatatype { get; set; }
        public string FieldOutputType { get; set; }
        public List<string> FieldName { get; set; }
        public List<string> FieldValue { get; set; }
        public List<int> FieldIndex { get; set; }
        public string FileName { get; set; } //for output
        public string FileContentType { get; set; } //for output
        public long FileSize { get; set; } //for output
        public string FileUrl { get; set; } //for output
        /// <summary>
        /// The setter is internal, so only code in this assembly can assign it; serializers that
        /// use public setters leave it at the constructor's empty string.
        /// </summary>
        public string FromFile { get; internal set; } //for upload

        /// <summary>
        /// Every member gets a non-null start: -1 id, empty lists and strings, and file size 0.
        /// </summary>
        public FormField()
        {
            this.FieldId = -1;
            this.FieldName = new List<string>();
            this.FieldValue = new List<string>();
            this.FieldIndex = new List<int>();
            this.FieldDatatype = string.Empty;
            this.FieldOutputType = string.Empty;
            this.FileName = string.Empty;
            this.FileContentType = string.Empty;
            this.FileSize = 0;
            this.FileUrl = string.Empty;
            this.FromFile = string.Empty;
        }
    }
    /// <summary>
    /// Single-value counterpart of FormField, with one name string and one value string per field
    /// and id -1 by default.
    /// </summary>
    public class FormFieldDTO : ApiDTO
    {
        public int FieldId { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }

        public FormFieldDTO()
        {
            this.FieldId = -1;
            this.FieldName = string.Empty;
            this.FieldValue = string.Empty;
        }
    }
    public class FormsEngineApiDTO_List : ApiDTO
    {
        public string flag { get; set; }    //1 - dashboards, 2 - workspace, 3 - pdf
        public string language { get; set; }
        public string filter { get; set; }

        /// <summary>
        /// All three members default to empty strings rather than null.
        /// </summary>
        public FormsEngineApiDTO_List()
        {
            this.flag = string.Empty;
            this.language = string.Empty;
            this.filter = string.Empty;
        }
    }
    public class FormsEngineApiDTO_APIUserContext : ApiDTO
    {
        public string userId { get; set; }
        public string emailId { get; set; }

        /// <summary>
        /// User id and e-mail start empty rather than null.
        /// </summary>
        public FormsEngineApiDTO_APIUserContext()
        {
            this.userId = string.Empty;
            this.emailId = string.Empty;
        }
    }
    /// <summary>
    /// Not an ApiDTO subclass; both members default to empty strings.
    /// </summary>
    public class FormsEngineApiDTO_FormObject
    {
        public string formName { get; set; }
        public string key { get; set; } //GUID for new, Id for existing

        public FormsEngineApiDTO_FormObject()
        {
            this.key = string.Empty;
            this.formName = string.Empty;
        }
    }
    public class FormsEngineApiDTO_PostFormObject : ApiDTO
    {
        public string dataObjectId { get; set; }
        public string formStatus { get; set; }
        public string formStatusVal { get; set; }
        public string formName { get; set; }
        public bool commentHighlight { get; set; }
        public string formComment { get; set; }
        public string workflowProcName { get; set; }
        public string btnClicked { get; set; }
        public string formLockGuid { get; set; }
        public List<FormField> formFields { get; set; }
        public FormsEngineApiDTO_Form formMetadata { get; set; }
        public DTO_User user { get; set; }

        /// <summary>
        /// dataObjectId defaults to the text "-1" and the field list to empty, while formMetadata
        /// and user are explicitly null, so handlers must supply or check those two before use.
        /// </summary>
        public FormsEngineApiDTO_PostFormObject()
        {
            this.dataObjectId = "-1";
            this.formStatus = string.Empty;
            this.formStatusVal = string.Empty;
            this.formName = string.Empty;
            this.commentHighlight = false;
            this.formComment = string.Empty;
            this.workflowProcName = string.Empty;
            this.btnClicked = string.Empty;
            this.formLockGuid = string.Empty;
            this.formFields = new List<FormField>();
            this.formMetadata = null;
            this.user = null;
        }
    }
    public class FormsEngineApiDTOResponse_Status : ApiDTO
    {
        public string ReportStatus { get; set; }
        public string PDFName { get; set; }
        public int StatusId { get; set; }
        public string LastUpdatedBy { get; set; }
        public string LastUpdatedOn { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// LastUpdatedBy and LastUpdatedOn default to the literal "(Unknown)" rather than empty;
        /// StatusId stays 0, the other strings start empty and IsReadOnly false.
        /// </summary>
        public FormsEngineApiDTOResponse_Status()
        {
            this.ReportStatus = string.Empty;
            this.PDFName = string.Empty;
            this.LastUpdatedBy = "(Unknown)";
            this.LastUpdatedOn = "(Unknown)";
            this.IsReadOnly = false;
        }
    }
}
