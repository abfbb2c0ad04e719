using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;

namespace ValtaTo.API
{

    [Microsoft.AspNetCore.Mvc.ApiController]
    [Microsoft.AspNetCore.Mvc.Route("API/Plugin")]
    public class PluginController : Microsoft.AspNetCore.Mvc.ControllerBase
    {

        [HttpGet("updates")]
        public ActionResult getUpdatesXML()
        {
            var json = JObject.Parse(AppSettingBL.GetAppSettingValue("foundationsNativePluginConfigJSON",
                                                          "{\"crx\": \"http://plugin-host.example/EXTENSION_ID_PLACEHOLDER_main.crx\", \"version\": \"1.0.0\", \"serverIp\": \"127.0.0.1\"}"));

			string stringFileContents = $@"<?xml version='1.0' encoding='UTF-8'?>
<gupdate xmlns='http://www.google.com/update2/response' protocol='2.0'>
  <app appid='EXTENSION_ID_PLACEHOLDER'>
    <updatecheck codebase='{json.GetValue("crx")}' version='{json.GetValue("version")}' />
  </app>
</gupdate>";
			return Content(stringFileContents, "text/xml", Encoding.UTF8);
        }

        [HttpGet("regs")]
        public ActionResult getRegs()
        {
            string file = $@"Windows Registry Editor Version 5.00

[HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Google\Chrome\Extensions\EXTENSION_ID_PLACEHOLDER]
""update_url""=""{Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.applicationURL)}/API/Plugin/updates""
[HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Edge\Extensions\EXTENSION_ID_PLACEHOLDER]
""update_url""=""{Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.applicationURL)}/API/Plugin/updates""
";
            return File(Encoding.UTF8.GetBytes(file), "application/json", "ValtaTo_Extension.reg");
        }

        // Get client installer
        [HttpGet("Installer")]
        public ContentResult PluginInstaller()
        {
            string content = PluginBL.GenerateInstaller(); // call the function in the business layer to generate the installer file
            
            // return the file
            ContentResult ops = Content(content);
            ops.ContentType = "text/html; charset=UTF-8";
            return ops;
        }
    }
}
