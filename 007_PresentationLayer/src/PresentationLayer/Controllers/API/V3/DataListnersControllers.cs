/*
 * Lists the data-load listeners visible to the logged-in user and the files uploaded to one
 * listener, and answers OPTIONS on both routes with shared headers. Business results are mapped to
 * API wrapper types. An empty listener set, a null upload response or zero upload rows gives an
 * empty response instead of an error, while a failed listener query throws.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.PresentationLayer.Controllers.API.V3
{
    [ApiController]
    [Route("API/v3/DataListners")]
    public class DataListnersControllers : ControllerBase
    {
        /// <summary>
        /// Answers OPTIONS on the base route with OptionsHeaderProvider headers and no body.
        /// </summary>
        [HttpOptions]
        [Route("")]
        public IActionResult GetDataSourcesOptions()
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider
                .addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [HttpGet]
        [Route("")]
        [RequiresAuthentication]
        public List<DataSourcesAPI_datalisteners> GetDataSources()
        {
            var currentUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            // CustomerBL reports success through Status.OperationStatus; any status other than
            // SUCCESS raises ERROR LISTING DATA SOURCES with its hint from ListenerBL.
            Response_GetListeners gl = CustomerBL.GetListeners(currentUser);
            if (gl.Status.OperationStatus == MessageStatus.StatusType.SUCCESS)
            {
                List<DTO_DataLoadListener> dl = gl.ListenerInfoList;
                // With no listeners, the client gets an empty list instead of an error.
                if (dl.Count > 0)
                {
                    // Each listener DTO is wrapped by the DataSourcesAPI_datalisteners
                    // constructor.
                    return dl.Select(x => new DataSourcesAPI_datalisteners(x)).ToList();
                }
                else return new List<DataSourcesAPI_datalisteners>();
            }
            else
            {
                throw new FoundationsException("ERROR LISTING DATA SOURCES", ListenerBL.Validation_err_message_hints["ERROR LISTING DATA SOURCES"]);
            }
        }


        /// <summary>
        /// OPTIONS for the upload listing route, with the same header-only reply as the base route.
        /// </summary>
        [HttpOptions]
        [Route("ViewUploads/{listenerId}")]
        public IActionResult GetUploadedFilesOptions(int listenerId)
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider
                .addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [HttpGet]
        [Route("ViewUploads/{listenerId}")]
        [RequiresAuthentication]
        public ViewUploadsAPI_ViewUploadedFiles GetUploadedFiles(int listenerId)
        {
            var currentUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            DTO_ViewUploadedFiles files = new DTO_ViewUploadedFiles();
            Response_GetUploadedFiles response = ListenerBL.GetUploadedFiles(listenerId, currentUser);

            if (response != null)
            {
              // fileCount comes from the row count of the UploadedFiles data set, while
              // FileDetails is built from DTOListUploadedFiles; a count of 0 skips both and falls
              // through to the empty return.
              int rowcount = Helper.GetDataSetRowCount(response.UploadedFiles);
                if (rowcount > 0)
                {
                    files.fileCount = rowcount;
                    // Each uploaded file is copied field by field into a new
                    // DTO_UploadedFileDetails.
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

            }
            // Create an empty object to avoid caught exception on deserializing in Client side
            return new ViewUploadsAPI_ViewUploadedFiles(files);
        }





    }
}
