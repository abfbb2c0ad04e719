using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_GetUsers_UserStatus
    {
        public List<DTO_UserTable> Users { get; set; } = new List<DTO_UserTable>();
    }
}
