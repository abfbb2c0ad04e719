using System;
using System.Collections.Generic;
using ValtaTo.CommonPlatform;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One entry of the activity log: who did what, from where, and how long the call took.
    /// </summary>
    public class DTO_ActivityAudit
    {
        public List<string> Id { get; set; }
        public int UserId { get; set; }
        public ActivityType ActivityType { get; set; }
        public string ActivityMessage { get; set; }
        public DateTime AuditedOn { get; set; } = DateTime.Now;
        public bool Available { get; set; } = true;
        public string IPAddress { get; set; }
        public string SessionId { get; set; }
        public string DeploymentVersion { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public double ApiActiveTime { get; set; }

        public DTO_ActivityAudit()
        {
        }

        public DTO_ActivityAudit(string ipAddress)
        {
            IPAddress = ipAddress;
        }
    }
}
