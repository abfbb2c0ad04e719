/*
 * A guide section with display details, a default chapter Id and an optional list of chapters.
 * CreateLinks first gives each chapter its own link and skips that loop when Chapters is null. It
 * then replaces the section's links with a single GET link built from the section Id.
 */
using ValtaTo.CommonPlatform;
using HttpGet = System.Net.Http.HttpMethod;
using Newtonsoft.Json;
using System.Collections.Generic;



namespace ValtaTo.PresentationLayer
{
    public class FoundationsGuideApiDTO_Section : ApiDTO
    {
        private const string URL_ROUTE = "API/v3/FoundationsGuide";
        private const string REL_NAME = "FoundationsChapter";

        public int Id { get; set; }

        public string ProfilePic { get; set; }

        public string Colour { get; set; }

        public string Name { get; set; }

        public int DefaultChapterId { get; set; }

        /// <summary>
        /// Left null unless it is assigned; CreateLinks checks for that before iterating.
        /// </summary>
        public List<FoundationsGuideApiDTO_Chapter> Chapters { get; set; }

        public static void CreateLinks(object obj)
        {
            if (((FoundationsGuideApiDTO_Section)obj).Chapters != null)
            {
                foreach (var data in ((FoundationsGuideApiDTO_Section)obj).Chapters)
                {
                    FoundationsGuideApiDTO_Chapter.CreateLinks(data);
                }
            }
            FoundationsGuideApiDTO_Section dto = (FoundationsGuideApiDTO_Section)obj;
            dto.Links = new Dictionary<object, List<Link>>
            {
                {   HttpGet.Get.ToString(),
                    new List<Link>
                    {
                        new Link
                        {
                            // Example: Id 4 gives API/v3/FoundationsGuide/sections/4; this segment
                            // is lowercase, while chapter links use Chapters.
                            Url = $"{URL_ROUTE}/" +
                                  $"{"sections"}/" +
                                  $"{((FoundationsGuideApiDTO_Section)obj).Id}",
                            Rel = REL_NAME
                        }
                    }
                }
            };
        }
    }
}
