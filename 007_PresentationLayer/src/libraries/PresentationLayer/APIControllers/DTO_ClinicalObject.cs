namespace ValtaTo.API
{
    public class DTO_APIUserContext
    {
        public DTO_APIUserContext()
        {
            this.userId = string.Empty;
            this.emailId = string.Empty;
        }
        public string userId;
        public string emailId;
    }
    public class DTO_ClinicalObject
    {
        public DTO_ClinicalObject()
        {
            this.key = string.Empty;
            this.dataContext = string.Empty;
            this.formType = 0;
            this.userContext = null;
        }

        public string key;
        public string dataContext;
        public int formType;
        public DTO_APIUserContext userContext;
    }
}
