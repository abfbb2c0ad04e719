using System.Data.Common;
using ValtaTo.DataTransferObjects;
using ValtaTo.BusinessLayer;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using IdentityModel.Client;
using ValtaTo.PresentationLayer.ControllerHelpers;

namespace ValtaTo.API
{
    [Microsoft.AspNetCore.Mvc.Route("API/Account")]
    public class AccountController : Microsoft.AspNetCore.Mvc.ControllerBase
    {

        public IActionResult GetContentGuideOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }


        private string applicationURL = Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.applicationURL);
       Response_UserSignIn userState = new Response_UserSignIn();

    }
}
