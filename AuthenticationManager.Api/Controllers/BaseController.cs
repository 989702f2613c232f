/*
 * Shared base for the API controllers. It fixes the versioned route, JSON output and a
 * parameter-validation filter for every derived controller. Its helpers turn numeric result codes
 * into ApiResponse bodies whose Message is read from the ResponseCodes section of configuration.
 * Derived controllers pass their IConfiguration up through the constructor so these helpers can
 * look messages up.
 */
using AuthenticationManager.Api.Filters;
using Authentication.BusinessObjects.Implementation;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace AuthenticationManager.Api.Controllers
{
    [ApiController]
    [Route("v{version:apiVersion}/api/[controller]/")]
    [Produces("application/json")]
    [TypeFilter(typeof(ValidateParametersAttribute))]
    public class BaseController : ControllerBase
    {
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        public BaseController(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _configuration = configuration;
        }
        protected ApiResponse CreateApiResponse(int code, JObject actualResponse = null)
        {
            return new ApiResponse
            {
                Code = code,
                Message = _configuration.GetSection($"ResponseCodes:{code}").Value,
                Response = actualResponse
            };
        }
        protected ObjectResult CreateBadRequest()
        {
            int badRequestResponseCode = 6115;
            ApiResponse apiResponse = new ApiResponse
            {
                Code = badRequestResponseCode,
                Message = _configuration.GetSection($"ResponseCodes:{badRequestResponseCode}").Value
            };
            return StatusCode(400, apiResponse);
        }
        protected ObjectResult CreateUnAuthorizedResponse()
        {
            int unAuthorizedResponseCode = 6137;
            ApiResponse apiResponse = new ApiResponse
            {
                Code = unAuthorizedResponseCode,
                Message = _configuration.GetSection($"ResponseCodes:{unAuthorizedResponseCode}").Value
            };
            return StatusCode(401, apiResponse);
        }
    }
}
