/*
 * Exposes two authenticated endpoints under API/v3/pdf: one creates a PDF from a report URL and
 * the other returns a stored PDF by numeric id as a file download. Creation registers a storage
 * object with a temporary writer, copies the request into a separate DTO together with the output
 * path, application URL and an auth token, fills in default header and footer HTML, then awaits
 * the business-layer processing call and returns its output text with the object id. Temporary
 * files and the writer are released in a finally block whether processing succeeds or fails.
 * Exceptions inside either try block reach the caller as a FoundationsException with a generic
 * message.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.DataTransferObjects;
using PresentationLayer.APIDTOs;
using ValtaTo.BusinessLayer;
using System.Text;
using System.Web;
using ValtaTo.Utilities;
using ValtaTo.DataLayer;

namespace PresentationLayer.Controllers.API_V3
{
    [Route("API/v3/pdf")]
    [ApiController]
    public class PdfController : ControllerBase
    {
        [HttpPost]
        [Route("create")]
        [RequiresAuthentication]
        public async Task<ApiDto_createPDF> CreatePdf([FromBody]ApiDto_Pdf request)
        {
            ApiDto_createPDF response = new ApiDto_createPDF();
            // Path.GetTempFileName creates an empty file on disk, and the processing step gets
            // that name with ".js" appended. For example, "tmpA1.tmp" becomes "tmpA1.tmp.js", and
            // both names are deleted in finally.
            string tempFileNameRoot = Path.GetTempFileName();
            string tempFileName = tempFileNameRoot + ".js";
            // These two calls run before the try block, so anything they throw propagates
            // unchanged and skips the finally cleanup.
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            String authToken = UserBL.generateAuthToken(user.Id, "savePDF");
            DTO_ObjectStorageAbstraction obj = new DTO_ObjectStorageAbstraction();
            RequestPdfCreate requestPdfCreate = new RequestPdfCreate();

            try
            {
                StringBuilder issues = new StringBuilder();

                obj.consumingtype = "pdf";
                obj.functionalmodule = Helper.FunctionalModule.PDF;
                obj.filename = request.FileName;
                // outputPath is read from obj.cachedfilelocation right after this call, and the
                // matching CloseTemporaryStreamWriter runs in finally.
                AbstractionBL.CreateTemporaryStreamWriter(obj);

                string outputPath = obj.cachedfilelocation;
                string reportUrl = request.ReportUrl;

                // The incoming request is changed first and then copied field by field below, so
                // the copy must stay after these assignments.
                request.OutputAbsPath = outputPath;
                request.ApplicationURL = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.APIPATH);
                request.AuthToken = authToken;

                //copy request to retained DTO
                requestPdfCreate.FileName = request.FileName;
                requestPdfCreate.AuthToken = request.AuthToken;
                requestPdfCreate.ReportUrl = request.ReportUrl;
                requestPdfCreate.OutputAbsPath = request.OutputAbsPath;
                requestPdfCreate.ApplicationURL = request.ApplicationURL;
                requestPdfCreate.isFullWidth = request.isFullWidth;
                requestPdfCreate.HeaderHtml = request.HeaderHtml;
                requestPdfCreate.FooterHtml = request.FooterHtml;


                // An empty path is noted in the issues text that goes on to the processing call.
                if (string.IsNullOrEmpty(outputPath))
                {
                    issues.Append("OutputAbsPath is eitner null or empty. Using c:\\temp\\report.pdf\n ");
                    outputPath = "c:\\temp\\report.pdf";
                }

                // A missing header gets a default centred-image block, and the substitution is
                // recorded in issues.
                if (string.IsNullOrEmpty(requestPdfCreate.HeaderHtml))
                {
                    requestPdfCreate.HeaderHtml = "<div style='width:100%;text-align:center'>\r\n" +
"                                        <img src = 'data:image/png;base64,LOGO_PLACEHOLDER' alt ='Company Logo' style ='width:200px' />\r\n" +
"                                    </div >";
                    issues.Append("HeaderHtml is empty or missing, using a default header.\n ");
                }

                // The default footer uses pageNumber and totalPages span classes for page
                // numbering, and the substitution is also recorded in issues.
                if (string.IsNullOrEmpty(requestPdfCreate.FooterHtml))
                {
                    requestPdfCreate.FooterHtml = "<h1>Page <span class=\"pageNumber\"></span> of <span class=\"totalPages\"></span>";
                    issues.Append("FooterHtml is empty or missing, using a default footer.\n ");
                }


                // The issues text built above is passed along, and the returned builder's text
                // becomes the response's pdfcreated value.
                StringBuilder stdOut = await AbstractionBL.StartPDFProcessing(requestPdfCreate, tempFileName, issues);

                //response
                response.pdfcreated = stdOut.ToString();
                response.objId = obj.Id;

                return response;
            }
            catch (Exception)
            {
                // The original exception is not kept, so the caller only sees this generic
                // message.
                throw new FoundationsException(
                    "Unexpected Condition:PDF Not generated ",
                    "Unexpected Condition",
                    false
                );
            }
            finally
            {
                // Both temporary names are checked separately because either may or may not exist,
                // depending on how far processing got.
                if (System.IO.File.Exists(tempFileNameRoot))
                {
                    System.IO.File.Delete(tempFileNameRoot);
                }
                if (System.IO.File.Exists(tempFileName))
                {
                    System.IO.File.Delete(tempFileName);
                }

                AbstractionBL.CloseTemporaryStreamWriter(obj);

            }

        }

        /// <summary>
        /// REST API End Point to fetch PDF Files from the system.
        /// </summary>
        [HttpGet]
        [Route("file/{id:int}")]
        [RequiresAuthentication]
        public ActionResult GetPdf(int id)
        {
            DTO_User loggedUser = ControllerHelper.GetLoggedInUser(Request);

            try
            {
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);

                // The record is loaded by id, then its module and type are set before ReadObject
                // fills readobjectbuffer.
                DTO_ObjectStorageAbstraction obj = AbstractionDAL.ReadALObjectFromDBUsingId(id);

                obj.functionalmodule = Helper.FunctionalModule.PDF;
                obj.consumingtype = "pdf";
                obj = AbstractionBL.ReadObject(obj);

                MemoryStream memoryStreamResponse = new MemoryStream(obj.readobjectbuffer);


                result.Content = new StreamContent(memoryStreamResponse);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue(Helper.GetMimeMapping(obj.fromFile));
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "\"" + obj.fromFile + "\"",
                };

                //return OK result
                return File(memoryStreamResponse, Helper.GetMimeMapping(obj.fromFile), obj.fromFile);
            }
            catch (Exception ex)
            {
                HLResponse response = new HLResponse();
                
                // Root users get the exception message and stack trace in the status text, while
                // other users get a plain message. Both cases use NotFound.
                if (loggedUser != null)
                {
                    if (loggedUser.UserTypeNum == Helper.UserType.Root)
                    {
                        response.statusCode = HttpStatusCode.NotFound;
                        response.statusMessage = "Error while fetching PDF: " + ex.Message + ex.StackTrace;
                    }
                    else
                    {
                        response.statusCode = HttpStatusCode.NotFound;
                        response.statusMessage = "Error while fetching PDF";
                    }
                }

                //send error result
                throw new FoundationsException(
                    "Error while fetching PDF",
                    "Error while fetching PDF",
                    false
                );
            }
        }
    }
}
