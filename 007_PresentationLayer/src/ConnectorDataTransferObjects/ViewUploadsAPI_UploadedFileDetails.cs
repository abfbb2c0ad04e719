/*
 * One uploaded file's process and upload details in API form, with its times held as strings
 * copied from DTO_UploadedFileDetails.
 */
namespace ValtaTo.DataTransferObjects
{
    public class ViewUploadsAPI_UploadedFileDetails: ValtaTo.CommonPlatform.ApiDTO
    {
        public int ProcessId { get; set; }
        public int FileNumber { get; set; }
        public string StartedOn { get; set; }
        public string EndedOn { get; set; }
        public string Status { get; set; }
        public int UploadFileId { get; set; }
        public int UserId { get; set; }

        public string UploadedOn { get; set; }

        public string OriginalFileName { get; set; }

        public string LoadFileName { get; set; }
        public string UploadedByUser { get; set; }

        /// <summary>
        /// Leaves every string null and every number 0.
        /// </summary>
        public ViewUploadsAPI_UploadedFileDetails() { }
        /// <summary>
        /// Called once per file by ViewUploadsAPI_ViewUploadedFiles; copies the date strings
        /// without parsing or reformatting them, and a null argument throws NullReferenceException.
        /// </summary>
        public ViewUploadsAPI_UploadedFileDetails(DTO_UploadedFileDetails uploadedfilesdeatils)
        {

            ProcessId = uploadedfilesdeatils.ProcessId;
            FileNumber = uploadedfilesdeatils.FileNumber;
            StartedOn = uploadedfilesdeatils.StartedOn;
            EndedOn = uploadedfilesdeatils.EndedOn;
            Status = uploadedfilesdeatils.Status;
            UploadFileId = uploadedfilesdeatils.UploadFileId;
            UserId = uploadedfilesdeatils.UserId;
            UploadedOn = uploadedfilesdeatils.UploadedOn;
            OriginalFileName = uploadedfilesdeatils.OriginalFileName;
            LoadFileName = uploadedfilesdeatils.LoadFileName;
            UploadedByUser = uploadedfilesdeatils.UploadedByUser;

        }
    }
}
