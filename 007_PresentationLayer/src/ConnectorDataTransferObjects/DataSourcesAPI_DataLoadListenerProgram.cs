/*
 * Carries a listener program's ids, flags and file paths between DTO_DataLoadListenerProgram and
 * the API types; it does not inherit ApiDTO, so it has no links, warning or messages of its own.
 */
namespace ValtaTo.DataTransferObjects;
public class DataSourcesAPI_DataLoadListenerProgram
{
    public int Id { get; set; }
    public int ListenerId { get; set; }
    public string Guid { get; set; }
    public string Available { get; set; }
    public string IsDefault { get; set; }
    public string LoadFileSourcePath { get; set; }
    public string LoadFileProcessPath { get; set; }
    public string LoadLogFileSourcePath { get; set; }
    public string LoadFileDownloadPath { get; set; }
    public string LoadFileBasePath { get; set; }
    /// <summary>
    /// Defaults describe an empty program: both ids -1, both flags "N" and every path empty.
    /// </summary>
    public DataSourcesAPI_DataLoadListenerProgram()
    {
        Id = -1;
        ListenerId = -1;
        Guid = string.Empty;
        Available = "N";
        IsDefault = "N";
        LoadFileSourcePath = string.Empty;
        LoadFileProcessPath = string.Empty;
        LoadLogFileSourcePath = string.Empty;
        LoadFileDownloadPath = string.Empty;
        LoadFileBasePath = string.Empty;
    }

    /// <summary>
    /// Straight field copy from the DTO, called by DataSourcesAPI_datalisteners for each listener
    /// program; a null argument throws NullReferenceException.
    /// </summary>
    public DataSourcesAPI_DataLoadListenerProgram(DTO_DataLoadListenerProgram DL_Program)
    {
        Id = DL_Program.Id;
        ListenerId = DL_Program.ListenerId;
        Guid = DL_Program.Guid;
        Available = DL_Program.Available;
        IsDefault = DL_Program.IsDefault;
        LoadFileSourcePath = DL_Program.LoadFileSourcePath;
        LoadFileProcessPath = DL_Program.LoadFileProcessPath;
        LoadLogFileSourcePath = DL_Program.LoadLogFileSourcePath;
        LoadFileDownloadPath = DL_Program.LoadFileDownloadPath;
        LoadFileBasePath = DL_Program.LoadFileBasePath;
    }


}
