/*
 * One content item of a chapter; the constructor sets Id and EntityId to -1 and Value to empty,
 * while EAVId stays 0 and Translation_key stays null.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class FoundationsGuideApiDTO_ChapterContentData : ApiDTO
    {
        public int Id { get; set; }
        public int EntityId { get; set; }
        public int EAVId { get; set; }
        public int? Translation_key { get; set; }
        public string Value { get; set; }

        public FoundationsGuideApiDTO_ChapterContentData()
        {
            Id = -1;
            EntityId = -1;
            Value = string.Empty;
        }
    }
}
