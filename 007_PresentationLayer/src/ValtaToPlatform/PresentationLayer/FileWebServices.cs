/*
 * Accepts an uploaded file for a customer's listener and writes its bytes to disk. UploadFile
 * checks that the request fields are filled in and asks CustomerBL to validate the customer and
 * listener guids. It then loads the listener through ListenerBL and writes the file into a
 * "downloader\data" folder under the first listener program's download path. The result goes back
 * in UploadFileResponse: StatusCode 1 means the file was written; otherwise StatusCode stays 0 and
 * StatusMessage gives the reason.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer
{
    public class FileWebServices : IFileWebServices
    {
        /// <summary>
        /// Each early return leaves StatusCode at 0 with an [Error] message. Any exception thrown
        /// inside the try, such as from parsing or file I/O, is passed to ErrorHandler, and its
        /// Message becomes the StatusMessage.
        /// </summary>
        public UploadFileResponse UploadFile(UploadFileRequest request)
        {
            var response = new UploadFileResponse();

            try
            {
                if (string.IsNullOrEmpty(request.FileName))
                {
                    response.StatusMessage = "[Error] File name cannot be empty.";
                    return response;
                }

                if (string.IsNullOrEmpty(request.CustomerGuid))
                {
                    response.StatusMessage = "[Error] Customer guid cannot be empty.";
                    return response;
                }

                if (string.IsNullOrEmpty(request.ListenerGuid))
                {
                    response.StatusMessage = "[Error] Listener guid cannot be empty.";
                    return response;
                }

                if (string.IsNullOrEmpty(request.FileName))
                {
                    response.StatusMessage = "[Error] File name cannot be empty.";
                    return response;
                }

                if (request.FileInBytes.Length == 0)
                {
                    response.StatusMessage = "[Error] File contents cannot be empty.";
                    return response;
                }

                DTO_ValidateClientGuids dtoValidateClientGuids = new DTO_ValidateClientGuids();

                dtoValidateClientGuids.CustomerGuid = request.CustomerGuid;
                dtoValidateClientGuids.ListenerGuid = request.ListenerGuid;

                // A null result means validation failed. Otherwise the ListenerGuid from the
                // returned DTO, not from the request, is used below.
                dtoValidateClientGuids = CustomerBL.ValidateClientGuids(dtoValidateClientGuids);

                if (dtoValidateClientGuids != null)
                {
                    // The validated ListenerGuid is parsed as an integer listener id. A
                    // non-numeric value throws FormatException, which ends up in the catch block.
                    DTO_DataLoadListener dataLoadListener = ListenerBL.GetListener(int.Parse(dtoValidateClientGuids.ListenerGuid));

                    if (dataLoadListener != null)
                    {
                        if (dataLoadListener.ListenerProgramList.Count > 0)
                        {
                            // Only the first program in the list supplies the folder. For a
                            // download path of D:\load, the target directory is
                            // D:\load\downloader\data.
                            var uploadPath = Path.Combine(dataLoadListener.ListenerProgramList[0].LoadFileDownloadPath, @"downloader\data");

                            using (var ms = new MemoryStream(request.FileInBytes))
                            {
                                // Path.GetFileName keeps only the last segment of the supplied
                                // name, so "in/batch/a.csv" is written as a.csv. FileMode.Create
                                // replaces any existing file with that name.
                                using (FileStream stream = new FileStream(Path.Combine(uploadPath, Path.GetFileName(request.FileName)), FileMode.Create, FileAccess.ReadWrite))
                                {
                                    ms.WriteTo(stream);
                                    // Set only after WriteTo finishes without throwing, so 1 means
                                    // the file is on disk.
                                    response.StatusCode = 1;
                                }
                            }
                        }
                        else
                        {
                            response.StatusMessage = "[Error] Getting listener program failed.";
                        }
                    }
                    else
                    {
                        response.StatusMessage = "[Error] Getting listener failed.";
                    }
                }
                else
                {
                    response.StatusMessage = "[Error] Validating client guids failed.";
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "-fileupload-", "", "");
                response.StatusMessage = ex.Message;
            }

            return response;
        }
    }

    [DataContract]
    public class UploadFileRequest
    {
        [DataMember]
        public string CustomerGuid { get; set; }

        [DataMember]
        public string ListenerGuid { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public byte[] FileInBytes { get; set; }

        /// <summary>
        /// When the request is constructed in code, the string fields start empty rather than null,
        /// so the IsNullOrEmpty checks treat an omitted field as missing.
        /// </summary>
        public UploadFileRequest()
        {
            CustomerGuid = string.Empty;
            ListenerGuid = string.Empty;
            FileName = string.Empty;
            FileInBytes = null;
        }
    }

    [DataContract]
    public class UploadFileResponse
    {
        [DataMember]
        public int StatusCode { get; set; }

        [DataMember]
        public string StatusMessage { get; set; }

        /// <summary>
        /// StatusCode 0 is the not-written state, which UploadFile changes to 1 only after a
        /// successful write.
        /// </summary>
        public UploadFileResponse()
        {
            StatusCode = 0;
            StatusMessage = string.Empty;
        }
    }
}
