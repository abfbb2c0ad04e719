/*
 * Wraps an uploaded-files listing for the API, converting each file detail record through
 * ViewUploadsAPI_UploadedFileDetails.
 */
namespace ValtaTo.DataTransferObjects
{
    public class ViewUploadsAPI_ViewUploadedFiles: ValtaTo.CommonPlatform.ApiDTO
    {
        public int fileCount { get; set; }
        public List<ViewUploadsAPI_UploadedFileDetails> FileDetails { get; set; }
        /// <summary>
        /// A null FileDetails makes Select throw ArgumentNullException.
        /// </summary>
        public ViewUploadsAPI_ViewUploadedFiles(DTO_ViewUploadedFiles viewuploads)
        {
           
           fileCount = viewuploads.fileCount;
           FileDetails = viewuploads.FileDetails.Select(x => new ViewUploadsAPI_UploadedFileDetails(x)).ToList();
        }

    }
}
