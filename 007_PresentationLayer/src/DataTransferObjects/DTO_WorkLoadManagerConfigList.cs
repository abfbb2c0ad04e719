using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_WorkLoadManagerConfigList
    {
        public List<DTO_WlmExam_types> EaxmTypes { get; set; } = new List<DTO_WlmExam_types>();
        public List<DTO_WlmModality> Modalities { get; set; } = new List<DTO_WlmModality>();
        public List<DTO_WlmPriorities> Priorities { get; set; } = new List<DTO_WlmPriorities>();
        public List<DTO_WlmRequestType> RequestTypes { get; set; } = new List<DTO_WlmRequestType>();
        public List<DTO_WlmStatus> StatusList { get; set; } = new List<DTO_WlmStatus>();
    }
}
