/*
 * Holds lock details for a form along with its fields and display flags. There is no constructor,
 * so the string and list properties stay null until they are set.
 */
using ValtaTo.CommonPlatform;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ValtaTo.PresentationLayer
{
    public class FormsEngineApiDTO_LockedForm : ApiDTO
    {
        public bool formLocked { get; set; }
        public string LockedByUser { get; set; }
        public string LockGuid { get; set; }
        public DateTime ExpirationTime { get; set; }
        public List<List<FormField>> FormFields { get; set; }
        public bool isGlobal { get; set; }
        public bool IsSingleton { get; set; }
        public string FormName { get; set; }
        public bool EnableNavigationPopup { get; set; }
    }
}
