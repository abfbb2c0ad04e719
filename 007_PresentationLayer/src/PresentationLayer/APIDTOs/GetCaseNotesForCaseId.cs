/*
 * Wraps a list of case notes with the signed-in user's id; the empty constructor leaves the list
 * null, not empty, and the id at 0.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace PresentationLayer.APIDTOs
{
    public class Api_CaseNotes : ApiDTO
    {
        #region Constructors
        public Api_CaseNotes() : base() => this.cn = null;
      
        public Api_CaseNotes(List<DTO_CaseNote> cnew) : base() => this.cn = cnew;
        #endregion

        public List<DTO_CaseNote> cn { get; set; }
        public int SignedInUserId { get; set; }
    }
}
