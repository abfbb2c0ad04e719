/*
 * Receives error reports and log file uploads from authenticated clients. Reported exceptions go
 * to ErrorHandler, tagged with the source and the logged-in user's name, and their message goes to
 * TracerHelper. Uploaded log files are read into memory and named after the logged-in user's Id.
 * Any stored object with that name is deleted, and then the file is stored through AbstractionBL.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using ValtaTo.BusinessLayer;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/ClientSideExceptions")]
    public class ClientSideExceptionController : ControllerBase
    {
        private IWebHostEnvironment _webHostEnvironment;

        public ClientSideExceptionController(IWebHostEnvironment webHostEnvironment)
        {
            _webHostEnvironment = webHostEnvironment;
        }

        [HttpPost]
        [Route("")]
        [RequiresAuthentication()]
        public ApiDTO_String TrackClientSideExceptions(ApiDTO_ExceptionTrack expTracker)
        {
            DTO_User loggedinUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            // The context text joins the client-supplied source with the caller's FullName.
            ErrorHandler.AppHandleError(expTracker.exception, $"From API- Source: {expTracker.source} for User {loggedinUser.FullName}", "", "");

            TracerHelper.Error(expTracker.exception.Message, "Platform");
            return new ApiDTO_String { Value = "Logged Exception" };
        }

        [HttpPost]
        [Route("UploadLogs")]
        [Route("ClientsideLogs")]
        [RequiresAuthentication()]
        public ApiDTO_String UploadLogs([FromForm] UploadedClientsideLogFile logFile)
        {
            try
            {
                // Double quotes are stripped from the client file name before it becomes part of
                // the stored name.
                string filename = logFile.file.FileName.Replace("\"", "");

                using (Stream stream = logFile.file.OpenReadStream())
                {
                    // The whole upload is buffered in memory so its Length can be recorded as
                    // originalFileSize.
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);

                    // For example, user Id 42 uploading "app.log" gives "42-app.log", so one
                    // user's uploads that share a file name map to one key.
                    string name = $"{ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request).Id}-{filename}";

                    DTO_ObjectStorageAbstraction objectStore = new DTO_ObjectStorageAbstraction
                    {
                        functionalmodule = Helper.FunctionalModule.ClientsideLogs,
                        ms = ms,
                        filename = name,
                        encrypt = false,
                        originalFileSize = ms.Length,
                        fromFile = name
                    };

                    // Deleting by the same name first means a re-upload replaces the earlier
                    // stored log instead of adding a second one.
                    AbstractionBL.DeleteObjectBySourceFilename(name);

                    objectStore = AbstractionBL.CreateObject(objectStore);
                }
                // The reply echoes the raw file name, quotes included, not the stripped one.
                return new ApiDTO_String { Value = $"file {logFile.file.FileName} uploaded succesfully." };
            }
            catch (Exception ex)
            {
                // Any failure during upload is returned as a 500, with the original message and
                // inner exception kept.
                throw new FoundationsException(HttpStatusCode.InternalServerError, ex.Message, "Foundations Admin has been notified", ex);
            }
            
        }
    }

    public class UploadedClientsideLogFile
    {
        public string userId { get; set; }
        public IFormFile file { get; set; }
    }
}
