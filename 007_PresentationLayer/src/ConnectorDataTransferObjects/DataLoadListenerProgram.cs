/*
 * Copies a DataSourcesAPI_DataLoadListenerProgram into an ApiDTO-derived form, so the same
 * listener program fields gain the base link map, warning and message list.
 */
namespace ValtaTo.DataTransferObjects;

public class DataLoadListenerProgram: ValtaTo.CommonPlatform.ApiDTO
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
    /// Every field is copied as is; Available and IsDefault stay strings, unlike
    /// DataSourcesAPI_datalisteners, which converts its Available to bool. A null argument throws
    /// NullReferenceException.
    /// </summary>
    public DataLoadListenerProgram(DataSourcesAPI_DataLoadListenerProgram loadprogram)
    {
        Id =  loadprogram.Id;
        ListenerId = loadprogram.ListenerId;
        Guid = loadprogram.Guid;
        Available = loadprogram.Available;
        IsDefault = loadprogram.IsDefault;
        LoadFileSourcePath = loadprogram.LoadFileSourcePath;
        LoadFileProcessPath = loadprogram.LoadFileProcessPath;
        LoadLogFileSourcePath = loadprogram.LoadLogFileSourcePath;
        LoadFileDownloadPath = loadprogram.LoadFileDownloadPath;
        LoadFileBasePath = loadprogram.LoadFileBasePath;

    }


}
