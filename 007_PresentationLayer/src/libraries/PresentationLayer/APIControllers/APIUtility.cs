using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.API.Models
{
    public class Filter
    {
        public int Id { get; set; }
        public Metadata Metadata { get; set; }
        public int DisplayOrder { get; set; }
        public string DisplayText { get; set; }
        public string Value { get; set; }
        public int FilterKey { get; set; }

    }

    public class Login
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class Measure
    {
       public int Id { get; set; }
       public Metadata Metadata { get; set; }
       public int DisplayOrder { get; set; }
       public HLAggregateFunction AggregateFunction { get; set; }



    }

    public class Metadata
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public HLDataType DataType { get; set; }



    }


    public class Register
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class Role
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public int Sequence { get; set; }
    }


	public class RunSummaryUnit
    {
	    public SummaryUnit Config { get; set; }

	    public IEnumerable<SummaryUnitData> Data { get; set; }
    }

    public class SummaryUnit : VisualUnit
    {
	    public IEnumerable<Measure> Measures { get; set; }

	    public IEnumerable<Filter> Filters { get; set; }
    }

    public class SummaryUnitData
    {
	    public int MetadataId { get; set; }

	    public HLDataType DataType { get; set; }

	    public double Value { get; set; }

        public double Target { get; set; }
    }

    public class User
    {
	    public string Guid { get; set; }

	    public string EmailAddress { get; set; }

	    public string FirstName { get; set; }

	    public string LastName { get; set; }

	    public UserStatus Status { get; set; }

	    public Role Role { get; set; }

        public UserType Type { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime? PasswordUpdatedOn { get; set; }

        public DateTime? LastSignInOn { get; set; }

        public DateTime? NotificationVisitedOn { get; set; }
    }

    public class VisualUnit
    {
	    public Guid Guid { get; set; }

	    public string Name { get; set; }

	    public string Description { get; set; }

	    public int RefreshInterval { get; set; }

	    public PrivacyLock PrivacyLock { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime LastUpdatedOn { get; set; }

	    public int CreatedByUserId { get; set; }

	    public int UpdatedByUserId { get; set; }
    }

    public class Workspace
	{
		public string Name { get; set; }

		public Guid Guid { get; set; }
	}

	public class AuthToken
    {
        [Key]
        public string Token { get; set;}
    }
}
