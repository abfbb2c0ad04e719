/*
 * Delete request naming a listener and an uploaded file, built empty for binding or copied from
 * DTO_DeleteUploadedFiles.
 */
using ValtaTo.PresentationLayer;

namespace ValtaTo.DataTransferObjects
{
    public class DeleteUploadedFilesApi_Delete : ApiDTO_Bool
    {
        public int ListenerId { get; set; }
        public int UploadFileId { get; set; }

        /// <summary>
        /// ListenerId and UploadFileId stay 0 here.
        /// </summary>
        public DeleteUploadedFilesApi_Delete() { }
        public DeleteUploadedFilesApi_Delete (DTO_DeleteUploadedFiles deleteUploadedFiles)
        {
          ListenerId = deleteUploadedFiles.ListenerId;
          UploadFileId = deleteUploadedFiles.UploadFileId;
        }
    }

    
}
