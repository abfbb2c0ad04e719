/*
 * Serializes a guide chapter as its list of content items and builds a GET link to that chapter.
 * JsonIgnore keeps the numeric Id out of the JSON, but the link route still uses it. The
 * class-level JsonConverter controls how the whole object is written.
 */
using ValtaTo.CommonPlatform;
using HttpGet = System.Net.Http.HttpMethod;
using Newtonsoft.Json;
using System.Collections.Generic;



namespace ValtaTo.PresentationLayer
{
    [JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class FoundationsGuideApiDTO_Chapter : ApiDTO
    {
        private const string URL_ROUTE = "API/v3/FoundationsGuide";
        private const string REL_NAME = "FoundationsChapter";

        public FoundationsGuideApiDTO_Chapter()
        {
        }

        public FoundationsGuideApiDTO_Chapter(
            int id,
            List<FoundationsGuideApiDTO_ChapterContentData> lineItems)
        {
            Id = id;
            LineItems = lineItems;
        }

        [JsonIgnore]
        public int Id { get; set; }

        public List<FoundationsGuideApiDTO_ChapterContentData> LineItems { get; set; }

        /// <summary>
        /// An argument that is not a chapter throws InvalidCastException. Any links already on the
        /// object are replaced, not merged. Example: Id 7 gives API/v3/FoundationsGuide/Chapters/7
        /// under the GET key.
        /// </summary>
        public static void CreateLinks(object obj)
        {
            FoundationsGuideApiDTO_Chapter dto = (FoundationsGuideApiDTO_Chapter)obj;
            dto.Links = new Dictionary<object, List<Link>>
            {
                {   HttpGet.Get.ToString(),
                    new List<Link>
                    {
                        new Link
                        {
                            Url = $"{URL_ROUTE}/" +
                                  $"{"Chapters"}/" +
                                  $"{((FoundationsGuideApiDTO_Chapter)obj).Id}",
                            Rel = REL_NAME
                        }
                    }
                }
            };
        }
    }
}
