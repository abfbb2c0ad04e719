/*
 * Entry point. It sets up logging, then either runs a one-off environment check when --detectEnv
 * is among the arguments, or registers Chrome and Edge, starts the log-upload thread and listens
 * for native messages. For "--detectEnv isite ip dsn user pw", "isite" becomes PACSType and the
 * full argument list is passed along.
 */
using FoundationsNativeMessaging;
using ValtaTo.CommonPlatform;
using NativeMessaging;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using FoundationsNativeMessagingApp;

namespace FoundationsNativeMessagingHost
{
    class Program
    {
        private static readonly string[] AllowedOrigins = new string[] { "chrome-extension://EXTENSION_ID_PLACEHOLDER/" };
        private static readonly string Description = "Foundations Native Messaging Host";
        private static Host Host = null;

        static void Main(string[] args)
        {
            Log.Active = true;
            // If setup fails, logging is switched off and the startup line is not written.
            bool success = Log.CreateSetup();
            if (success)
            {
                Log.init();
                Log.LogMessage(null, null, String.Format("Starting Foundaions Native Messaging App ({0})...", Assembly.GetExecutingAssembly().GetName().Version));
            }
            else
            {
                Log.Active = false;
            }

            if (args.Contains("--detectEnv"))
            {
                Host = new FoundationsHost();
                Host.DetectEnvironment(args[args.ToList().IndexOf("--detectEnv")+1],args.ToList());
                return;
            }
            
            Host = new FoundationsHost();
            Host.SupportedBrowsers.Add(ChromiumBrowser.GoogleChrome);
            Host.SupportedBrowsers.Add(ChromiumBrowser.MicrosoftEdge);
            // The upload loop never ends and runs on a foreground thread, which keeps the process
            // alive even if Listen returns.
            Thread thread = new Thread(new ThreadStart(Host.UploadLogs));
            thread.Start();
            Host.Listen(false);
        }
    }
}
