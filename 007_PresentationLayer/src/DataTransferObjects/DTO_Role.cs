using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A security role: its name, whether it is restricted, and the attributes that come with it.
    /// </summary>
    public class DTO_Role
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsRestricted { get; set; }
        public bool Available { get; set; } = true;
        public List<DTO_RoleAttribute> RoleAttributes { get; set; } = new List<DTO_RoleAttribute>();
    }
}
