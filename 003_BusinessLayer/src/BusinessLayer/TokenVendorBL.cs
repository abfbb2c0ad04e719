/*
 * Issues short-lived AWS STS federation credentials that limit a client to one S3 bucket, after
 * TokenVendorDAL looks up that client's bucket and user name. Upload tokens get full access to the
 * bucket's objects, while download tokens are read-only. Initialize prepares the DAL and starts
 * one background thread that asks the DAL to clean up once per night window.
 * GenerateFoundationsToken checks a caller's IP and secret key against the configured external
 * sources, then registers a new GUID token in TokenStore.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using System.Diagnostics;
using Amazon.SecurityToken;
using Amazon.S3;
using Amazon.S3.Transfer;
using Amazon.SecurityToken.Model;
using System.Threading;
using ValtaTo.Utilities;

namespace ValtaTo.BusinessLayer
{
    public class TokenVendorBL
    {
        private static Thread cleanup = null;
        private static bool threadStop = false;
        /// <summary>
        /// Start hour of the cleanup window; Initialize sets it to 1, so the window covers hours 1
        /// through 3.
        /// </summary>
        private static int cleanupTime = 0;
        /// <summary>
        /// Records whether tonight's cleanup has already succeeded, so it runs only once per
        /// window.
        /// </summary>
        private static bool cleanupDone = false;
        public const string ERR_AWSACCESSKEY_NOT_FOUND = "AWS access key is empty";
        public const string ERR_AWSSECRECTKEY_NOT_FOUND = "AWS secret key is empty";
        public static Dictionary<String, String> Validation_err_message_hints = new Dictionary<string, string>()
        {
            {TokenVendorBL.ERR_AWSACCESSKEY_NOT_FOUND,"Try again."},
            {TokenVendorBL.ERR_AWSSECRECTKEY_NOT_FOUND,"Try again after sometime."}
        };

        public static void Initialize()
        {
            try
            {
                TokenVendorDAL.Initialize();

                cleanupTime = 1;
                // The null check starts the thread only once per process, even if Initialize runs
                // again. If Start throws, the error is handled and the thread is then interrupted
                // and joined.
                if (cleanup == null)
                {
                    cleanup = new Thread(cleanupThread);
                    try
                    {
                        cleanup.Start();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.AppHandleError(ex, "exception in cleanup Thread: ");
                        cleanup.Interrupt();
                        cleanup.Join();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in TokenVendorBL Initialize: ");
                throw ex;
            }
        }

        private static void cleanupThread()
        {
            // Blocks until the application's critical bootstrap is done, before the DAL is
            // touched.
            AppSettingBL.WaitForCriticalBootStrap();
            while (!threadStop)
            {
                try
                {
                    int hour = DateTime.Now.Hour;

                    // With cleanupTime 1, cleanup runs at hour 1, 2 or 3. If Cleanup returns
                    // false, cleanupDone stays false, and the next 30-minute pass retries within
                    // the window.
                    if (hour >= cleanupTime && hour < (cleanupTime + 3) && cleanupDone == false)
                    {
                        cleanupDone = TokenVendorDAL.Cleanup();
                    }

                    // The flag resets only at hour 0 or from hour 5 on. At hour 4 nothing happens,
                    // and the next night's run is re-armed after that.
                    if ((hour < cleanupTime || hour > (cleanupTime + 3)) && cleanupDone == true)
                    {
                        cleanupDone = false;
                    }

                    /* resume check after 30 minutes */
                    System.Threading.Thread.Sleep(1000 * 60 * 30);
                }
                catch (ThreadInterruptedException tiex)
                {
                    // An interrupt sets threadStop, so the loop exits after a five-minute pause.
                    threadStop = true;
                    ErrorHandler.AppHandleError(tiex, "Interruption: exception in cleanup Thread: ");
                    System.Threading.Thread.Sleep(1000 * 60 * 5);
                }
                catch (Exception ex)
                {
                    // Threads should not bail out by exceptions. Let it indefinitely run.
                    ErrorHandler.AppHandleError(ex, "exception in cleanup Thread: ");
                    System.Threading.Thread.Sleep(1000 * 60 * 30);
                }
            }
        }

        /// <summary>
        /// Returns an HLToken with bucket, credentials and crypto settings when the DAL reports
        /// status 1. In any other case, or when a call throws, the token is returned as constructed
        /// and the error is only traced.
        /// </summary>
        public static HLToken getTemporaryToken(DTO_HLClientInfo info, string accesskey, string secretkey)
        {
            HLToken token = new HLToken();
            Stopwatch sw = new Stopwatch();

            try
            {
                var tokenHelper = TokenVendorDAL.getTemporaryToken(info);

                TracerHelper.Info("Self-Updater: Got Temporary Token");

                if (tokenHelper.statuscode == 1)
                {
                    sw.Restart();

                    // Credentials come from the US West 1 STS endpoint and last one hour. .Result
                    // blocks this thread until the service answers.
                    var tokkenservclient = new AmazonSecurityTokenServiceClient(accesskey, secretkey, Amazon.RegionEndpoint.USWest1);
                    var fedtokkenreq = new GetFederationTokenRequest();

                    // 60 minutes * 60 secs
                    fedtokkenreq.DurationSeconds = 3600;
                    fedtokkenreq.Name = tokenHelper.username;

                    // Grants every S3 action, but only on objects inside tokenHelper.bucket, not
                    // on the bucket itself.
                    string policy = @"{
									""Statement"": [
									{
										""Effect"": ""Allow"",
										""Action"": ""s3:*"",
										""Resource"":""arn:aws:s3:::" + tokenHelper.bucket + @"/*""
									}
									]
								}";

                    fedtokkenreq.Policy = policy;

                    var fedtokkenres = tokkenservclient.GetFederationTokenAsync(fedtokkenreq).Result;
                    var credentials = fedtokkenres.Credentials;
                    TracerHelper.Info("Self-Updater: Got Credentials");

                    sw.Stop();
                    TracerHelper.Info(string.Format("Generated temp token in {0} msecs", sw.ElapsedMilliseconds));

                    token.BucketName = tokenHelper.bucket;
                    token.Credentials = credentials;
                    token.StatusCode = 1;
                    token.StatusMessage = string.Empty;
                    token.crypto = tokenHelper.crypto;
                    // Whether the client deletes files after upload comes from the node's
                    // DeleteAfterUpload setting.
                    token.delafterupload = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting("DeleteAfterUpload"));
                }

            }
            catch (Exception ex)
            {
                TracerHelper.Error("Exception in TokenVendorBL.getTemporaryToken: " + ex);
            }

            return token;
        }
        
        /// <summary>
        /// Download counterpart of getTemporaryToken. It returns listener info instead of crypto
        /// and delete settings, and handles failures the same way.
        /// </summary>
        public static HLToken getDownloadTemporaryToken(DtoSend info, string accesskey, string secretkey)
        {
            HLToken token = new HLToken();
            Stopwatch sw = new Stopwatch();

            try
            {
                var tokenHelper = TokenVendorDAL.getDownloadTemporaryToken(info);

                if (tokenHelper.statuscode == 1)
                {
                    sw.Restart();

                    // Unlike the upload path, the client is built from a default STS config, so no
                    // region is set here.
                    var tokkenconfig = new AmazonSecurityTokenServiceConfig();

                    var tokkenservclient = new AmazonSecurityTokenServiceClient(accesskey, secretkey, tokkenconfig);
                    var fedtokkenreq = new GetFederationTokenRequest();

                    // 60 minutes * 60 secs
                    fedtokkenreq.DurationSeconds = 3600;
                    fedtokkenreq.Name = tokenHelper.username;

                    // downloads need both the bucket itself and its objects

                    string policy = @"{
									""Statement"": [
									{
										""Effect"": ""Allow"",
										""Action"": [""s3:GetObject"", ""s3:ListBucket"", ""s3:GetBucketLocation""],
										""Resource"": [""arn:aws:s3:::" + tokenHelper.bucket + @"/*"" , ""arn:aws:s3:::" + tokenHelper.bucket + @"""]
									}
									]
								}";

                    // Only read, list and location actions are granted, so these credentials
                    // cannot write or delete objects.
                    fedtokkenreq.Policy = policy;

                    var fedtokkenres = tokkenservclient.GetFederationTokenAsync(fedtokkenreq).Result;
                    var credentials = fedtokkenres.Credentials;

                    sw.Stop();
                    TracerHelper.Info(string.Format("Generated temp token in {0} msecs", sw.ElapsedMilliseconds));

                    token.StatusCode = 1;
                    token.StatusMessage = string.Empty;
                    token.listenerinfo = tokenHelper.listenerinfo;

                    token.Credentials = credentials;
                    token.BucketName = tokenHelper.bucket;
                }

            }
            catch (Exception ex)
            {
                TracerHelper.Error("Exception in TokenVendorBL.getDownloadTemporaryToken: " + ex);
            }

            return token;
        }

        /// <summary>
        /// Throws when no external source matches the IP and secret key. Otherwise a random GUID
        /// becomes the app token, stored in memory for customerGuid until it is removed.
        /// </summary>
        public static String GenerateFoundationsToken(String clientIP, String SecretKey, String customerGuid)
        {
            DTO_HLClientInfo info = new DTO_HLClientInfo();
            info.IPAddress = clientIP;
            info.SecretKey = SecretKey;

            Boolean bExists = TokenVendorDAL.checkExternalSourceConfigExists(info);
            if (!bExists)
            {
                TracerHelper.Error("[Error] External source not recognized.");
                throw new Exception("External Source not recognized!");
            }

            String appToken = System.Guid.NewGuid().ToString();
            TokenStore.AddToken(appToken, customerGuid);
            return appToken;
        }
    }
}
