/*
 * Holds two request payloads built on ApiDTO, one for activity details and one for form activity,
 * each with constructors that fill defaults instead of leaving them to the type's zero values.
 */
namespace ValtaTo.CommonPlatform;
public class ActivityAPIDTO_ActivityDetails:ApiDTO
{
    public List<string>? Id { get; set; }
    public string? SessionId { get; set; }
    public string? IPAddress { get; set; }
    public string? Longitude { get; set; }
    public string? Latitude { get; set; }
    public DateTime AuditedOn { get; set; }
    public ActivityType ActivityType { get; set; }
    public string? ActivityMessage { get; set; }
    public double ApiActiveTime { get; set; }
    public string? DeploymentVersion { get; set; }
    public int UserId { get; set; }
    public bool Available { get; set; }
    
    /// <summary>
    /// Leaves IPAddress and Id null, so only the source overload fills an address; AuditedOn takes
    /// local time at construction, and UserId and Available keep 0 and false.
    /// </summary>
    public ActivityAPIDTO_ActivityDetails()
    {
        Id = null;
        SessionId = string.Empty;
        Longitude = string.Empty;
        Latitude = string.Empty;
        AuditedOn = DateTime.Now;
        ActivityType = ActivityType.None;
        ActivityMessage = string.Empty;
        DeploymentVersion = string.Empty;
        ApiActiveTime = 0;
        
    }

    /// <summary>
    /// Same defaults as the parameterless constructor, with the given source stored as IPAddress.
    /// </summary>
    public ActivityAPIDTO_ActivityDetails(string source)
    {
        Id = null;
        SessionId = string.Empty;
        Longitude = string.Empty;
        Latitude = string.Empty;
        IPAddress = source;
        AuditedOn = DateTime.Now;
        ActivityType = ActivityType.None;
        ActivityMessage = string.Empty;
        DeploymentVersion = string.Empty;
        ApiActiveTime = 0;
    }

}


public class FormActivityAPIDTO_FormActivity : ApiDTO
{
   public int FormType { get; set; }
   public int dataObjectId { get; set; }
    /// <summary>
    /// The -1 defaults let a reader tell an instance that was never given values from one set to 0.
    /// </summary>
    public FormActivityAPIDTO_FormActivity()
    {
        FormType = -1;
        dataObjectId = -1;
    }
}
