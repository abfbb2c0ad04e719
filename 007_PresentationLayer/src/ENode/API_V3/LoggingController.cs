/*
 * Shows the configured trace log under API/v3/Log to system administrators as a single
 * HTML-encoded string. GetLogFileData checks the caller's user type and asks AppSettingBL for the
 * log4net configuration. It then resolves a path with GetFilePath and reads a temporary copy of
 * that file instead of the live one. The copy is deleted after reading.
 */
using System;
using System.IO;
using System.Net.Http;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using System.Security.Cryptography;
using static ValtaTo.BusinessLayer.AppSettingBL;
using Microsoft.AspNetCore.Mvc;
using System.Web;
using PresentationLayer.APIDTOs;


namespace ValtaTo.PresentationLayer.Controllers.API_V3
{
    [ApiController]

    [Microsoft.AspNetCore.Mvc.Route("API/v3/Log")]
    public class LoggingController : ControllerBase
    {
        [HttpOptions]
        [Route("")]
        public IActionResult GetLogFileDataOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [HttpGet]
        [Route("")]
        [RequiresAuthentication]
        public LoggingApiDTO_LoggingConfig GetLogFileData(string logfiletype)
        {
            var response = new LoggingApiDTO_LoggingConfig();
            DTO_User loggedinuser = ControllerHelper.GetLoggedInUser(Request);
            // Non-sysadmins get an ordinary response with a message in data, not an error status.
            if(loggedinuser.UserTypeNum != UserType.SYSADMIN)
            {
                response.data = "Log File is not accessible.";
                return response;
            }
            LogConfiguration logdata = AppSettingBL.GetLog4netConfigurations();
            string filePath = GetFilePath(logdata, logfiletype);
            // An empty path returns the response with data left unset.
            if (!String.IsNullOrEmpty(filePath))
            {
                string dirname = Path.GetDirectoryName(filePath)!;
                string fullDirPath = Path.GetFullPath(dirname);
                // The copy gets a GUID-based name in the log's own directory, so concurrent
                // requests each read and delete their own temp file.
                string tempFile = fullDirPath + "\\tempFile_" + Guid.NewGuid().ToString("N") + ".log";
                System.IO.File.Copy(filePath, tempFile);
                if (System.IO.File.Exists(tempFile))
                {
                    string[] lines = System.IO.File.ReadAllLines(tempFile);
                    if (lines.Length > 0)
                    {
                        foreach (var line in lines)
                        {
                            // Every line is HTML-encoded and prefixed with <br>, so the lines a, b
                            // and c give "<br>a<br>b<br>c".
                            response.data +="<br>"+ HttpUtility.HtmlEncode(line);
                        }

                    }
                    else
                        response.data = "No data to display.";
                    //Delete temp log file
                    System.IO.File.Delete(tempFile);
                }
                else
                    response.data = "Log File not found.";
            }
            return response;
        }
        private string GetFilePath(LogConfiguration configData, string logfiletype)
        {
            // A null type is treated as empty. Every value, known or not, currently resolves to
            // TracerLog.
            switch ((logfiletype ?? string.Empty).ToLower())
            {
                case "trace":
                    return configData.TracerLog;
                default:
                    return configData.TracerLog;
            }
        }
    }
}
