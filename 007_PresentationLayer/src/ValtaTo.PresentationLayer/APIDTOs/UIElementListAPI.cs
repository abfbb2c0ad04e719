using ValtaTo.DataTransferObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.CommonPlatform;

namespace PresentationLayer.APIDTOs
{
    public class ApiDto_UI_ElementList : ApiDTO
    {
        #region Constructors
        /// <summary>
        /// The default leaves elementList null and the hint at 0. Consumers must null-check the
        /// list.
        /// </summary>
        public ApiDto_UI_ElementList() : base()
        {
            this.uielement_hint = 0;
            this.elementList = null;
        }

        //This one is used to initialize the Client Response that is getting sent back from the BusinessLogic to the 
        //Presentation Layer
        public ApiDto_UI_ElementList(UI_ElementList el) : base()
        {
            this.uielement_hint = el.uielement_hint;
            this.elementList = el.elementList;
        }
        #endregion

        public int uielement_hint { get; set; }
        public List<KVPair> elementList { get; set; }
    }
}
