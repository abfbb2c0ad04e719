namespace ValtaTo.API
{
    public class DTO_List
    {
        public DTO_List()
        {
            this.flag = string.Empty;
            this.language = string.Empty;
            this.filter = string.Empty;
        }

        public string flag;
        public string language;
        public string filter;

    }
}
