/*
 * Load process record used inside DataSourcesAPI_datalisteners and copied onward by
 * DataLoadProcess; it does not inherit ApiDTO.
 */
namespace ValtaTo.DataTransferObjects;
public class DataSourcesAPI_DataLoadProcess
{
    public int Id { get; set; }
    public int ListenerId { get; set; }
    public long LoadNumber { get; set; }
    public DateTime? StartedOn { get; set; }
    public DateTime? EndedOn { get; set; }
    public string Status { get; set; }
    public string Message { get; set; }

    /// <summary>
    /// Ids and LoadNumber start at -1, both times at null and both texts empty.
    /// </summary>
    public DataSourcesAPI_DataLoadProcess()
    {
        Id = -1;
        ListenerId = -1;
        LoadNumber = -1;
        StartedOn = null;
        EndedOn = null;
        Status = string.Empty;
        Message = string.Empty;
    }

    /// <summary>
    /// Dereferences process at once, so a null argument throws NullReferenceException.
    /// </summary>
    public DataSourcesAPI_DataLoadProcess(DTO_DataLoadProcess process)
    {
        Id = process.Id;
        ListenerId = process.ListenerId;
        LoadNumber = process.LoadNumber;
        StartedOn = process.StartedOn;
        EndedOn = process.EndedOn;
        Status = process.Status;
        Message = process.Message;
    }


}
