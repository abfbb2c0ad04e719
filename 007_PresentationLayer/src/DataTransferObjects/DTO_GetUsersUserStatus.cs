namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Which users to list: a status, a role, a location, and a text to look for in one field (or any).
    /// </summary>
    public class DTO_GetUsersUserStatus
    {
        public string UserStatus { get; set; }
        public string UserRole { get; set; }
        public string UserSearchField { get; set; }
        public string UserSearch { get; set; }
        public string UserLocation { get; set; }
    }
}
