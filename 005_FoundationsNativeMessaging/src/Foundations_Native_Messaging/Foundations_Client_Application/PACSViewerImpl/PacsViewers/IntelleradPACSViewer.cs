/*
 * Wraps IneleViewer's COM automation control. initPACSViewerControl creates the control and copies
 * username, baseurl and sessionid onto it; after that, orders are loaded and closed by accession
 * number. Other config keys are ignored. shutdown is not supported, so the host's ShutDown command
 * ends in its exception handler for this viewer.
 */
using InteleViewerServerLib;
using System;
using System.Collections.Generic;

namespace FoundationsNativeMessagingApp.PacsViewers
{
    public class IntelleradPACSViewer: PACSViewerBase
    {
        /// <summary>
        /// Null until initPACSViewerControl runs, and every other member uses it.
        /// </summary>
        private IInteleViewerControl7 InteleViewerControl;

        public IntelleradPACSViewer(Dictionary<String,Object> parameters = null)
        {
           
        }

        public override void close(string close_accession, string close_mrn)
        {
            InteleViewerControl.close(close_accession, close_mrn, "discard");
        }

        public override void closeAll()
        {
            InteleViewerControl.closeAll("discard");
        }

        public override Dictionary<String, Object> getClientDetails()
        {
            // interfaceVersion is returned as versionInfo, which DetectEnvironment prints.
            return new Dictionary<string, object>() { { "versionInfo", InteleViewerControl.interfaceVersion } };
        }

        public override void initPACSViewerControl(Dictionary<string, object> parameters)
        {
            InteleViewerControl = new InteleViewerServerLib.CInteleViewerControl();
            setPACSConfig(parameters);
        }

        public override void loadOrder(Dictionary<string, object> parameters)
        {
            // Only the accession number is used; the MRN, token and server URL in the dictionary
            // are ignored.
            InteleViewerControl.loadOrderByAccessionNum((String)parameters["accesionNumber"]);
        }

        public override void setPACSConfig(Dictionary<string, object> props)
        {
            foreach (KeyValuePair<String, Object> prop in props)
            {
                // Keys are compared exactly, so "UserName" or "baseURL" fall to default and are
                // skipped.
                switch(prop.Key)
                {
                    case "username":
                        InteleViewerControl.username = (string)prop.Value;
                        break;
                    case "baseurl":
                        InteleViewerControl.baseUrl = (string)prop.Value;
                        break;
                    case "sessionid":
                        InteleViewerControl.sessionId = (string)prop.Value;
                        break;
                    default:
                        break;
                }
            }
        }
        public override void shutdown()
        {
            throw new NotSupportedException();
        }

    }
}
