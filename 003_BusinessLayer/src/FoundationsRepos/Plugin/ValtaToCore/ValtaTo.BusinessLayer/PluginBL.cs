/*
 * Builds a native-messaging installer once on a background thread and reports its progress as an
 * HTML string. Initialize starts the thread only while the static field is null; the thread waits
 * for the critical bootstrap and two more seconds, then runs GenerateInstaller. That method reads
 * the PACS configuration and plugin settings, fills two templates under
 * FoundationsNativeMessagingApp in the working directory, runs the build batch through cmd.exe and
 * checks the produced executable's timestamp. The message is only traced, and failures become
 * message text instead of exceptions.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace ValtaTo.BusinessLayer
{
	public class PluginBL
	{
		public const string ERR_ADD_AUDIT = "Add Audit not working";
		/// <summary>
		/// Holds the generator thread; once it is set, later Initialize calls start nothing.
		/// </summary>
		public static Thread GenerateInstallerThread;
		public static void Initialize()
		{
			try {
				if (GenerateInstallerThread == null){
					GenerateInstallerThread = new Thread(GenerateInstallerWrapper);
					GenerateInstallerThread.Start();
				}
			} catch (Exception ex)
			{
				ErrorHandler.AppHandleError(ex, "exception in PlugInBL Initialize: ", "", "");
				throw ex;
			}
		}
		public static void GenerateInstallerWrapper(){
			AppSettingBL.WaitForCriticalBootStrap();
			Thread.Sleep(2000);
			// The returned HTML status text, whether success or error, is only written to the
			// trace log.
			String pluginMessage = GenerateInstaller();
			TracerHelper.Info(pluginMessage, "Platform", "GenerateInstallerWrapper");
		}
		public static String GenerateInstaller(){
			String returnMessage = "";
			try {
				JObject pacsConfig = JObject.Parse(AppSettingBL.GetAppSettingValue("PACS Configuration", "{}", false));
				
				// The first top-level key of the PACS configuration, lowercased, selects the PACS
				// type; the default "{}" has no properties, so the result is null and the else
				// branch reports an invalid type.
				String firstProperty = pacsConfig?.Properties().FirstOrDefault()?.Name?.ToString()?.ToLower();;
				// A missing type and one specific type name both skip installer generation.
				if (firstProperty != null && firstProperty != "visage"){
					returnMessage += "Gathering AppSettings...<br/>";
					// The fallback JSON is used only when the setting is absent; values are read
					// by key and are null if the stored JSON lacks them.
					JObject foundationsNativePluginConfigJSON = JObject.Parse(AppSettingBL.GetAppSettingValue("foundationsNativePluginConfigJSON", "{\"crx\": \"http://plugin-updates.example/EXTENSION_ID_main.crx\", \"version\": \"1.0.0\", \"serverIp\": \"127.0.0.1\", \"update_url\": \"https://plugin-updates.example/API/Plugin/updates\"}", false));
					String serverIp = (string)foundationsNativePluginConfigJSON.GetValue("serverIp");
					String update_url = (string)foundationsNativePluginConfigJSON.GetValue("update_url");

					returnMessage += "Generating Windows Host File...<br/>";
					StreamReader sr = new StreamReader(Directory.GetCurrentDirectory() + "\\FoundationsNativeMessagingApp\\updateWinHost.bat.template"); 
					String winHostFile = sr.ReadToEnd();
					sr.Close();
					// String.Replace substitutes every occurrence of the token; a null serverIp
					// throws here and the catch block reports it.
					winHostFile = winHostFile.Replace("$GET_SERVER_IP", serverIp.ToString());
					StreamWriter sw = new StreamWriter(Directory.GetCurrentDirectory() + "\\FoundationsNativeMessagingApp\\updateWinHost.bat"); 
					sw.Write(winHostFile);
					sw.Close();
					returnMessage += "Generated Windows Host File...<br/>";

					returnMessage += "Generating NSI File...<br/>";
					sr = new StreamReader(Directory.GetCurrentDirectory() + "\\FoundationsNativeMessagingApp\\FoundationsNativeMessagingInstaller.nsi.template");
					String nsiFile = sr.ReadToEnd();
					sr.Close();
					nsiFile = nsiFile.Replace("$UPDATE_URL", update_url);
					nsiFile = nsiFile.Replace("$BUILD_VERSION", (String)AppSettingBL.GetCachedAppSetting("buildVersion"));
					// Only two types fill the $PACSType token: one with the bare name, the other
					// with the name followed by four space-separated values from its nested
					// object, which is looked up case-insensitively. Any other type leaves the
					// token unchanged in the script.
					switch(firstProperty){
						case "intelerad":
							nsiFile = nsiFile.Replace("$PACSType", firstProperty);
							break;
						case "isite":
							JObject isite = (JObject)pacsConfig.GetValue("isite", StringComparison.OrdinalIgnoreCase);
							nsiFile = nsiFile.Replace("$PACSType", String.Format(@"{0} {1} {2} {3} {4}", 
									firstProperty,
									isite.GetValue("serverIp"),
									isite.GetValue("imageSuiteDSN"),
									isite.GetValue("userName"),
									isite.GetValue("passWord")
								)
							);
							break;
					}

					sw = new StreamWriter(Directory.GetCurrentDirectory() + "\\FoundationsNativeMessagingApp\\FoundationsNativeMessagingInstaller.nsi"); 
					sw.Write(nsiFile);
					sw.Close();
					returnMessage += "Generated NSI File...<br/>";

					returnMessage += "Calling NSIS<br/>";
					// The quoted command passes the working directory to the build batch and sends
					// its output and errors to nsis.log there; the catch block reads that log back
					// on failure.
					string makensisCmd = String.Format("\"\"{0}\\FoundationsNativeMessagingApp\\buildInstaller.bat\" \"{0}\" > \"{0}\\nsis.log\" 2>&1\"",Directory.GetCurrentDirectory());
					TracerHelper.Info("PluginsBL: NSIS Call: " + makensisCmd, "Platform", "GenerateInstaller");
					var startInfo = new ProcessStartInfo("cmd.exe", "/c " + makensisCmd);
					startInfo.CreateNoWindow = true;
					startInfo.UseShellExecute = false;
					startInfo.RedirectStandardOutput = true;
					Process process = new Process();
					process.StartInfo = startInfo;
					process.OutputDataReceived += (sender, args) => TracerHelper.Info(args.Data, "Platform", "GenerateInstaller");
					StringBuilder sb = new StringBuilder();
					
					process.Start();
					// Output is read until exit and once more after WaitForExit, and whatever was
					// captured is appended to the message.
					while(!process.HasExited){
						sb.Append(process.StandardOutput.ReadToEnd());
					}
					process.WaitForExit();
					sb.Append(process.StandardOutput.ReadToEnd());

					returnMessage += sb;
					returnMessage += "Triggered NSIS command.<br/>";


					DateTime installerTime = File.GetLastWriteTime(Directory.GetCurrentDirectory() + "/FoundationsNativeMessagingInstaller.exe");
					// Validation fails when the executable in the working directory was last
					// written more than one minute ago; a file written 90 seconds before this
					// check is reported as failed, and the download link is added either way.
					if(installerTime < DateTime.Now.AddMinutes(-1)){
						returnMessage += "<div style='color:red;'>Validation of Generated installer failed</div><br/>";
					}
					returnMessage += String.Format("Please download installer at: <p style='font-weight:bold;display:inline;'><a href='{0}/FoundationsNativeMessagingInstaller.exe'>{0}/FoundationsNativeMessagingInstaller.exe</a></p>", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.customerURL));
				}
				else
				{
					returnMessage += "Pacs Configuration in AppSettings does not have a valid PACSType";
				}
			} catch (Exception ex) {
				ErrorHandler.AppHandleError(ex, "Plugin Installer Generator", "", "");
				string installerError = string.Empty;
				// Reading the log is best effort; if it cannot be opened, the read error text is
				// shown in its place.
				try {
					var sr = new StreamReader(Directory.GetCurrentDirectory() + "\\nsis.log"); 
					installerError = sr.ReadToEnd();
					sr.Close();
				} catch (Exception readException) {
					installerError = " No nsis.log File?: " + readException.ToString();
				}
				returnMessage += ex.Message + "<div style='color:red;'>" + installerError + "</div>";
			}
			return returnMessage;
		}
	}
}
