/*
 * ApiDTO-derived copy of DataSourcesAPI_DataLoadProcess, adding the base link map, warning and
 * messages to the same load process fields.
 */
namespace ValtaTo.DataTransferObjects;
public class DataLoadProcess : ValtaTo.CommonPlatform.ApiDTO
{
    public int Id { get; set; }
    public int ListenerId { get; set; }
    public long LoadNumber { get; set; }
    public DateTime? StartedOn { get; set; }
    public DateTime? EndedOn { get; set; }
    public string Status { get; set; }
    public string Message { get; set; }

    

    /// <summary>
    /// StartedOn and EndedOn are copied with any null kept; a null argument throws
    /// NullReferenceException.
    /// </summary>
    public DataLoadProcess(DataSourcesAPI_DataLoadProcess loadProcess)
    {
        Id = loadProcess.Id;
        ListenerId = loadProcess.ListenerId;
        LoadNumber = loadProcess.LoadNumber;
        StartedOn = loadProcess.StartedOn;
        EndedOn = loadProcess.EndedOn;
        Status = loadProcess.Status;
        Message = loadProcess.Message;

    }
}
