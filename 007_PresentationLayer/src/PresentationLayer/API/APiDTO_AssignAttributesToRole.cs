/*
 * Two role payloads: one lists attribute keys to assign to a role, and the other searches a role's
 * attributes by text.
 */
using System;
using System.Collections.Generic;
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_AssignAttributesToRole:ApiDTO
    {
        public int roleId { get; set; }
        public List<Int32> attrKeys { get; set; }
    }

    public class ApiDTO_GetAttributes :  ApiDTO
    {
        public int roleId { get; set; }
        public string searchstring { get; set; }
    }
}
