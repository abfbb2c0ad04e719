using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_BusinessParameter
    {
        public string _DataType { get; set; }
        public int _Scope { get; set; }
        public string BPValue { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedOn { get; set; }
        public HLDataType DataType { get; set; }
        public string DepartmentName { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public int? ForDepartmentId { get; set; }
        public int? ForUserId { get; set; }
        public string Guid { get; set; }
        public int Id { get; set; }
        public bool IsSecured { get; set; }
        public string LastName { get; set; }
        public string LastUpdatedOn { get; set; }
        public string Name { get; set; }
        public BusinessParameterScope Scope { get; set; }
        public string ScopeName { get; set; }
        public int SourceId { get; set; }
        public string SourceName { get; set; }
        public int UsedIn { get; set; }
        public string UserFullName { get; set; }
        public DateTime? ValidUntil { get; set; }
        public string ValidUntilString { get; set; }
    }
}
