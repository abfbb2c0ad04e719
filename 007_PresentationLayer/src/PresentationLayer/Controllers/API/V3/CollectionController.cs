using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace ValtaTo.PresentationLayer.Controllers.API.V3
{
    // This class contains members that are common to all foundations collection types.
    // Where a member is specific to a collection type, don't put it here.
    public class FoundationsCollectionController : ControllerBase
    {
        


        // Default page size when paginating.
        public static int DefaultPageSize = 30;

    }


}
