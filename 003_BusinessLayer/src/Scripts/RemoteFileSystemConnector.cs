/*
 * Copies files to and from Windows paths under another account's identity. setup reads a user
 * name, domain and encrypted password from JSON. obtainSessionCredentials decrypts the password
 * with the EncryptionSalt app setting, logs the account on through LogonUser and keeps the
 * resulting token. uploadFile and the public downloadFile run File.Copy inside
 * WindowsIdentity.RunImpersonated with that token, so obtainSessionCredentials must succeed before
 * either is called. The interface's asynchronous downloadFile and listFiles throw
 * NotSupportedException.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;

namespace ValtaTo.BusinessLayer
{
    public class RemoteFileSystemConnector : CloudConnector
    {
        #region Security Attributes

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after a false return.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, out SafeAccessTokenHandle phToken);

        // Constants
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_LOGON_INTERACTIVE = 2;

        //Instances
        SafeAccessTokenHandle safeAccessTokenHandle;
        #endregion

        private string username;
        private string domainname;
        /// <summary>
        /// Holds the password still encrypted; it is decrypted only inside
        /// obtainSessionCredentials.
        /// </summary>
        private string password;

        #region CloudConnector Implementation
        public void setup(JObject setupConfiguration)
        {
            //Obtain Settings
            JToken s;
            username = setupConfiguration.TryGetValue("username", out s) ? s.ToString() : String.Empty;
            domainname = setupConfiguration.TryGetValue("domain", out s) ? s.ToString() : String.Empty;
            // Missing keys become empty strings; the password comes from the "encryptedpassword"
            // key.
            password = setupConfiguration.TryGetValue("encryptedpassword", out s) ? s.ToString() : String.Empty;

        }

        public void obtainSessionCredentials(string mode = "")
        {
            //Decrypt the password
            string saltKey = (string)AppSettingBL.GetAppSettingValue("EncryptionSalt", "TempSalt", true);
            string decPassword = Helper.GetDecryptedstring(password,saltKey);

            // Interactive logon with the default provider; on success the token is stored in
            // safeAccessTokenHandle for the copy methods.
            bool returnValue = LogonUser(username, domainname, decPassword, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out safeAccessTokenHandle);
            if (!returnValue)
            {
                int ret = Marshal.GetLastWin32Error();
                // The log line carries the Win32 error code, user name and domain, with the
                // password replaced by a fixed four-asterisk mask.
                TracerHelper.Info(String.Format("LogOn Error '{0}' with following configuration: username - {1}, password - {2}, domain - {3}", ret, username, '*' + "***", domainname), "Platform", "obtainSessionCredentials");
                throw new FoundationsException(String.Format("LogonUser failed with error code : {0}", ret));
            }
        }

        public Task uploadFile(string fileLocation, string cloudIdentifier)
        {
            try
            {
                // cloudIdentifier is the destination path and an existing file there is
                // overwritten; any failure becomes a FoundationsException that omits the original
                // message.
                WindowsIdentity.RunImpersonated(safeAccessTokenHandle, () => System.IO.File.Copy(fileLocation, cloudIdentifier, true));
                return Task.CompletedTask;
            }
            catch (Exception)
            {
                throw new FoundationsException("Error while uploading File to remote filesystem", "Possibly check the destination path");
            }
        }

        public string downloadFile(string cloudIdentifier, string downloadPath, CloudFileDownloadOverwriteOptions overwrite = CloudFileDownloadOverwriteOptions.DO_NOT_OVERWRITE)
        {
            try
            {
                string loadFileDownloadPath = Helper.GetNodeConfigurationAppSetting(key: Helper.AppSetting.LoadFileDownloadPath);
                // The destination is downloadPath with cloudIdentifier appended, while
                // cloudIdentifier itself is the source of the copy.
                string destnFullFileName = downloadPath + cloudIdentifier;
                try
                {

                    string[] path = destnFullFileName.Split('\\');
                    string desiredPath = String.Join("\\", path.Take(path.Length - 1));
                    System.IO.Directory.CreateDirectory(desiredPath);

                    WindowsIdentity.RunImpersonated(
                        safeAccessTokenHandle,
                        () =>
                        {
                            // File operations will be done as the impersonated
                            // user.
                            try
                            {
                                System.IO.File.Copy(cloudIdentifier, destnFullFileName, true);
                            }
                            catch (Exception e)
                            {
                                TracerHelper.Info(e.Message, "Platform", "downloadFile");
                                TracerHelper.Info(e.StackTrace, "Platform", "downloadFile");
                                throw;
                            }
                        }
                    );
                }
                catch (System.IO.DirectoryNotFoundException dex)
                {
                    // A missing folder is only logged, and the destination path is still returned.
                    TracerHelper.Info(dex.Message + dex.StackTrace, "Platform", "downloadFile");
                }
                catch (FoundationsException fex)
                {
                    //do nothing. let the process execute.
                    TracerHelper.Info(fex.Message + fex.StackTrace, "Platform", "downloadFile");
                }
                catch (Exception e)
                {
                    TracerHelper.Info(e.Message + e.StackTrace, "Platform", "downloadFile");
                    throw e;
                }
                // Returned even after a logged DirectoryNotFoundException or FoundationsException;
                // other errors reach the outer handler.
                return destnFullFileName;
            }
            catch (Exception)
            {
                // Every escaping exception is replaced by this FoundationsException, so callers
                // never see the original type.
                throw new FoundationsException("Error while downloading File from remote filesystem", "Possibly check the destination path");
            }
        }

        public void deleteFile(string folder, string file)
        {
        }

        /// <summary>
        /// Calls made through the CloudConnector interface reach this throwing version, so the
        /// synchronous downloadFile is reachable only through a RemoteFileSystemConnector
        /// reference.
        /// </summary>
        Task<string> CloudConnector.downloadFile(string cloudIdentifier, string downloadPath, CloudFileDownloadOverwriteOptions overwrite)
        {
            throw new NotSupportedException();
        }

        public Task<List<CloudItem>> listFiles(string path)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
