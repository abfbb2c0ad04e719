/*
 * Converts a data listener record into its API form, mapping each listener program and the last
 * load process into their API types.
 */
using System.Data;

namespace ValtaTo.DataTransferObjects;

public class DataSourcesAPI_datalisteners : ValtaTo.CommonPlatform.ApiDTO
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Guid { get; set; }
    public bool Available { get; set; }
    public string Type { get; set; }
    public List<DataSourcesAPI_DataLoadListenerProgram> ListenerProgramList { get; set; }
    public DataSourcesAPI_DataLoadProcess LastDataLoadProcess { get; set; }

    /// <summary>
    /// Available goes through Helper.ConvertToBool; a null ListenerProgramList makes Select throw
    /// ArgumentNullException, and a null LastDataLoadProcess throws NullReferenceException inside
    /// the DataSourcesAPI_DataLoadProcess constructor.
    /// </summary>
    public DataSourcesAPI_datalisteners(DTO_DataLoadListener datalistener)
    {
        Id = datalistener.Id;
        Name = datalistener.Name;
        Guid = datalistener.Guid;
        Available = ValtaTo.Utilities.Helper.ConvertToBool(datalistener.Available);
        Type = datalistener.Type;
        ListenerProgramList = datalistener.ListenerProgramList.Select(x => new DataSourcesAPI_DataLoadListenerProgram(x)).ToList();
        LastDataLoadProcess = new DataSourcesAPI_DataLoadProcess(datalistener.LastDataLoadProcess);

    }

    /// <summary>
    /// Id starts at 0 here, and the nested list and process start as empty objects rather than
    /// null.
    /// </summary>
    public DataSourcesAPI_datalisteners()
    {
        Id = 0;
        Name = string.Empty;
        Guid = string.Empty;
        Available = false;
        Type = string.Empty;
        ListenerProgramList = new List<DataSourcesAPI_DataLoadListenerProgram>();
        LastDataLoadProcess = new DataSourcesAPI_DataLoadProcess();
    }
}
