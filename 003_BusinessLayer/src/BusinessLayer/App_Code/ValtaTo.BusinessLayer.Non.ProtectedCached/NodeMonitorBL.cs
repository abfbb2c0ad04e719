/*
 * Monitors this node's health and looks up node records through the data layer. Initialize reads
 * the MasterNode setting, hands it to the data layer, starts one background health-check thread
 * and schedules an SSL certificate check for an hour later. The health-check thread wakes every 30
 * minutes, and once per daily window it checks whether the "Foundations Node Monitor" Windows
 * service is running. The SSL check opens a TLS connection to the configured application URL,
 * reads the certificate's expiry and sends a critical email when expiry is near or validation
 * fails. The instance methods DiscoverNode and AddNodeResourceStatistic pass straight through to
 * the data layer.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Net.Security;
using System.Net.Sockets;

namespace ValtaTo.BusinessLayer
{
    public class NodeMonitorBL
    {
        /// <summary>
        /// Doubles as the key into Validation_err_message_hints, so a caller can look up the hint
        /// for this error.
        /// </summary>
        public const string ERR_NODE_NOTREGISTERED = "Node with the GUID not configured";
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>()
        {
            { ERR_NODE_NOTREGISTERED , "Please contact administrator to configure the node information in Master" }
        };

        /// <summary>
        /// Checked for null in Initialize so that repeated calls in the same process never start a
        /// second health-check thread.
        /// </summary>
        private static Thread healthcheck;
        /// <summary>
        /// Set only when the thread is interrupted, which ends the loop.
        /// </summary>
        private static bool threadStop = false;
        /// <summary>
        /// Start hour of a three-hour local-time window in which the service check runs.
        /// </summary>
        private static int healthcheckTime = 0;
        /// <summary>
        /// Keeps the check to once per window and is cleared once the hour leaves the window.
        /// </summary>
        private static bool healthcheckDone = false;
        public static bool isMasternode = false;

        public static void Initialize()
        {
            // The (bool) cast needs the returned object to be a boxed bool; any other value throws
            // InvalidCastException.
            isMasternode = (bool)AppSettingBL.GetAppSettingValue("MasterNode", "False", false);
            DataLayer.MasterNodeMonitorDAL.initialize((bool)AppSettingBL.GetAppSettingValue("MasterNode", "False", false));

            // With 1 the window covers hours 1, 2 and 3, which is 01:00 to 03:59 local time.
            healthcheckTime = 1;
            if (healthcheck == null)
            {
                healthcheck = new Thread(healthcheckThread);
                try
                {
                    healthcheck.Start();
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "exception in HealthCheck Thread: ");
                    healthcheck.Interrupt();
                    healthcheck.Join();
                }
            }
            // This block sits outside the null check above, so each call to Initialize schedules
            // one more SSL check an hour later.
            Task.Delay(TimeSpan.FromHours(1)).ContinueWith(_ =>
            {
                Thread sslCheckThread = new Thread(CheckSSLCertificateAndSendEmail);
                try
                {
                    sslCheckThread.Start();
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "exception in SSL Check Thread: ");
                    sslCheckThread.Interrupt();
                    sslCheckThread.Join();
                }
            });

        }

        private static void healthcheckThread()
        {
            //block until foundationsweb is ready
            AppSettingBL.WaitForCriticalBootStrap();

            while (!threadStop)
            {
                try
                {
                    int currenthour = DateTime.Now.Hour;
                    // Because the loop sleeps 30 minutes, several passes fall inside the
                    // three-hour window, and healthcheckDone lets only the first of them do the
                    // check.
                    if (currenthour >= healthcheckTime && currenthour < (healthcheckTime + 3) && !healthcheckDone)
                    {

                        // If no service has this exact name, nothing is audited or reported, but
                        // the window is still marked done.
                        bool serviceExists = ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.Equals("Foundations Node Monitor"));
                        if (serviceExists)
                        {
                            ServiceController nodeMonitorService = new ServiceController("Foundations Node Monitor");
                            string status = nodeMonitorService.Status.ToString();
                            if (status.Equals("Running"))
                            {
                                AuditBL.AddAudit(null, AuditType.NodeMonitorCheck, "Node monitor status: Running");
                            }
                            else
                            {
                                //email warning to support
                                ErrorHandler.AppHandleError(new Exception("Node Monitor not running"), "HealthCheck thread");
                            }
                        }
                        healthcheckDone = true;
                    }

                    // Clearing the flag outside the window lets the next day's window run the
                    // check again.
                    if ((currenthour < healthcheckTime || currenthour >= (healthcheckTime + 3)) && healthcheckDone)
                    {
                        healthcheckDone = false;
                    }
                    Thread.Sleep(1000 * 60 * 30);
                }
                catch (System.Threading.ThreadInterruptedException ex)
                {
                    // An interrupt ends the loop, but only after the 5-minute sleep below.
                    threadStop = true;
                    ErrorHandler.AppHandleError(ex, "Interruption: exception in HealthCheck Thread: ");
                    Thread.Sleep(1000 * 60 * 5);
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "exception in HealthCheck Thread: ");
                    Thread.Sleep(1000 * 60 * 30);
                }
            }
        }

        public DTO_NodeDetails DiscoverNode(string guid, string ip)
        {
            var results = DataLayer.MasterNodeMonitorDAL.DiscoverNode(Helper.ConvertToGuid(guid), ip);
            // Only the first match is used, and a null first row counts as a failed discovery.
            if (results.Count() > 0 && results[0] != null)
            {
                return results[0];
            }

            TracerHelper.Error(string.Format("Node Monitor: Node Discovery for Node GUID {0} IP {1} failed", guid, ip), "Platform", nameof(DiscoverNode));
            return null;
        }


        public bool AddNodeResourceStatistic(DTO_NodeStatistics Statistic)
        {
            return DataLayer.MasterNodeMonitorDAL.AddNodeResourceStatistic(Statistic);
        }

        public static void CheckSSLCertificateAndSendEmail()
        {
            try
            {
                NodeMonitorBL nodeMonitorBL = new NodeMonitorBL();
                string url = Helper.GetNodeConfigurationAppSetting("ApplicationFullURL");
                DateTime expiryDate = nodeMonitorBL.GetSSLCertificateExpiry(url);
                // The cast truncates, so 14.9 days left gives 14. When the expiry lookup fails it
                // returns DateTime.MinValue, which gives a large negative number, so the email is
                // sent in that case too.
                int daysBeforeExpiry = (int)(expiryDate - DateTime.Now).TotalDays;
                if (daysBeforeExpiry < 15)
                {
                    string body = string.Format("SSL certificate for the node at URL '{0}' is about to expire. {1} days remaining until expiration.", url, daysBeforeExpiry);
                    ErrorHandler.SendCriticalEmail("SSL Certificate about to Expire", body);
                }


            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Error checking SSL certificate");
            }
        }

        private DateTime GetSSLCertificateExpiry(string url)
        {
            try
            {
                // Disposing the client closes the connection after the certificate is read or when
                // an exception is thrown.
                using (var client = new TcpClient())
                {
                    // Parse the hostname and port from the URL
                    var uri = new Uri(url);
                    string hostname = uri.Host;
                    int port = uri.Port;

                    // Connect to the host and port of the URL
                    client.Connect(hostname, port);

                    // Wrap the TCP connection in SSL/TLS
                    using (SslStream sslStream = new SslStream(client.GetStream(), false, ValidateServerCertificate, null))
                    {
                        // Authenticate SSL connection
                        sslStream.AuthenticateAsClient(new Uri(url).Host);

                        // Retrieve the expiry date of the SSL certificate
                        X509Certificate2 certificate = new X509Certificate2(sslStream.RemoteCertificate);
                        // NotAfter is in local time, which matches the DateTime.Now subtraction in
                        // CheckSSLCertificateAndSendEmail.
                        return certificate.NotAfter;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Error getting SSL certificate expiry");
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns true only when there are no policy errors and the certificate has not passed
        /// NotAfter. Every rejection also sends its own critical email.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    // Certificate is valid, check if it has expired
                    X509Certificate2 cert = certificate as X509Certificate2;
                    // If the certificate is not an X509Certificate2, the as-cast gives null and
                    // the expiry check is skipped, so it is accepted.
                    if (cert != null && cert.NotAfter < DateTime.Now)
                    {
                        // Certificate has expired, send email
                        string body = string.Format("SSL certificate has expired for URL: {0}", cert.Subject);
                        ErrorHandler.SendCriticalEmail("SSL Certificate Expired", body);
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Certificate is not valid, send email
                    string body = string.Format("SSL Policy Error: {0}", sslPolicyErrors.ToString());
                    ErrorHandler.SendCriticalEmail("SSL Policy Error", body);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Error validating SSL certificate");
                return false;
            }

        }
    }
}
