/*
 * Upload request payload whose text fields start empty and whose file bytes start as an empty
 * array rather than null.
 */
namespace ValtaTo.DataTransferObjects
{
    public class ApiDTO_UploadFileDetails : ValtaTo.CommonPlatform.ApiDTO
    {
        public string CustomerGuid { get; set; }
        public string ListenerGuid { get; set; }
        public string FileName { get; set; }
        public byte[] FileInBytes { get; set; }
        public string StatusMessage { get; set; }
        public int StatusCode { get; set; }
        public string token { get; set; }
        public string secretkey { get; set; }
        /// <summary>
        /// Status defaults to the message "success" with code 1, so an instance reports success
        /// until a handler changes them.
        /// </summary>
        public ApiDTO_UploadFileDetails()
        {
            CustomerGuid= string.Empty;
            ListenerGuid = string.Empty;
            FileName = string.Empty;
            FileInBytes = new byte[0];
            StatusMessage = "success";
            StatusCode = 1;
            token = string.Empty;
            secretkey = string.Empty;
        }
    }
}
