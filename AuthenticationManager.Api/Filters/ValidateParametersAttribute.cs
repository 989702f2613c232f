/*
 * Stops an action before it runs when model binding or validation failed, answering 400 with code
 * 6115 and its configured message. Setting context.Result short-circuits the action; a valid model
 * state leaves the request untouched.
 */
using Authentication.BusinessObjects.Implementation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;

namespace AuthenticationManager.Api.Filters
{
    /// <summary>
    /// Answers 400 with code 6115 when a header, route, query or body value is missing or invalid.
    /// </summary>
    public class ValidateParametersAttribute : ActionFilterAttribute
    {
        private readonly IConfiguration _configuration;

        public ValidateParametersAttribute(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.ModelState.IsValid)
                return;
            int badRequestResponseCode = 6115;
            context.Result = new ObjectResult(new ApiResponse
            {
                Code = badRequestResponseCode,
                Message = _configuration.GetSection($"ResponseCodes:{badRequestResponseCode}").Value
            }) { StatusCode = 400 };
        }
    }
}
