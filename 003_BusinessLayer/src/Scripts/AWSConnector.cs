/*
 * Moves files between local disk and an S3 bucket using temporary credentials from a token
 * service. setup reads a region and a key pair from JSON into fields. obtainSessionCredentials
 * then fetches session credentials and the bucket name, either from an HTTP token endpoint or, in
 * any other mode, from TokenVendorBL using the configured key pair. uploadFile and deleteFile
 * build their S3 clients from the session credentials, while downloadFile and listFiles build
 * theirs from the configured key pair. All four read the bucket and the shared s3Config, so setup
 * and then obtainSessionCredentials must run first.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Concrete class to allow operations on AWS Platforms.
    /// </summary>
    public class AWSConnector : CloudConnector
    {
        /// <summary>
        /// Shared by every S3 client this instance creates; setup sets its region and uploadFile
        /// sets its timeout.
        /// </summary>
        private AmazonS3Config s3Config = new AmazonS3Config();
        /// <summary>
        /// Temporary credentials stored by obtainSessionCredentials; uploadFile and deleteFile sign
        /// their requests with them.
        /// </summary>
        private SessionAWSCredentials sessionCredentials;
        private HLToken hlToken;
        private string authBucketName;
        /// <summary>
        /// Credential expiry as DateTime ticks, set only in the roundtrip branch of
        /// obtainSessionCredentials.
        /// </summary>
        private long authExpiresOn;

        //key and password are needed as its in json configs
        private string accesskey;
        /// <summary>
        /// Both keys are filled by setup, used by downloadFile and listFiles to build their
        /// clients, and sent to TokenVendorBL in self-updater mode.
        /// </summary>
        private string secretkey;
        /// <summary>
        /// Bucket name taken from the token response; every S3 request in this class targets it.
        /// </summary>
        private string bucket;

        /// <summary>
        /// Sets up the credentials and everything else.
        /// </summary>
        public void setup(JObject setupConfiguration)
        {
            JToken valAuto = string.Empty;

            // The region changes only when the "region" key exists: a non-null value is resolved
            // as a system name such as us-west-2, otherwise US East 1 is used, and a missing key
            // leaves s3Config's region untouched.
            if (setupConfiguration.TryGetValue("region", out valAuto))
            {
                s3Config.RegionEndpoint = valAuto != null ? Amazon.RegionEndpoint.GetBySystemName(valAuto.ToString()) : Amazon.RegionEndpoint.USEast1;
            }

            // Missing keys leave the key pair as empty strings rather than null.
            accesskey = setupConfiguration.TryGetValue("accesskey", out valAuto) ? valAuto.ToString() : string.Empty;
            secretkey = setupConfiguration.TryGetValue("secretkey", out valAuto) ? valAuto.ToString() : string.Empty;
        }

        /// <summary>
        /// Obtains Session Credentials which would be used in when processing the actions - downloading, uploading etc.
        /// </summary>
        public void obtainSessionCredentials(string mode = "roundtrip")
        {
            //Check the who is calling - If UI has given mode as selfupdater then pass mode along else pass "" (blank)
            if (mode == "roundtrip")
            {
                // Roundtrip mode posts the customer GUID and local IP as JSON to
                // API/v3/TokenVendor/getToken under the base address from the
                // EntityFrameworkConfiguration setting, blocking on .Result until the reply
                // arrives.
                TracerHelper.Info("Get authentication token online", "Platform", "obtainSessionCredentials");
                DTO_HLClientInfo clientInfo = new DTO_HLClientInfo();
                clientInfo.CustomerGuid = Helper.GetNodeConfigurationAppSetting("AppCustomerGuid");
                clientInfo.IPAddress = Helper.GetIPAddress();

                string baseaddress = Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.EntityFrameworkConfiguration) + "API/v3/TokenVendor/getToken";
                var content = JsonConvert.SerializeObject(clientInfo);
                var buffer = System.Text.Encoding.UTF8.GetBytes(content);
                var byteContent = new ByteArrayContent(buffer);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.EntityFrameworkConfiguration));
                var response = httpClient.PostAsync("API/v3/TokenVendor/getToken", byteContent).Result;

                HLToken response1 = new HLToken();

                if (response.IsSuccessStatusCode)
                {
                    var temp = response.Content.ReadAsStringAsync().Result;
                    // The token sits under the response's "data" property, so the body is parsed
                    // as a JObject and only that part is deserialized into HLToken.
                    var parsed = JObject.Parse(temp);
                    var tempdata1 = parsed.GetValue("data").ToString();


                    response1 = JsonConvert.DeserializeObject<HLToken>(tempdata1.ToString());
                }
                else
                {
                    // Any non-success status stops here, so the credentials and bucket are
                    // replaced only after a successful reply; a 401, for example, reads "Token
                    // service returned 401 (Unauthorized)."
                    throw new FoundationsException($"Unable to get Credentials. Token service returned {(int)response.StatusCode} ({response.StatusCode}).", "Please check HLCustomer or AWS Configurations");
                }

                // Credentials and bucket are overwritten on each call, so every later operation
                // uses the newest token and bucket.
                sessionCredentials = new Amazon.Runtime.SessionAWSCredentials(response1.Credentials.AccessKeyId, response1.Credentials.SecretAccessKey, response1.Credentials.SessionToken);
                TracerHelper.Info("Got authentication token successfully", "Platform", "obtainSessionCredentials");
                bucket = response1.BucketName;
                // The expiration is treated as Pacific Standard Time and converted to UTC; if the
                // helper returns no value, the raw Expiration ticks are stored unconverted.
                DateTime? expirationUtc = Helper.ConvertDateTimeConfigToUTC(response1.Credentials.Expiration, "Pacific Standard Time");
                if (expirationUtc.HasValue)
                {
                    authExpiresOn = expirationUtc.Value.Ticks;
                }
                else
                {
                    authExpiresOn = response1.Credentials.Expiration.Ticks;
                }
            }
            //Adding else part since we need to support selfupdater from UI without a valid token and HLCustomer
            else //Added for supporting download from UI section
            {
                // Any mode other than "roundtrip" identifies itself as "Self-Updater" and asks
                // TokenVendorBL for a token with the key pair from setup instead of the HTTP post;
                // authExpiresOn is left as it was.
                DTO_HLClientInfo _clientInfo = new DTO_HLClientInfo();
                _clientInfo.CustomerGuid = "Self-Updater";
                _clientInfo.ListenerGuid = "Self-Updater";
                _clientInfo.IPAddress = Helper.GetIPAddress();
                TracerHelper.Info("Self-Updater: Got IP", "Platform", "obtainSessionCredentials");
                HLToken response = TokenVendorBL.getTemporaryToken(_clientInfo, accesskey, secretkey);

                // A null AccessKeyId is the only failure signal checked on this path.
                if (response.Credentials.AccessKeyId == null)
                {
                    throw new FoundationsException("Unable to get Credentials.", "Please check HLCustomer or AWS Configurations");
                }
                sessionCredentials = new Amazon.Runtime.SessionAWSCredentials(response.Credentials.AccessKeyId, response.Credentials.SecretAccessKey, response.Credentials.SessionToken);

                bucket = response.BucketName;
            }
        }

        /// <summary>
        /// Uploads a file to the cloud
        /// </summary>
        /// <param name="fileLocation">The physical file location</param>
        /// <param name="cloudIdentifier">Cloud Item Identifier, in S3 Bucket, it would be the Key</param>
        public async Task uploadFile(string fileLocation, string cloudIdentifier)
        {
            bool uploadOpnStatus = false;
            try
            {
                AmazonS3Client s3Client = new AmazonS3Client(sessionCredentials, s3Config);
                // One hour, as TicksPerHour ticks, is written to the shared config's timeout.
                s3Config.Timeout = new TimeSpan(TimeSpan.TicksPerHour);

                PutObjectRequest putObjRequest = new PutObjectRequest();
                putObjRequest.BucketName = bucket;
                // Objects are stored without server-side encryption in the Standard class, with
                // the local file read from FilePath and stored under cloudIdentifier as the key.
                putObjRequest.ServerSideEncryptionMethod = ServerSideEncryptionMethod.None;
                putObjRequest.StorageClass = S3StorageClass.Standard; //The default is STANDARD

                putObjRequest.FilePath = fileLocation;
                putObjRequest.Key = cloudIdentifier;
                await s3Client.PutObjectAsync(putObjRequest);
                uploadOpnStatus = true;
            }
            catch (Amazon.Runtime.AmazonClientException acex)
            {
                // SDK client and service errors are logged and handed to
                // ErrorHandler.AppHandleError; any other exception becomes a FoundationsException
                // carrying the original message.
                TracerHelper.Error("Error with Amazon Client Configuration: " + acex.Message, "Platform", "uploadFile");
                ErrorHandler.AppHandleError(acex);
            }
            catch (AmazonS3Exception as3ex)
            {
                TracerHelper.Error("Error with Amazon S3 Configuration: " + as3ex.Message, "Platform", "uploadFile");
                ErrorHandler.AppHandleError(as3ex);
            }
            catch (Exception e)
            {
                throw new FoundationsException("Generic error while uploading to AWS S3: " + e.Message);
            }

            // The success trace is written only when PutObjectAsync completed without throwing.
            if (uploadOpnStatus)
            {
                TracerHelper.Info("Uploaded data on S3: ", "Platform", "uploadFile");
            }
        }

        /// <summary>
        /// Download a file from given location
        /// </summary>
        /// <param name="cloudIdentifier"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<string> downloadFile(string cloudIdentifier, string downloadPath, CloudFileDownloadOverwriteOptions overwrite = CloudFileDownloadOverwriteOptions.DO_NOT_OVERWRITE)
        {
            try
            {
                string loadFileDownloadPath = Helper.GetNodeConfigurationAppSetting(key: Helper.AppSetting.LoadFileDownloadPath);
                // Authenticates with the key pair from setup, not with the session credentials.
                AmazonS3Client s3Client = new AmazonS3Client(accesskey, secretkey, s3Config);

                GetObjectRequest getObjRequest = new GetObjectRequest();
                getObjRequest.BucketName = bucket;
                getObjRequest.Key = cloudIdentifier;
                // The request keeps the slash-separated key; only the local copy becomes a
                // backslash path, appended to downloadPath with no separator added, so
                // downloadPath C:\dl\ and key in/a.csv give C:\dl\in\a.csv.
                cloudIdentifier = cloudIdentifier.Replace("/", "\\");

            using (GetObjectResponse getObjResponse = await s3Client.GetObjectAsync(getObjRequest))
            {
                    //3. Download file.
                    string destnFullFileName = downloadPath + cloudIdentifier;
                    //check existence first&&overwrite.
                    try
                    {
                        // The file name serves as a search pattern in the target folder, and on a
                        // match the path returned by the file system replaces the destination, so
                        // that path is what gets deleted or reported.
                        string[] files = Directory.GetFiles(Path.GetDirectoryName(destnFullFileName), Path.GetFileName(destnFullFileName));
                        if (files.Length != 0)
                        {
                            destnFullFileName = files[0];
                            // With OVERWRITE the existing file is deleted before writing; with
                            // DO_NOT_OVERWRITE a FoundationsException is raised and nothing is
                            // written.
                            if (overwrite == CloudFileDownloadOverwriteOptions.OVERWRITE)
                            {
                                if (File.Exists(destnFullFileName))
                                {
                                    File.Delete(destnFullFileName);
                                    TracerHelper.Info("File already exists, deleted.", "Platform", "downloadFile");
                                }
                            }
                            else
                            {
                                throw new FoundationsException($"CloudConnector (AWS) Downloader: File already exists ({destnFullFileName}).", "Did you want to set Overwrite flag to true?");
                            }

                        }
                    }
                    catch (DirectoryNotFoundException dex) { }
                    catch (FoundationsException) { throw; }
                    catch (Exception e) { throw e; }
                    // When the target folder was missing, the DirectoryNotFoundException from the
                    // search is ignored and execution goes straight to this write; append is
                    // false.
                    await getObjResponse.WriteResponseStreamToFileAsync(destnFullFileName, false,new System.Threading.CancellationToken()).ConfigureAwait(continueOnCapturedContext: false);
                    string logmessage = $"File downloaded successfully. {destnFullFileName}";
                    TracerHelper.Info(logmessage, "Platform", "downloadFile");
                    return destnFullFileName;
                }   // using
            }
            catch (Amazon.Runtime.AmazonClientException acex)
            {
                TracerHelper.Error("Error with Amazon Client Configuration: " + acex.Message, "Platform", "downloadFile");
                ErrorHandler.AppHandleError(acex);
            }
            catch (AmazonS3Exception as3ex)
            {
                TracerHelper.Error("Error with Amazon S3 Configuration: " + as3ex.Message, "Platform", "downloadFile");
                ErrorHandler.AppHandleError(as3ex);
            }
            catch (FoundationsException fex)
            {
                // A FoundationsException, such as the file-exists case, is logged, passed to
                // AppHandleError and rethrown unchanged; other non-SDK errors are wrapped in a new
                // FoundationsException.
                TracerHelper.Error("Foundations Exception was thrown: " + fex.Message, "Platform", "downloadFile");
                ErrorHandler.AppHandleError(fex);
                throw fex; // do not handle it any further
            }
            catch (Exception e)
            {
                TracerHelper.Error("Generic error while downloading from AWS S3: " + e.Message, "Platform", "downloadFile");
                ErrorHandler.AppHandleError(e);
                throw new FoundationsException("Generic error while downloading from AWS S3: " + e.Message);

            }
            // Reached only when one of the two SDK handlers returns normally, so downloadFile
            // throws rather than returning without a path.
            throw new FoundationsException("Unexpected error while downloading from AWS S3: ");
        }

        /// <summary>
        /// Deletes the object keyed folder/file, so "logs" and "a.txt" give "logs/a.txt", signing
        /// with the session credentials and blocking on the async call; error handling follows
        /// uploadFile.
        /// </summary>
        public void deleteFile(string folder, string file)
        {
            try
            {
                AmazonS3Client s3Client = new AmazonS3Client(sessionCredentials, s3Config);
                var deleteObjRequest = new DeleteObjectRequest();
                deleteObjRequest.BucketName = bucket;
                deleteObjRequest.Key = string.Format("{0}/{1}", folder, file);
                var response = s3Client.DeleteObjectAsync(deleteObjRequest).Result;
            }
            catch (Amazon.Runtime.AmazonClientException acex)
            {
                TracerHelper.Error("Error with Amazon Client Configuration: " + acex.Message, "Platform", "deleteFile");
                ErrorHandler.AppHandleError(acex);
            }
            catch (AmazonS3Exception as3ex)
            {
                TracerHelper.Error("Error with Amazon S3 Configuration: " + as3ex.Message, "Platform", "deleteFile");
                ErrorHandler.AppHandleError(as3ex);
            }
            catch (Exception e)
            {
                throw new FoundationsException("Generic error while downloading from AWS S3: " + e.Message);
            }
        }

        /// <summary>
        /// Uses the key pair from setup and one ListObjects call with path as the key prefix,
        /// returning one CloudItem per object in that single response.
        /// </summary>
        public async Task<List<CloudItem>> listFiles(string path)
        {
            List<CloudItem> retList = new List<CloudItem>();
            try
            {
                AmazonS3Client s3Client = new AmazonS3Client(accesskey, secretkey, s3Config);

                ListObjectsRequest request = new ListObjectsRequest();
                request.BucketName = bucket;
                request.Prefix = path;
                var response = await s3Client.ListObjectsAsync(request);
                foreach (var item in response.S3Objects)
                {
                    // Name is the full object key, _key holds the ETag, and URI joins bucket, path
                    // and key with slashes.
                    retList.Add(new CloudItem { Name = item.Key, _key = item.ETag, URI = new Uri(string.Format("s3://{0}/{1}/{2}", item.BucketName, path, item.Key)) });
                }
            }
            catch(Amazon.Runtime.AmazonClientException acex)
            {
                TracerHelper.Error("Error with Amazon Client Configuration: " + acex.Message, "Platform", "listFiles");
                ErrorHandler.AppHandleError(acex);
            }
            catch(AmazonS3Exception as3ex)
            {
                TracerHelper.Error("Error with Amazon S3 Configuration: " + as3ex.Message, "Platform", "listFiles");
                ErrorHandler.AppHandleError(as3ex);
            }
            catch(Exception e)
            {
                throw new FoundationsException("Generic error while uploading to AWS S3: " + e.Message);
            }

            return retList;
        }

    }

    /// <summary>
    /// Describes one object as filled in by listFiles.
    /// </summary>
    public class CloudItem
    {
        public string Name { get; set; }
        public string _key { get; set; }
        public Uri URI { get; set; }
    }
}
