/*
 * Drives the iSite viewer through a separate executable, FoundationsISRViewer.exe.
 * initPACSViewerControl stores the connection settings and, unless told otherwise, starts that
 * process with an anonymous outbound pipe. loadOrder and close then write one JSON object per line
 * into the pipe. getClientDetails runs the same executable with --detectEnv and parses the JSON it
 * prints. The process handle and writer are static and so shared by all instances, while the pipe
 * stream belongs to each instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace FoundationsNativeMessagingApp.PacsViewers
{
    public class ISitePACSViewer : PACSViewerBase
    {
        const String ISRVIEWERPROCESSNAME = "FoundationsISRViewer.exe";
        private String serverIp;
        private String imageSuiteDSN;
        private String userName;
        private String passWord;
        /// <summary>
        /// Null until launchViewer runs on this instance; while it is null, close does nothing.
        /// </summary>
        private AnonymousPipeServerStream pipeServer = null;

        /// <summary>
        /// Static: every instance shares the last launched process, and shutdown prefers it over a
        /// search by name.
        /// </summary>
        private static Process pipeClient;
        private static StreamWriter sw;

        public ISitePACSViewer(Dictionary<String, Object> parameters = null)
        {
        }

        /// <summary>
        /// Both arguments are ignored; the viewer receives {"command":"close"}.
        /// </summary>
        public override void close(string close_accession, string close_mrn)
        {
            if (pipeServer == null)
                return;
            // AutoFlush pushes each written line into the pipe right away, rather than leaving it
            // in the writer's buffer.
            sw.AutoFlush = true;
            JObject close = new JObject();
            close.Add("command", "close");
            sw.WriteLine(JsonConvert.SerializeObject(close));
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)   // mono has no pipe drain on Linux
                pipeServer.WaitForPipeDrain();
        }

        public override void closeAll()
        {
        }

        /// <summary>
        /// Reads standard output until the process exits, then once more for any remaining text;
        /// the whole output must be a single JSON object that has versionInfo.
        /// </summary>
        public override Dictionary<String, Object> getClientDetails()
        {
            try
            {
                Process ISRViewerProcess = new Process();
                ISRViewerProcess.StartInfo.FileName = ISRVIEWERPROCESSNAME;
                ISRViewerProcess.StartInfo.Arguments = String.Format("--detectEnv {0} {1} {2} {3}",
                                        serverIp,imageSuiteDSN,userName,passWord);
                ISRViewerProcess.StartInfo.UseShellExecute = false;
                ISRViewerProcess.StartInfo.RedirectStandardOutput = true;
                var output = new StringBuilder();

                ISRViewerProcess.Start();
                while(!ISRViewerProcess.HasExited)
                {
                    output.Append(ISRViewerProcess.StandardOutput.ReadToEnd());
                }
                ISRViewerProcess.WaitForExit();
                output.Append(ISRViewerProcess.StandardOutput.ReadToEnd());
                JObject resp = JsonConvert.DeserializeObject<JObject>(output.ToString());

                return new Dictionary<string, object>() { { "versionInfo", resp.GetValue("versionInfo")} };
            }
            catch (Exception )
            {
                // Any failure, including a missing executable or output that is not JSON, becomes
                // a plain Exception, so DetectEnvironment prints its red message.
                throw new Exception("Error while detecting iSite Radiology implementation.");
            }

        }

        public override void initPACSViewerControl(Dictionary<string, object> parameters)
        {
            // All four keys are required and matched case-sensitively. When called from GoTo, they
            // must come from PACSSpecificConfiguration, because its base keys are username,
            // baseurl and sessionid. A missing key throws KeyNotFoundException.
            serverIp = (String)parameters["serverIp"];
            imageSuiteDSN = (String)parameters["imageSuiteDSN"];
            userName = (String)parameters["userName"];
            passWord = (String)parameters["passWord"];
            bool shouldLaunchViewer = true;
            // An absent launchViewer means true; if present, its value must be a bool.
            // DetectEnvironment passes false.
            shouldLaunchViewer = !parameters.ContainsKey("launchViewer")?shouldLaunchViewer:(Boolean)parameters["launchViewer"];
            if(shouldLaunchViewer)
            {
                launchViewer(serverIp,imageSuiteDSN,userName,passWord);
            }
        }

        /// <summary>
        /// The pipe must be created as inheritable and its client handle string must be taken
        /// before Start, because the child receives that handle as its first argument, followed by
        /// the four settings.
        /// </summary>
        private void launchViewer(string serverIp,string imageSuiteDSN,string userName,string passWord)
        {
            pipeClient = new Process();
            pipeClient.StartInfo.FileName = ISRVIEWERPROCESSNAME;
            pipeServer = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
            pipeClient.StartInfo.Arguments = String.Format("{0} {1} {2} {3} {4}",
                                    pipeServer.GetClientHandleAsString(),serverIp,imageSuiteDSN,userName,passWord);
            pipeClient.StartInfo.UseShellExecute = false;
            pipeClient.Start();
            sw = new StreamWriter(pipeServer);
            // Releasing the server's copy of the client handle leaves the child as the only holder
            // of the read end.
            pipeServer.DisposeLocalCopyOfClientHandle();
        }

        public override void loadOrder(Dictionary<string, object> parameters)
        {
            // Relaunches when this instance never started a viewer, the pipe is disconnected or
            // the process has exited, so the order is sent to a live viewer started with the
            // stored settings.
            if(pipeServer == null || pipeServer.IsConnected == false || pipeClient.HasExited)   // the driver started (by name, mono runs it under another)
            {
                launchViewer(serverIp, imageSuiteDSN, userName, passWord);
            }
            sw.AutoFlush = true;
            sw.WriteLine(JsonConvert.SerializeObject(parameters));
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                pipeServer.WaitForPipeDrain();
        }

        public override void setPACSConfig(Dictionary<string, object> props)
        {
            foreach (KeyValuePair<String, Object> prop in props)
            {
            }
        }
        public override void shutdown()
        {
            // GetProcessesByName takes the name without ".exe"; the first match is used only if
            // this class's own child is missing or has already exited.
            Process p = pipeClient != null && !pipeClient.HasExited ? pipeClient : Process.GetProcessesByName(ISRVIEWERPROCESSNAME.Replace(".exe", "")).FirstOrDefault();
            if (p != null)
            {
                try
                {
                    p.Kill();
                }
                catch (Exception e)
                {
                    // A failed Kill is shown in a message box and does not propagate to the host.
                    MessageBox.Show(e.Message);
                }

            }
        }
    }
}
