/*
 * Routes data-mapper tool requests under API/v3/Tools to AppDimensionBL for the logged-in user.
 * One GET lists all tools, wrapped in API DTOs. The read and row endpoints pin the action name and
 * key from the route through DataMapperActionHelper, while the DataMapperActions endpoint takes
 * the action from the payload. Every path converts the payload with
 * MapperApiKeyValues_DTOkeyValues, which flags the call as a data-mapper call. Insert, update and
 * delete additionally require Edit authorization.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/Tools")]
    public class ToolsController : ControllerBase
    {

        [HttpGet]
        [Route("DataMappers")]
        [RequiresAuthentication]
        public List<PresentationLayer.DataMapperApiDTO_DataMapperTool> ListDataMapperAction()
        {
            // The user resolved from the request is passed along with the call to the business
            // layer.
            var loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            List<DTO_DataMapperTool> dtos = AppDimensionBL.getAllDataMapperTools(loggedInUser);

            return dtos.Select(x => new PresentationLayer.DataMapperApiDTO_DataMapperTool(x)).ToList();

        }

        [HttpPost]
        [Route("DataMapper/{key}")]
        [RequiresAuthentication]
        public PresentationLayer.DataMapperApiDTO_DataMapperBlob DataMapperAction_READ(int key, PresentationLayer.ApiDTO_keyValues payLoad)
        {
            // Read uses POST with a body like the row endpoints; the action string is fixed to
            // Read whatever payload.action says.
            return DataMapperActionHelper(key, "Read", payLoad);
        }

        [HttpPost]
        [Route("DataMapper/{key}/rows")]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Helper.HLOperation.Edit }, true)]
        public PresentationLayer.DataMapperApiDTO_DataMapperBlob DataMapperAction_INSERT(int key, PresentationLayer.ApiDTO_keyValues payLoad)
        {
            return DataMapperActionHelper(key, "Insert", payLoad);
        }

        [HttpPut]
        [Route("DataMapper/{key}/rows")]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Helper.HLOperation.Edit }, true)]
        public PresentationLayer.DataMapperApiDTO_DataMapperBlob DataMapperAction_PUT(int key, PresentationLayer.ApiDTO_keyValues payLoad)
        {
            return DataMapperActionHelper(key, "Update", payLoad);
        }

        [HttpDelete]
        [Route("DataMapper/{key}/rows")]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Helper.HLOperation.Edit }, true)]
        public PresentationLayer.DataMapperApiDTO_DataMapperBlob DataMapperAction_DELETE(int key, PresentationLayer.ApiDTO_keyValues payLoad)
        {
            return DataMapperActionHelper(key, "Delete", payLoad);
        }

        [HttpPost]
        [Route("DataMapperActions/{key}")]
        [RequiresAuthentication]
        public PresentationLayer.DataMapperApiDTO_DataMapperBlob DataMapperAction(int key, PresentationLayer.ApiDTO_keyValues payLoad)
        {
            // The payload is logged before any mapping, so the trace shows the values the client
            // sent.
            TracerHelper.Info("ToolsController/DataMapperAction PayLoad:::" + payLoad?.ToString() ?? "", Enums.LoggingConstants.Category.Platform.ToString(), "DataMapperAction");
            // The route key is a fallback only: payload key 0 with route 7 gives 7, while payload
            // key 3 with route 7 keeps 3; the action stays as the client sent it.
            payLoad.key = payLoad.key == 0 ? key : payLoad.key;

            PresentationLayer.DataMapperApiDTO_DataMapperBlob response = new PresentationLayer.DataMapperApiDTO_DataMapperBlob();
            DTO_keyValues kv = MapperApiKeyValues_DTOkeyValues(payLoad);
            response.Value = AppDimensionBL.DataMapperAction(kv, ControllerHelper.GetLoggedInUser(Request));

            return response;
        }

        private PresentationLayer.DataMapperApiDTO_DataMapperBlob DataMapperActionHelper(int key, string action, PresentationLayer.ApiDTO_keyValues payLoad)
        {
            TracerHelper.Info("ToolsController/DataMapperAction PayLoad:::" + payLoad?.ToString() ?? "", Enums.LoggingConstants.Category.Platform.ToString(), "DataMapperActionHelper");
            // The route values overwrite the payload. For example, a body with key 5 and action
            // Delete posted to DataMapper/9 runs as key 9 with action Read.
            payLoad.key = key;
            payLoad.action = action;

            PresentationLayer.DataMapperApiDTO_DataMapperBlob response = new PresentationLayer.DataMapperApiDTO_DataMapperBlob();          
            response.Value = AppDimensionBL.DataMapperAction(MapperApiKeyValues_DTOkeyValues(payLoad), ControllerHelper.GetLoggedInUser(Request));

            return response;
        }

        /// <summary>
        /// A null payload yields a fresh DTO_keyValues with none of these fields assigned,
        /// including isDataMapper.
        /// </summary>
        private DTO_keyValues MapperApiKeyValues_DTOkeyValues(PresentationLayer.ApiDTO_keyValues payLoad)
        {
            DTO_keyValues kv = new DTO_keyValues();
            if (payLoad != null)
            {
                kv.key = payLoad.key;
                kv.value = payLoad.value;
                kv.action = payLoad.action;
                kv.userId = payLoad.userId;
                kv.data = payLoad.data;
                // Every non-null payload mapped here is marked as a data-mapper request before it
                // reaches AppDimensionBL.
                kv.isDataMapper = true;
            }
            return kv;
        }
    }
}
