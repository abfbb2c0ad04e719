using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A chapter of the guide, with its line items (title, image, note) by name when they are read.
    /// </summary>
    public class DTO_FoundationsContentGuideChapter
    {
        public DTO_FoundationsContentGuideChapter()
        {
        }

        public DTO_FoundationsContentGuideChapter(int id, Dictionary<string, DTO_FoundationsGuideEAVData> lineItems)
        {
            Id = id;
            LineItems = lineItems;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, DTO_FoundationsGuideEAVData> LineItems { get; set; }
    }
}
