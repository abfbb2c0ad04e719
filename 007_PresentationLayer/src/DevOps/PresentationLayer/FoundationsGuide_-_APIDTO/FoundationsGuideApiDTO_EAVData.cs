/*
 * Wraps a value that is either a string or a guide label: Create picks StringImpl or LabelImpl
 * from the exact runtime type and stores the value in o. JsonIgnore keeps o out of the JSON, so
 * the class-level converter decides the output. The nested content-guide DTO holds a title and a
 * list of sections. Its CreateLinks first links every section, and through them their chapters,
 * before it sets its own link.
 */
using ValtaTo.CommonPlatform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DTO = ValtaTo.DataTransferObjects;
using HttpGet = System.Net.Http.HttpMethod;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    [JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class FoundationsGuideApiDTO_EAVData
    {
        public FoundationsGuideApiDTO_EAVData()
        {
        }

        [JsonIgnore]
        public object o { get; set; }

        /// <summary>
        /// The check uses exact type equality, so a subclass of the label type falls through to the
        /// exception. A null argument throws NullReferenceException at GetType before any branch
        /// runs.
        /// </summary>
        public static FoundationsGuideApiDTO_EAVData Create(object o)
        {
            if (o.GetType() == typeof(string))
                return new StringImpl((string)o);
            else if (o.GetType() == typeof(DTO_FoundationsGuideLabel))
                return new LabelImpl((DTO_FoundationsGuideLabel)o);
            else
                throw new InvalidOperationException("Type not supported");
        }

        public class StringImpl : FoundationsGuideApiDTO_EAVData
        {
            public StringImpl(string o)
            {
                this.o = o;
            }
        }

        public class LabelImpl : FoundationsGuideApiDTO_EAVData
        {
            public LabelImpl(DTO_FoundationsGuideLabel o)
            {
                this.o = o;
            }
        }

        public class FoundationsGuideApiDTO_ContentGuide : ApiDTO
        {
            private const string URL_ROUTE = "API/v3/FoundationsGuide";
            private const string REL_NAME = "FoundationsChapter";

            public int Id { get; set; }
            public string title { get; set; }
            public List<FoundationsGuideApiDTO_Section> Sections { get; set; }

            public FoundationsGuideApiDTO_ContentGuide()
            {
                title = string.Empty;
                Sections = new List<FoundationsGuideApiDTO_Section>();
            }

            public static void CreateLinks(object obj)
            {
                // Sections are linked before the guide's own link is set. The list is not
                // null-checked here, but the constructor creates it empty.
                foreach (var data in ((FoundationsGuideApiDTO_ContentGuide)obj).Sections)
                {
                    FoundationsGuideApiDTO_Section.CreateLinks(data);
                }

                FoundationsGuideApiDTO_ContentGuide dto = (FoundationsGuideApiDTO_ContentGuide)obj;
                dto.Links = new Dictionary<object, List<Link>>
                {
                    {   HttpGet.Get.ToString(),
                        new List<Link>
                        {
                            new Link
                            {
                                // Example: Id 12 gives API/v3/FoundationsGuide/12, the same base
                                // route the sections and chapters use.
                                Url = $"{URL_ROUTE}/" +
                                      $"{((FoundationsGuideApiDTO_ContentGuide)obj).Id}",
                                Rel = REL_NAME
                            }
                        }
                    }
                };
            }
        }
    }
}
