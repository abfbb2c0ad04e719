/*
 * Request naming a role and the security keys to assign to it.
 */
using System.Collections.Generic;
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_AssignSecurityCodesToRole:ApiDTO
    {
        public int roleId { get; set; }
        public List<int> secKeys { get; set; }
    }
}
