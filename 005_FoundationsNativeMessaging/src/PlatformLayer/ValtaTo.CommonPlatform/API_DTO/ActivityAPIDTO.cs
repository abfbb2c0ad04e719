/*
 * Data carriers for activity records. ActivityAPIDTO_ActivityDetails starts with empty strings,
 * the current local time, ActivityType.Unknown and zero active time; its source overload also
 * stores the argument as IPAddress. FormActivityAPIDTO_FormActivity starts both of its fields at
 * -1.
 */
using System;
using System.Collections.Generic;

namespace ValtaTo.CommonPlatform
{
    public class ActivityAPIDTO_ActivityDetails : ApiDTO
    {
        public List<String> Id { get; set; }
        public String SessionId { get; set; }
        public String IPAddress { get; set; }
        public String Longitude { get; set; }
        public String Latitude { get; set; }
        public DateTime AuditedOn { get; set; }
        public ActivityType ActivityType { get; set; }
        public String ActivityMessage { get; set; }
        public Double ApiActiveTime { get; set; }
        public String DeploymentVersion { get; set; }
        /// <summary>
        /// Neither constructor sets this, so it starts at 0.
        /// </summary>
        public int UserId { get; set; }
        public bool Available { get; set; }
        public ActivityAPIDTO_ActivityDetails()
        {
            // Id starts as null rather than an empty list.
            Id = null;
            SessionId = String.Empty;
            Longitude = String.Empty;
            Latitude = String.Empty;
            AuditedOn = System.DateTime.Now;
            ActivityType = ActivityType.Unknown;
            ActivityMessage = String.Empty;
            DeploymentVersion = String.Empty;
            ApiActiveTime = 0;
        }
        /// <summary>
        /// The parameterless constructor leaves IPAddress null; this overload is the only one that
        /// fills it.
        /// </summary>
        public ActivityAPIDTO_ActivityDetails(String source)
        {
            Id = null;
            SessionId = String.Empty;
            Longitude = String.Empty;
            Latitude = String.Empty;
            IPAddress = source;
            AuditedOn = System.DateTime.Now;
            ActivityType = ActivityType.Unknown;
            ActivityMessage = String.Empty;
            DeploymentVersion = String.Empty;
            ApiActiveTime = 0;
        }
    }

    public class FormActivityAPIDTO_FormActivity
    {
        public int FormType { get; set; }
        public int OrderId { get; set; }
        public FormActivityAPIDTO_FormActivity()
        {
            FormType = -1;
            OrderId = -1;
        }
    }
}
