using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_NTSPUI_ElementList
    {
        public List<DTO_NTSPElement> ASDGiven { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> CallAttempts { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> CallerPosition { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Consultants { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Consultants24Hr { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> ConsultantTypes { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> ConsultServices { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Contact { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Diagnosis { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> EEGType { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Facilities { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> FollowUp { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> HandOffCriteria { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Impacts { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> IssueStatus { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> MRSStatus { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Outcome { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> PatientLocations { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> ServiceTitleMapping { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Sex { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Symptoms { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> SymptomServiceMapping { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> Thrombolytic { get; set; } = new List<DTO_NTSPElement>();
        public List<DTO_NTSPElement> TypeOfIssue { get; set; } = new List<DTO_NTSPElement>();
    }
}
