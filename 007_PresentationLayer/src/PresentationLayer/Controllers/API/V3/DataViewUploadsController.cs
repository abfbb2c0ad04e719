/*
 * Serves the uploaded-file list for one listener under API/v3/ViewUploads, with an OPTIONS handler
 * on the same route. Unlike the ViewUploads route in DataListnersControllers, a null response or
 * zero rows here throws instead of returning an empty result.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValtaTo.PresentationLayer.Controllers.API.V3
{
    [Route("API/v3/ViewUploads")]
    public class DataViewUploadsController : ControllerBase
    {
        [HttpOptions]
        [Route("{listenerId}")]
        public IActionResult GetUploadedFilesOptions(int listenerId)
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider
                .addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [HttpGet]
        [Route("{listenerId}")]
        [RequiresAuthentication]
        public ViewUploadsAPI_ViewUploadedFiles GetUploadedFiles(int listenerId)
        {
            // The user is read through ControllerHelperUtils.getUserFromRequest instead of
            // ControllerHelper.GetLoggedInUser and is passed on to ListenerBL.GetUploadedFiles.
            var currentUser = ControllerHelperUtils.getUserFromRequest(Request);
            DTO_ViewUploadedFiles files = new DTO_ViewUploadedFiles();
            Response_GetUploadedFiles response = ListenerBL.GetUploadedFiles(listenerId, currentUser);
            // A null response counts as 0 rows, so it takes the same error path as an empty data
            // set.
            int rowcount = response != null ? Helper.GetDataSetRowCount(response.UploadedFiles) : 0;
            if (rowcount > 0)
            {


                if (response != null)
                {
                    // fileCount is the data set row count, while the details below come from
                    // DTOListUploadedFiles.
                    files.fileCount = rowcount;
                    files.FileDetails = response.DTOListUploadedFiles.Select(x => new DTO_UploadedFileDetails()
                    {
                        ProcessId = x.ProcessId,
                        FileNumber = x.FileNumber,
                        StartedOn = x.StartedOn,
                        EndedOn = x.EndedOn,
                        Status = x.Status,
                        UploadFileId = x.UploadFileId,
                        UserId = x.UserId,
                        UploadedOn = x.UploadedOn,
                        OriginalFileName = x.OriginalFileName,
                        LoadFileName = x.LoadFileName,
                        UploadedByUser = x.UploadedByUser

                    }).ToList();
                    ViewUploadsAPI_ViewUploadedFiles vuf = new ViewUploadsAPI_ViewUploadedFiles(files);
                    return vuf;

                }
                else
                {

                    throw new FoundationsException("No files found, Try again later.",
                        ListenerBL.Validation_err_message_hints["ERROR LISTING DATA SOURCES"]);
                }
            }
            else
            {
                // Zero rows throws "No files found, Try again later." with the hint stored under
                // the ERROR LISTING DATA SOURCES key, although the message text differs from that
                // key.
                throw new FoundationsException("No files found, Try again later.",
                        ListenerBL.Validation_err_message_hints["ERROR LISTING DATA SOURCES"]);
            }
        }



    }
}
