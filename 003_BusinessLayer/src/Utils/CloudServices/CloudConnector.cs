/*
 * Declares a cloud storage connector contract: it is configured from a JSON object, obtains
 * session credentials by mode, and transfers, lists and deletes files.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaTo.BusinessLayer {
    public interface CloudConnector {
        void setup(JObject setupConfiguration);
        void obtainSessionCredentials(string mode);
        Task uploadFile(string fileLocation, string cloudIdentifier);
        /// <summary>
        /// Unless told otherwise, a download does not overwrite existing files.
        /// </summary>
        Task<string> downloadFile(string cloudIdentifier, string downloadPath, CloudFileDownloadOverwriteOptions overwrite = CloudFileDownloadOverwriteOptions.DO_NOT_OVERWRITE);
        /// <summary>
        /// Deletion is synchronous and takes a folder and file name rather than a cloud identifier.
        /// </summary>
        void deleteFile(string folder, string file);
        Task<List<CloudItem>> listFiles(string path);
    }
}
