/*
 * Exposes POST endpoints under API/v3/TokenVendor that copy request bodies into business-layer
 * DTOs, call TokenVendorBL, CustomerBL or ListenerBL, and put the result into the response's data.
 * The two AWS token actions read the AWS access and secret keys from node configuration on every
 * request and throw before calling the business layer if either key is empty. Each action catches
 * every exception, logs its message through TracerHelper and passes it to
 * ErrorHandler.UIHandleError. If control then returns, the action returns the response it was
 * building, with data unset, except GetFoundationsToken, which substitutes a generic
 * MessageResult.
 */
using PresentationLayer.APIDTOs;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using System;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/TokenVendor")]
    public class TokenVendorController : ControllerBase
    {
        [HttpPost]
        [Route("getToken")]
        public TokenVendorResponseApiDTO GetTemporaryHLToken([FromBody] TokenVendorApiDTO requestClientInfo)
        {
            // Only these three fields are copied; the client IP is whatever the body claims,
            // unlike GetFoundationsToken, which reads it from the connection.
            DTO_HLClientInfo dtoRequest = new DTO_HLClientInfo();
            dtoRequest.CustomerGuid = requestClientInfo.CustomerGuid;
            dtoRequest.ListenerGuid = requestClientInfo.ListenerGuid;
            dtoRequest.IPAddress = requestClientInfo.IPAddress;

            TokenVendorResponseApiDTO response = new TokenVendorResponseApiDTO();
            try
            {
                // Keys are fetched per call rather than cached, so a configuration change takes
                // effect on the next request.
                string AWSAccessKey = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AWSAccessKey);
                string AWSSecretKey = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AWSSecretKey);

                // The message text doubles as the lookup key into
                // TokenVendorBL.Validation_err_message_hints, so both strings must stay identical
                // for the hint to be found.
                if (String.IsNullOrEmpty(AWSAccessKey))
                {
                    TracerHelper.Info("[Error] AWS access key is empty", Enums.LoggingConstants.Category.Platform.ToString(), "GetTemporaryHLToken");
                    throw new FoundationsException("AWS access key is empty", TokenVendorBL.Validation_err_message_hints["AWS access key is empty"], false);
                }
                if (String.IsNullOrEmpty(AWSSecretKey))
                {
                    TracerHelper.Info("[Error] AWS secret key is empty", Enums.LoggingConstants.Category.Platform.ToString(), "GetTemporaryHLToken");
                    throw new FoundationsException("AWS secret key is empty", TokenVendorBL.Validation_err_message_hints["AWS secret key is empty"], false);
                }               
                                
                // Reached only when both keys are non-empty; whatever the business layer returns
                // becomes data unchanged.
                response.data = TokenVendorBL.getTemporaryToken(dtoRequest,AWSAccessKey,AWSSecretKey);
                                
            }
            catch (Exception ex)
            {
                // Any failure, including the empty-key exceptions above, ends here, so data stays
                // unset unless UIHandleError itself alters control flow.
                TracerHelper.Error(String.Format("[Error] Failed to get authentication token from HLTokenService. {0}", ex.Message), Enums.LoggingConstants.Category.Platform.ToString(), "GetTemporaryHLToken");
                ErrorHandler.UIHandleError(ex, "--tokenvendor--GetTemporaryHLToken");
            }
            return response ;
        }

        /// <summary>
        /// The download variant takes a different body type and maps only its customer GUID and IP
        /// into the lowercase DtoSend fields.
        /// </summary>
        [HttpPost]
        [Route("getDownloadToken")]
        public TokenVendorResponseApiDTO GetDownloadTemporaryHLToken([FromBody] SendApiDTO requestInfo)
        {
            TokenVendorResponseApiDTO response = new TokenVendorResponseApiDTO();
            DtoSend dtoRequest = new DtoSend();
            dtoRequest.customerGuid = requestInfo.CustomerGuid;
            dtoRequest.ip = requestInfo.Ip;
            try
            {
                string AWSAccessKey = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AWSAccessKey);
                string AWSSecretKey = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AWSSecretKey);

                if (String.IsNullOrEmpty(AWSAccessKey))
                {
                    TracerHelper.Info("[Error] AWS access key is empty", Enums.LoggingConstants.Category.Platform.ToString(), "GetDownloadTemporaryHLToken");
                    throw new FoundationsException("AWS access key is empty", TokenVendorBL.Validation_err_message_hints["AWS access key is empty"], false);
                }
                if (String.IsNullOrEmpty(AWSSecretKey))
                {
                    TracerHelper.Info("[Error] AWS secret key is empty", Enums.LoggingConstants.Category.Platform.ToString(), "GetDownloadTemporaryHLToken");
                    throw new FoundationsException("AWS secret key is empty", TokenVendorBL.Validation_err_message_hints["AWS secret key is empty"], false);
                }               

                // The same non-empty key checks guard this call as in GetTemporaryHLToken.
                response.data = TokenVendorBL.getDownloadTemporaryToken(dtoRequest, AWSAccessKey, AWSSecretKey);

            }
            catch (Exception ex)
            {
                TracerHelper.Error(String.Format("[Error] Failed to get authentication token from HLTokenService. {0}", ex.Message), Enums.LoggingConstants.Category.Platform.ToString(), "GetDownloadTemporaryHLToken");
                // This context tag differs in form from the other actions' tags, so logs for this
                // endpoint must be searched under it.
                ErrorHandler.UIHandleError(ex, "--token-vendor--");
            }
            return response;
        }

        [HttpPost]
        [Route("getListenerInfo")]
        public HLResponse GetListenerInfo([FromBody] Request_ValidateClientGuids requestInfo)
        {
            HLResponse response = new HLResponse();
            DTO_ValidateClientGuids dtoRequest = new DTO_ValidateClientGuids();
            dtoRequest.ListenerGuid = requestInfo.ListenerGuid;
            dtoRequest.CustomerGuid = requestInfo.CustomerGuid;

            try
            {
                // A null result means the GUID pair did not validate, and the response goes back
                // with data unset rather than as an error.
                DTO_ValidateClientGuids dto = CustomerBL.ValidateClientGuids(dtoRequest);
                DTO_DataLoadListener dtoListener = new DTO_DataLoadListener();
                if (dto != null)
                {
                    // ListenerGuid must be a numeric string here: a value of "42" loads listener
                    // 42, while a non-numeric value throws FormatException and lands in the catch
                    // block.
                    response.data = ListenerBL.GetListener(Int32.Parse(dto.ListenerGuid));
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Error(String.Format("[Error]:API/v3/TokenVendor/getListenerInfo:: Failed to get ListenerInfo. {0}", ex.Message), Enums.LoggingConstants.Category.Platform.ToString(), "GetListenerInfo");
                ErrorHandler.UIHandleError(ex, "--tokenvendor--GetListenerInfo");
            }
            return response;
        }

        [HttpPost]
        [Route("getFoundationsToken")]
        public TokenVendorResponseApiDTO GetFoundationsToken([FromBody] TokenVendorApiDTO requestInfo)
        {
            TokenVendorResponseApiDTO response = new TokenVendorResponseApiDTO();

            try
            {
                // Extract client IP
                string? ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
                // With no address the action returns early with a MessageResult and never attempts
                // token generation.
                if (string.IsNullOrEmpty(ipAddress))
                {
                    TracerHelper.Error("[Error] Unable to retrieve client IP address from the request.", Enums.LoggingConstants.Category.Platform.ToString(), "GetFoundationsToken");
                    response.data = new MessageResult("ClientIP", "Unable to retrieve client IP address.");
                    return response;
                }

                // The token is bound to the connection IP plus the secret key and customer GUID
                // taken from the body.
                string token = TokenVendorBL.GenerateFoundationsToken(ipAddress, requestInfo.SecretKey, requestInfo.CustomerGuid);

                // The anonymous object serializes to a single token property holding the generated
                // string.
                response.data = new { token };
            }
            catch (Exception ex)
            {
                TracerHelper.Error(String.Format("[Error] Failed to generate foundations token. {0}", ex.Message), Enums.LoggingConstants.Category.Platform.ToString(), "GetFoundationsToken");
                ErrorHandler.UIHandleError(ex, "--tokenvendor--GetFoundationsToken");
                // Data is overwritten after the handler runs, so callers see a fixed failure
                // message rather than the exception text.
                response.data = new MessageResult("Exception", "Failed to generate token");
            }

            return response;
        }
    }
}
