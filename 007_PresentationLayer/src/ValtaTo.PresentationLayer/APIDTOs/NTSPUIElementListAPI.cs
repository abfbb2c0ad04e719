/*
 * Defines request and response shapes for form choice lists, submitted form key-value data, case
 * comments, a case with its provider notes, and requests and results for linking and merging
 * cases. The constructors put empty strings, empty lists, false or -1 into most fields. No method
 * reads, checks or connects the values, so each type only holds data. All types but
 * ApiDTO_NTSPCase derive from ApiDTO.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// Carries only a case id string, which starts empty.
    /// </summary>
    public class ApiDTO_NTSpCaseGuid : ApiDTO
    {
        #region Constructors
        public ApiDTO_NTSpCaseGuid() : base() => this.CaseId = string.Empty;
        #endregion

        public string CaseId { get; set; }
    }

    /// <summary>
    /// Each list holds the choices for one form field as DTO_NTSPElement items; the constructor
    /// starts them empty so a caller can add to them directly.
    /// </summary>
    public class ApiDTO_NTSPUI_ElementList : ApiDTO
    {
        #region Constructors
        public ApiDTO_NTSPUI_ElementList() : base()
        {
            this.Outcome = new List<DTO_NTSPElement>();
            this.PatientLocations = new List<DTO_NTSPElement>();
            this.ConsultServices = new List<DTO_NTSPElement>();
            this.Diagnosis = new List<DTO_NTSPElement>();
            this.Thrombolytic = new List<DTO_NTSPElement>();
            this.Difficulties = new List<DTO_NTSPElement>();
            this.ConsultTypes = new List<DTO_NTSPElement>();
            this.Sex = new List<DTO_NTSPElement>();
            this.Consultants = new List<DTO_NTSPElement>();
            this.Symptoms = new List<DTO_NTSPElement>();
            this.CallerPosition = new List<DTO_NTSPElement>();
            this.HandOffCriteria = new List<DTO_NTSPElement>();
            // The three int ids start at -1 rather than the int default 0, so a 0 supplied later
            // stays distinguishable from the starting value.
            this.PatientFetcherProcId = -1;
            this.FollowUp = new List<DTO_NTSPElement>();
            this.EEGType = new List<DTO_NTSPElement>();
            this.Contact = new List<DTO_NTSPElement>();
            this.ServiceTitleMapping = new List<DTO_NTSPElement>();
            this.ConsultantTypes = new List<DTO_NTSPElement>();
            this.ASDGiven = new List<DTO_NTSPElement>();
            this.ConsultServiceMetadataId = -1;
            this.FacilityFetcherProcId = -1;
            this.SymptomServiceMapping=new List<DTO_NTSPElement>();
            this.MRSStatus = new List<DTO_NTSPElement>();
            this.CallAttempts = new List<DTO_NTSPElement>();
            this.Impacts = new List<DTO_NTSPElement>();
            this.TypeOfIssue =new List<DTO_NTSPElement>();
            this.IssueStatus = new List<DTO_NTSPElement>();
        }
        #endregion

        public List<DTO_NTSPElement> Outcome { get; set; }
        public List<DTO_NTSPElement> ConsultServices { get; set; }

        public List<DTO_NTSPElement> Diagnosis { get; set; }
        public List<DTO_NTSPElement> Thrombolytic { get; set; }
        public List<DTO_NTSPElement> Difficulties { get; set; }
        public List<DTO_NTSPElement> ConsultTypes { get; set; }
        public List<DTO_NTSPElement> PatientLocations { get; set; }
        public List<DTO_NTSPElement> Facilities { get; set; }
        public List<DTO_NTSPElement> Sex { get; set; }
        public List<DTO_NTSPElement> Consultants { get; set; }
        public List<DTO_NTSPElement> Symptoms { get; set; }
        public List<DTO_NTSPElement> CallerPosition { get; set; }
        public List<DTO_NTSPElement> HandOffCriteria { get; set; }
        public int PatientFetcherProcId { get; set; }
        public int FacilityFetcherProcId { get; set; }
        public List<DTO_NTSPElement> FollowUp { get; set; }
        public List<DTO_NTSPElement> EEGType { get; set; }
        public List<DTO_NTSPElement> Contact { get; set; }
        public List<DTO_NTSPElement> ServiceTitleMapping { get; set; }
        public List<DTO_NTSPElement> ConsultantTypes { get; set; }
        public List<DTO_NTSPElement> ASDGiven { get; set; }
        public List<DTO_NTSPElement> Consultants24Hr { get; set; }
        public int ConsultServiceMetadataId { get; set; }
        public List<DTO_NTSPElement> SymptomServiceMapping { get; set; }
        public List<DTO_NTSPElement> Impacts { get; set; }
        public List<DTO_NTSPElement> TypeOfIssue { get; set; }
        public List<DTO_NTSPElement> IssueStatus { get; set; }
        public List<DTO_NTSPElement> MRSStatus { get; set; }
        public List<DTO_NTSPElement> CallAttempts { get; set; }
    }

    /// <summary>
    /// Takes submitted form data as key-value items plus the chosen symptoms as a list of ints;
    /// both start empty.
    /// </summary>
    public class ApiDTO_NTSPformKV : ApiDTO
    {
        #region Constructors
        public ApiDTO_NTSPformKV() : base()
        {
            this.FormData = new List<KeyValueItem>();
            this.Symptoms = new List<int>();
        }
        #endregion
        /// <summary>
        /// List keeps the submitted items in the order added; symptoms travel separately as ints,
        /// not as form items.
        /// </summary>
        public List<KeyValueItem> FormData { get; set; }
        public List<int> Symptoms { get; set; }
    }


    /// <summary>
    /// One comment on a case: Id and PostedByUserId start at -1, the strings start empty and
    /// ExamCompleted starts false.
    /// </summary>
    public class ApiDTO_CaseComments : ApiDTO
    {
        #region Constructors
        public ApiDTO_CaseComments() : base()
        {
            this.Id = -1;
            this.CaseId = string.Empty;
            // new DateTime() equals DateTime.MinValue, so a fresh comment's creation time sorts
            // before any real one.
            this.ts_CreationDateTime = new DateTime();
            this.PostedByUserId = -1;
            this.PosterByUserFullName = string.Empty;
            this.tzCode = string.Empty;
            this.NoteType = string.Empty;
            this.ExamCompleted = false;
        }
        #endregion
        public int Id { get; set; }
        public string CaseId { get; set; }
        public DateTime ts_CreationDateTime { get; set; }

        public int PostedByUserId { get; set; }
        public string PosterByUserFullName { get; set; }
        public string Note { get; set; }

        public string tzCode { get; set; }
        public string NoteType { get; set; }

        public bool ExamCompleted { get; set; }
    }

    /// <summary>
    /// Does not derive from ApiDTO, unlike the other types here, so it carries none of that base
    /// type's members. It groups a case's ids, two foreign-key ints and its provider notes.
    /// </summary>
    public class ApiDTO_NTSPCase
    {

        public int _Id { get; set; }
        public string CaseId { get; set; }
        public string ParentCaseId { get; set; }
        public string MergedIntoCaseId { get; set; }

        public int fk_ConsultService { get; set; }
        public int fk_FollowUp { get; set; }
        public List<ApiDTO_CaseComments> ProviderCaseNotes { get; set; }
        public ApiDTO_NTSPCase()
        {

            // Only the notes list is set here; the ints start at 0 and the strings start null.
            ProviderCaseNotes = new List<ApiDTO_CaseComments>();
        }
    }

    /// <summary>
    /// Names the case and the parent case to link; both ids start empty.
    /// </summary>
    public class ApiDTO_LinkCaseRequest : ApiDTO
    {
        public string CaseId { get; set; }

        public string ParentCaseId { get; set; }


        public ApiDTO_LinkCaseRequest() : base()
        {
            this.CaseId = string.Empty;
            this.ParentCaseId = string.Empty;
        }
    }


    /// <summary>
    /// Reports a link result: Success starts false and Message empty, so a response that is never
    /// filled in reads as a failure with no message.
    /// </summary>
    public class ApiDTO_LinkCaseResponse : ApiDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        public string CaseId { get; set; }
        public string ParentCaseId { get; set; }


        public ApiDTO_LinkCaseResponse() : base()
        {
            Success = false;
            Message = string.Empty;
            this.CaseId = string.Empty;
            this.ParentCaseId = string.Empty;

        }
    }
    

    /// <summary>
    /// Names the source and target cases of a merge; both start empty.
    /// </summary>
    public class ApiDTO_MergeCaseRequest : ApiDTO
    {

        public string SourceCaseId { get; set; }
        public string TargetCaseId { get; set; }

        public ApiDTO_MergeCaseRequest() : base()
        {
            this.SourceCaseId = string.Empty;
            this.TargetCaseId = string.Empty;
        }
    }

    /// <summary>
    /// Besides success and a message, it echoes the source and target ids and carries
    /// MergedIntoCaseId, all empty until set.
    /// </summary>
    public class ApiDTO_MergeCaseResponse : ApiDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string SourceCaseId { get; set; }
        public string TargetCaseId { get; set; }
        public string MergedIntoCaseId { get; set; }


        public ApiDTO_MergeCaseResponse() : base()
        {
            Success = false;
            Message = string.Empty;
            this.SourceCaseId = string.Empty;
            this.TargetCaseId = string.Empty;
            this.MergedIntoCaseId = string.Empty;
        }

    }
}
