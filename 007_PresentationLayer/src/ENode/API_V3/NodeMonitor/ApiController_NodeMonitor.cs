/*
 * Lets other nodes register with this node and report resource statistics to it, but only when
 * this node is the master. Both POST actions create a NodeMonitorBL. When
 * NodeMonitorBL.isMasternode is false, they refuse with a BadRequest status in the body. Otherwise
 * they pass the request data to the business layer, and a null result becomes a
 * FoundationsException.
 */
using ValtaTo.BusinessLayer;
using System;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using static ValtaTo.Utilities.Helper;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.Utilities;
using PresentationLayer.APIDTOs;

namespace ValtaTo.PresentationLayer.Controllers.API_V3
{
    [ApiController]
    [Microsoft.AspNetCore.Mvc.Route("API/v3/NodeMonitor")]
    public class NodeMonitorController : ControllerBase
    {
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("Discovery")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public NodeMonitorApiDTO_Node DiscoverNode(DTO_NodeDetails NodeDetails)
        {
            string nodeIP = "";
            NodeMonitorBL _nodeMonitorBL = new NodeMonitorBL();
            var response = new NodeMonitorApiDTO_Node();
            if (!NodeMonitorBL.isMasternode)
            {
                response.statusMessage = "Node is not configured as Master foundations Node";
                // The refusal is returned as a normal response object with statusCode and
                // statusMessage set, not thrown.
                response.statusCode = HttpStatusCode.BadRequest;
                return response;
            }
            // The caller's address comes from the connection and is an empty string when unknown.
            // It is passed along with the node GUID to DiscoverNode.
            nodeIP = Request.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "";

            response.data = _nodeMonitorBL.DiscoverNode(NodeDetails.NodeGUID, nodeIP);
        
            if (response.data == null){
                // A null from DiscoverNode means no node is configured with the given GUID.
                throw new ValtaTo.Utilities.FoundationsException("Node with the GUID not configured", NodeMonitorBL.Validation_err_message_hints["Node with the GUID not configured"]);
            }
            return response;
        }

        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("AddResourceStatistics")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public NodeMonitorApiDTO_Node AddResourceStatistic(DTO_NodeStatistics NodeStatistics)
        {
            var response = new NodeMonitorApiDTO_Node();
            NodeMonitorBL _nodeMonitorBL = new NodeMonitorBL();

            if (!NodeMonitorBL.isMasternode)
            {
                response.statusMessage = "Node is not configured as Master foundations Node";
                response.statusCode = HttpStatusCode.BadRequest;
                return response;
            }
            response.data = _nodeMonitorBL.AddNodeResourceStatistic(NodeStatistics);
            if (response.data == null){
                // A null from AddNodeResourceStatistic is raised with a NotFound status. Its
                // message and hint come from GenericObjectViewerBL's table.
                throw new ValtaTo.Utilities.FoundationsException(HttpStatusCode.NotFound, "Object Context Viewer not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer not found."]);
            }
            return response;
        }
    }
}
