/*
 * Represents a whole guide as chapters and sections keyed by integer, plus a map from integers to
 * lists of integers. CreateLinks gives the guide its own preview link, then walks every chapter so
 * each one gets its own chapter link. Sections are not touched by this method. JsonIgnore keeps
 * the guide Id out of the JSON, but the route still uses it.
 */
using ValtaTo.CommonPlatform;
using HttpGet = System.Net.Http.HttpMethod;
using Newtonsoft.Json;
using System.Collections.Generic;



namespace ValtaTo.PresentationLayer
{
    public class FoundationsGuideApiDTO_FoundationsGuide : ApiDTO
    {
        private const string URL_ROUTE = "API/v3/FoundationsGuide";
        private const string REL_NAME = "FoundationsGuide";

        public FoundationsGuideApiDTO_FoundationsGuide()
        {
        }
        public FoundationsGuideApiDTO_FoundationsGuide(
                int id,
                Dictionary<int, FoundationsGuideApiDTO_Chapter> chapters,
                Dictionary<int, FoundationsGuideApiDTO_Section> sections,
                Dictionary<int, List<int>> sectionChapterIndex)
        {
            Id = id;
            Chapters = chapters;
            Sections = sections;
            SectionChapterIndex = sectionChapterIndex;
        }

        [JsonIgnore]
        public int Id { get; set; }

        public Dictionary<int, FoundationsGuideApiDTO_Chapter> Chapters { get; set; }
        public Dictionary<int, FoundationsGuideApiDTO_Section> Sections { get; set; }
        public Dictionary<int, List<int>> SectionChapterIndex { get; set; }

        /// <summary>
        /// Precondition: Chapters must be assigned, because the loop below reads it without a null
        /// check and the parameterless constructor leaves it null. Example: Id 3 yields
        /// API/v3/FoundationsGuide/3/Preview.
        /// </summary>
        public static void CreateLinks(object obj)
        {
            FoundationsGuideApiDTO_FoundationsGuide dto = (FoundationsGuideApiDTO_FoundationsGuide)obj;
            dto.Links = new Dictionary<object, List<Link>>
            {
                {   HttpGet.Get.ToString(),
                    new List<Link>
                    {
                        new Link
                        {
                            Url = $"{URL_ROUTE}/{((FoundationsGuideApiDTO_FoundationsGuide)obj).Id}/" +
                                  $"{"Preview"}",
                            Rel = REL_NAME
                        }
                    }
                }
            };
            // Each chapter gets its own link set, and the chapter route uses the chapter object's
            // own Id, not the dictionary key.
            foreach (var kv in ((FoundationsGuideApiDTO_FoundationsGuide)obj).Chapters)
            {
                var chapter = kv.Value;
                FoundationsGuideApiDTO_Chapter.CreateLinks(chapter);
            }
        }
    }
}
