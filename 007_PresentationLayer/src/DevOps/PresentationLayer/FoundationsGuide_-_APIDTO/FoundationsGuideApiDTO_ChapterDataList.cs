/*
 * Wraps a list of chapter content items with no chapter Id or links; the constructor creates the
 * list empty so callers can add to it directly.
 */
using ValtaTo.CommonPlatform;
using HttpGet = System.Net.Http.HttpMethod;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace ValtaTo.PresentationLayer
{
    public class FoundationsGuideApiDTO_ChapterDataList : ApiDTO
    {
        public List<FoundationsGuideApiDTO_ChapterContentData> LineItems { get; set; }

        public FoundationsGuideApiDTO_ChapterDataList()
        {
            LineItems = new List<FoundationsGuideApiDTO_ChapterContentData>();
        }
    }
}
