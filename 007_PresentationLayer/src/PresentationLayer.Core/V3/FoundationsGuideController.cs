using Amazon.Runtime;
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System.Net;

namespace ValtaTo.PresentationLayer.Controllers.API_V3;

/// <summary>
/// Provide the resources for the FoundationsGuide, a learning resource within our hub.
/// </summary>
[ApiController]
[Route("API/v3/FoundationsGuide")]
public class FoundationsGuideController : ControllerBase
{
    /// <summary>
    /// callingUser is dereferenced with no null check, so this relies on an authenticated request.
    /// </summary>
    private void LogCall(string functionNameToLog)
    {
        DTO_User callingUser = ControllerHelper.GetLoggedInUser(Request);
        TracerHelper.Info($"{functionNameToLog} called by: {callingUser.Id} {callingUser.FullName}", "Platform", nameof(LogCall));
    }

    /// <summary>
    /// Returns a FoundationsGuideApiDTO_ContentGuide with Sections, each of which has references to its children chapters.
    /// </summary>
    /// <param name="foundationsGuideId">The id of the FoundationsGuide we want to retrieve</param>
    /// <param name="language">The language we want to see (currently only English 'en' is supported). This parameter is optional.</param>
    [HttpGet("{foundationsGuideId:int}/{language:alpha?}")]
    [RequiresAuthentication]
    [AuditThisAPICall]
    public FoundationsGuideApiDTO_EAVData.FoundationsGuideApiDTO_ContentGuide GetContentGuide(int foundationsGuideId, string language = "en")
    {
        DTO_FoundationsContentGuide dtoContentGuide = FoundationsGuideBL.GetContentGuide(foundationsGuideId,language);
        if (dtoContentGuide == null)
        {
            // A missing guide gives 404, with the requested foundationsGuideId attached to the
            // exception's Data.
            throw new FoundationsException(HttpStatusCode.NotFound, $"DATA NOT FOUND", FoundationsGuideBL.Validation_err_message_hints["DATA NOT FOUND"]) { Data = { ["foundationsGuideId"] = foundationsGuideId } };
        }
        FoundationsGuideApiDTO_EAVData.FoundationsGuideApiDTO_ContentGuide apiContenetGuide = new()
        {
            title = dtoContentGuide.Name
        };

        // Section order follows the enumeration of the returned dictionary's Values.
        List<DTO_FoundationsContentGuideSection> sections =
            FoundationsGuideBL
            .GetFoundationsGuideSections(foundationsGuideId, "en")
            .Values
            .ToList();

        foreach (DTO_FoundationsContentGuideSection section in sections)
        {
            // Only the summary fields are copied; chapters are not filled in here and are fetched
            // through the sections endpoint.
            FoundationsGuideApiDTO_Section apiSection = new()
            {
                Id = section.Id,
                Colour = section.Color,
                ProfilePic = section.ProfilePic,
                Name = section.Name
            };

            apiContenetGuide.Sections.Add(apiSection);
        }
        return apiContenetGuide;
    }

    /// <summary>
    /// Return the a FoundationsGuiapiSection with a list of FoundationsGuideApiChapters, each of which contains some content.
    /// </summary>
    /// <param name="sectionId">The id of the section we want</param>
    /// <param name="language">The language we want to see (currently only English 'en' is supported). This parameter is optional.</param>
    [HttpGet("sections/{sectionId:int}/{language:alpha?}")]
    [RequiresAuthentication]
    [AuditThisAPICall]
    public FoundationsGuideApiDTO_Section GetGuideSections(int sectionId, string language = "en")
    {
        // Only chapter ids are returned.
        var chapters = FoundationsGuideBL.GetChaptersForSection(sectionId, language)
            .Select(x => new FoundationsGuideApiDTO_Chapter
            {
                Id = x.Id,
            }).ToList();

        FoundationsGuideApiDTO_Section apiSection = new()
        {
            Chapters = chapters,
            DefaultChapterId = chapters.FirstOrDefault()?.Id ?? 0,
        };
        return apiSection;
    }

    /// <summary>
    /// This returns the content for a FoundationsGuideApiChapter, which consists of a title and a list of FoundationsGuideApiChapterContentData.
    /// These chapter content data can be interpreted in a variety of ways ... but at the moment, they are simply strings.
    /// </summary>
    /// <param name="language">The language we want to see (currently only English 'en' is supported). This parameter is optional.</param>
    [HttpGet("chapters/{chapterId}/{language:alpha?}")]
    [RequiresAuthentication()]
    [AuditThisAPICall]
    public FoundationsGuideApiDTO_Chapter GetChapterDetails(int chapterId, string language = "en")
    {
        // LineItems starts empty, so a chapter with no items returns an empty list rather than
        // null.
        FoundationsGuideApiDTO_Chapter apiChapter = new()
        {
            LineItems = [],
        };
       
        List<DTO_FoundationsGuideEAVData> dataObjects = FoundationsGuideBL.GetChapterItems(chapterId, language);
        foreach(DTO_FoundationsGuideEAVData dataObject in dataObjects)
        {
            FoundationsGuideApiDTO_ChapterContentData apiSectionData = new()
            {
                Id = dataObject.Id,
                EAVId = dataObject.EAVId,
                EntityId = dataObject.EntityId,
                Translation_key = dataObject.Translation_key,
                Value = dataObject.Value
            };
            apiChapter.LineItems.Add(apiSectionData);
        }
        return apiChapter;
    }
}
