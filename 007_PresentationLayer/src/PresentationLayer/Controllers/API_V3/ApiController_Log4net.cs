using System;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.DataTransferObjects;
using ValtaTo.BusinessLayer;
using static ValtaTo.Utilities.Helper;
using ValtaTo.Utilities;
using ValtaTo.PresentationLayer.ControllerHelpers;

namespace ValtaTo.PresentationLayer.Controllers.API_V3;

/// <summary>
/// Reads and saves log4net settings and pages through log file lines under API/v3/Log4net,
/// delegating all work to Log4netBL. Each GET and POST action needs authentication and the
/// VIEW_ERROR_LOGS authorization attribute, and then also checks that the logged-in user is
/// SYSADMIN. Settings are mapped field by field between the API DTO and the business DTO in both
/// directions, so a new setting must be added to every mapping. OPTIONS actions only add headers
/// and return an empty body.
/// </summary>
[ApiController]
[Microsoft.AspNetCore.Mvc.Route("API/v3/Log4net")]
public class Log4netController : ControllerBase
{
    [HttpOptions]
    [Route("")]
    public IActionResult SaveLog4netConfigOptions()
    {
        OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
        return new EmptyResult();
    }

    [HttpPost]
    [Route("")]
    [RequiresAuthentication]
    [RequiresAuthorizationFor(new HLOperation[] { HLOperation.VIEW_ERROR_LOGS }, false)]
    public Log4netApiDTO_Log4netConfig SaveLog4netConfig(Log4netApiDTO_Log4netConfig config)
    {
        DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
        // The configuration endpoints throw for non-sysadmins. DisplayLogFileData returns an empty
        // response with a message instead.
        if(loggedInUser.UserTypeNum != UserType.SYSADMIN)
            throw new FoundationsException("Sorry, you are not allowed to access this page.", "");

        // Only these four fields reach the business layer.
        var dtoConfig = new Log4netDTO_Log4netConfig
        {
            TracerLog = config.TracerLog,
            MaximumFileSize = config.MaximumFileSize,
            DeleteLogDays = config.DeleteLogDays,
            Delimiter = config.Delimiter
        };

        var result = Log4netBL.SaveLog4netConfiguration(dtoConfig);

        // The reply is built from what SaveLog4netConfiguration returns, not from the request, so
        // the caller sees the values as stored.
        return new Log4netApiDTO_Log4netConfig
        {
            TracerLog = result.TracerLog,
            MaximumFileSize = result.MaximumFileSize,
            DeleteLogDays = result.DeleteLogDays,
            Delimiter = result.Delimiter
        };
    }

    [HttpOptions]
    [Route("", Order = 1)]
    public IActionResult GetLogFileDataOptions()
    {
        OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
        return new EmptyResult();
    }

    [HttpGet]
    [Route("")]
    [RequiresAuthentication]
    [RequiresAuthorizationFor(new HLOperation[] { HLOperation.VIEW_ERROR_LOGS }, false)]
    public Log4netApiDTO_Log4netConfig GetLogFileData()
    {
        DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
        if(loggedInUser.UserTypeNum != UserType.SYSADMIN)
            throw new FoundationsException("Sorry, you are not allowed to access this page.", "");

        var result = Log4netBL.GetLog4netConfiguration();

        return new Log4netApiDTO_Log4netConfig
        {
            TracerLog = result.TracerLog,
            MaximumFileSize = result.MaximumFileSize,
            DeleteLogDays = result.DeleteLogDays,
            Delimiter = result.Delimiter
        };
    }

    [HttpOptions]
    [Route("logfileType")]
    public IActionResult DisplayLogFileDataOptions()
    {
        OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
        return new EmptyResult();
    }

    [HttpGet]
    [Route("logfileType")]
    [RequiresAuthentication]
    [RequiresAuthorizationFor(new HLOperation[] { HLOperation.VIEW_ERROR_LOGS }, false)]
    public Log4netApiDTO_LogDataResponse DisplayLogFileData([FromQuery] string logfiletype, [FromQuery] int lines = 500, [FromQuery] long offset = 0)
    {
        DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
        if(loggedInUser.UserTypeNum != UserType.SYSADMIN)
        {
            // The denied response has zero counts and HasMoreLines set to false, so a paging
            // client stops asking. The requested log type is echoed back.
            return new Log4netApiDTO_LogDataResponse
            {
                Lines = Array.Empty<string>(),
                TotalLines = 0,
                ReturnedLines = 0,
                CurrentOffset = 0,
                HasMoreLines = false,
                LogFileType = logfiletype,
                Message = "Access denied. System Administrator privileges required."
            };
        }
        var result = Log4netBL.GetLogFileData(logfiletype, lines, offset);
        
        // The business result is copied field by field into the API response.
        return new Log4netApiDTO_LogDataResponse
        {
            Lines = result.Lines,
            TotalLines = result.TotalLines,
            ReturnedLines = result.ReturnedLines,
            CurrentOffset = result.CurrentOffset,
            HasMoreLines = result.HasMoreLines,
            LogFileType = result.LogFileType,
            Message = result.Message
        };
    }
}
