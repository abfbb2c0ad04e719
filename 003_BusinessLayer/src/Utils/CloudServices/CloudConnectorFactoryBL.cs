using Newtonsoft.Json.Linq;
using ValtaTo.Utilities;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Makes the cloud connector of the node's provider (AWS), set up with the parameters given and the node's AWS keys.
    /// </summary>
    public class CloudConnectorFactoryBL
    {
        public static CloudConnector getCloudConnector(JObject inputParameter)
        {
            inputParameter["accesskey"] ??= Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AWSAccessKey);
            inputParameter["secretkey"] ??= Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AWSSecretKey);
            CloudConnector connector = new AWSConnector();
            connector.setup(inputParameter);
            return connector;
        }
    }
}
