/*
 * Accepts file uploads by two routes and answers the CORS preflight for the root route.
 * ProcessRequest takes a multipart file from a logged-in user who has the upload feature. It
 * writes the file to the configured temp folder, then asks ListenerBL.UploadFile to handle it,
 * using the listener id from a posted form field. UploadFile takes the file bytes in a JSON body
 * with customer and listener guids and validates them through CustomerBL. It then writes the bytes
 * into the first listener program's download folder. UploadFile reports problems through
 * StatusCode -1 and a message, while ProcessRequest throws exceptions for rejected requests.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValtaTo.PresentationLayer.Controllers.API.V3;

[ApiController]
[Route("API/v3/UploadFile")]
public class UploadFilesController : ControllerBase
{
    [HttpOptions]
    [Route("")]
    public IActionResult ProcessRequestOptions()
    {
        // The OPTIONS preflight is answered with headers only and an empty body.
        OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
        return new EmptyResult();
    }


    [HttpPost]
    [Route("")]
    [RequiresAuthentication]
    public UploadFilesAPIdto_Upload ProcessRequest(IFormFile file)
    {
        int resultSaveImageCode;
        string msg = string.Empty;
        resultSaveImageCode = 0;
        DTO_User user;

        user = ControllerHelper.GetLoggedInUser(Request);
        // An empty upload is rejected with an exception rather than a false result.
        if (file.Length > 0)
        {
            // A caller without the Subscription_CanFileUpload feature gets an exception, and
            // nothing is written to disk.
            if (user.IsFeatureAllowed(HLOperation.Subscription_CanFileUpload))
            {
                // The folder comes from the "TempFolder" app setting, with "c:\\temp" as the
                // default, and is created if it does not exist.
                string _tempFolder = (string)AppSettingBL.GetAppSettingValue("TempFolder", "c:\\temp", false);

                Helper.CreateDirectoriesInPath(_tempFolder);
                // Path.GetFileName drops any directory part of the client's name, so
                // "a/b/scan.pdf" becomes "scan.pdf" and the write stays inside the temp folder.
                string fileName = Path.GetFileName(file.FileName);

                if (string.IsNullOrEmpty(fileName) || file.Length == 0)
                {
                    msg = "No file is selected.";
                }
                else
                {
                    // Convert input file to a tempfolder 
                    string tempConversionPath = Path.Combine(_tempFolder, fileName);
                    // Delete the file if it already exists
                    System.IO.File.Delete(tempConversionPath);
                    // FileMode.Create creates or truncates the file, so two uploads with the same
                    // name share one temp path and the later one replaces the earlier.
                    using (FileStream fs = new FileStream(tempConversionPath, FileMode.Create))
                    {
                        file.CopyTo(fs);
                    }
                    if (file.Length > 0) // Check for empty file
                    {
                        // The listener id is read from the posted "hidden_listener_id" form field
                        // through Helper.ConvertToInt32. The business call receives only this id
                        // and the original name, not the temp path.
                        Request_UploadFile requestUploadFile = new()
                        {
                            ListenerId = Helper.ConvertToInt32(ControllerHelperUtils.GetRequestFieldValue("hidden_listener_id", RequestMethodType.Post, Request.HttpContext)),
                            OriginalFileName = fileName

                        };
                        Response_UploadFile responseUploadFile = ListenerBL.UploadFile(requestUploadFile, user);
                        // On success, resultSaveImageCode is set. On failure, the business layer's
                        // message is kept in msg, which turns the returned Value to false.
                        if (responseUploadFile.Status.OperationStatus == MessageStatus.StatusType.Success)
                        {
                            resultSaveImageCode = (int)EncounterBL.SP_SaveImageCodes.Success;
                        }
                        else
                        {
                            // In case there is a failure capture message sent by Business Layer
                            msg = responseUploadFile.Status.OperationResult.Message;
                        }
                    }
                }
            }
            else
            {
                throw new FoundationsException("Not Authorized for this operation, alerting administrators", ListenerBL.Validation_err_message_hints["Not Authorized for this operation, alerting administrators"]);
            }
        }
        else
        {
            throw new FoundationsException("Please contact SystemAdmin.", ListenerBL.Validation_err_message_hints["Please contact SystemAdmin."]);
        }

        // Value is true whenever msg stayed empty.
        return new UploadFilesAPIdto_Upload() { Value = string.IsNullOrEmpty(msg) };

    }

    // the upload client holds a token that the token vendor gave it (getFoundationsToken): the external gate checks it
    [HttpPost("xferUtilityUpload")]
    [RequiresExternalSourceAuthentication]
    public ActionResult<ApiDTO_UploadFileDetails> UploadFile([FromBody] ApiDTO_UploadFileDetails filerequest)
    {
        ApiDTO_UploadFileDetails apiDTO_UploadFileDetails = new ApiDTO_UploadFileDetails();

        DTO_UploadFileDetails dTOUploadFileDetails = new DTO_UploadFileDetails();
        dTOUploadFileDetails.CustomerGuid = filerequest.CustomerGuid;
        dTOUploadFileDetails.ListenerGuid = filerequest.ListenerGuid;
        dTOUploadFileDetails.FileName = filerequest.FileName;
        dTOUploadFileDetails.FileInBytes = filerequest.FileInBytes;
        dTOUploadFileDetails.token = filerequest.token;
        dTOUploadFileDetails.secretkey = filerequest.secretkey;
        try
        {
            // Each failed check returns StatusCode -1 with a message in a normal response body
            // rather than an HTTP error status.
            if (string.IsNullOrEmpty(dTOUploadFileDetails.FileName))
            {
                apiDTO_UploadFileDetails.StatusMessage = "[Error] File name cannot be empty.";
                apiDTO_UploadFileDetails.StatusCode = -1;
                return apiDTO_UploadFileDetails;
            }
            if (string.IsNullOrEmpty(dTOUploadFileDetails.CustomerGuid))
            {
                apiDTO_UploadFileDetails.StatusMessage = "[Error] Customer guid cannot be empty.";
                apiDTO_UploadFileDetails.StatusCode = -1;
                return apiDTO_UploadFileDetails;
            }
            if (string.IsNullOrEmpty(dTOUploadFileDetails.ListenerGuid))
            {
                apiDTO_UploadFileDetails.StatusMessage = "[Error] Listener guid cannot be empty.";
                apiDTO_UploadFileDetails.StatusCode = -1;
                return apiDTO_UploadFileDetails;
            }
            if (string.IsNullOrEmpty(dTOUploadFileDetails.FileName))
            {
                apiDTO_UploadFileDetails.StatusMessage = "[Error] File name cannot be empty.";
                apiDTO_UploadFileDetails.StatusCode = -1;
                return apiDTO_UploadFileDetails;
            }
            // A null FileInBytes throws inside the try block and ends up in the catch below as a
            // -1 result.
            if (dTOUploadFileDetails.FileInBytes.Length == 0)
            {
                apiDTO_UploadFileDetails.StatusMessage = "[Error] File contents cannot be empty.";
                apiDTO_UploadFileDetails.StatusCode = -1;
                return apiDTO_UploadFileDetails;
            }
            DTO_ValidateClientGuids request = new DTO_ValidateClientGuids();

            request.CustomerGuid = dTOUploadFileDetails.CustomerGuid;
            request.ListenerGuid = dTOUploadFileDetails.ListenerGuid;
            // A null result means the guid pair was not accepted.
            DTO_ValidateClientGuids responseValidate = CustomerBL.ValidateClientGuids(request);
            if (responseValidate != null)
            {
                // The ListenerGuid in the validation result is parsed as an integer listener id. A
                // non-numeric value throws a FormatException, which the catch below turns into -1
                // with the exception message.
                DTO_DataLoadListener listener = ListenerBL.GetListener(int.Parse(responseValidate.ListenerGuid));
                if (listener != null)
                {
                    if (listener.ListenerProgramList.Count > 0)
                    {
                        // Only the first listener program is used. Its LoadFileDownloadPath P
                        // gives a target folder of P/downloader/data, which is not created here.
                        string listenerPath = Path.Combine(listener.ListenerProgramList[0].LoadFileDownloadPath, "downloader", "data");
                        using (MemoryStream ms = new MemoryStream(dTOUploadFileDetails.FileInBytes))
                        {
                            // The client's file name is reduced to its last segment, and
                            // FileMode.Create overwrites any file already at that name.
                            using (FileStream filenew = new FileStream(Path.Combine(listenerPath, Path.GetFileName(dTOUploadFileDetails.FileName)), FileMode.Create, System.IO.FileAccess.ReadWrite))
                            {
                                ms.WriteTo(filenew);
                                // StatusCode 1 is the only success value this method sets.
                                apiDTO_UploadFileDetails.StatusCode = 1;
                            }
                        }
                    }
                    else
                    {
                        apiDTO_UploadFileDetails.StatusMessage = "[Error] Getting listener program failed.";
                        apiDTO_UploadFileDetails.StatusCode = -1;
                    }
                }
                else
                {
                    apiDTO_UploadFileDetails.StatusMessage = "[Error] Getting listener failed.";
                    apiDTO_UploadFileDetails.StatusCode = -1;
                }
            }
            else
            {
                apiDTO_UploadFileDetails.StatusMessage = "[Error] Validating client guids failed.";
                apiDTO_UploadFileDetails.StatusCode = -1;
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged through ErrorHandler and returned to the caller as
            // StatusCode -1 with the exception's message.
            ErrorHandler.AppHandleError(ex, "-fileupload-", "", "");
            apiDTO_UploadFileDetails.StatusMessage = ex.Message;
            apiDTO_UploadFileDetails.StatusCode = -1;
        }
        return apiDTO_UploadFileDetails;
    }

}
