using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using AuthenticationManager.Api.Model;
using Authentication.BusinessObjects.Implementation;
using AuthenticationManager.Api.Model.Examples;
using Authentication.BusinessService.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Rensavio.Logging.WebApi.Standard;
using Swashbuckle.AspNetCore.Filters;
using System.Linq;
using AutoMapper;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;


namespace AuthenticationManager.Api.Controllers
{
    [ApiVersion("1.0")]
    public class AuthenticateController : BaseController
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IConfiguration _configuration;

        public AuthenticateController(IUserService userService, IMapper mapper, IConfiguration configuration) : base(configuration)
        {
            _userService = userService;
            _mapper = mapper;
            _configuration = configuration;
        }

        /// <summary>
        /// Authenticate the user.
        /// </summary>
        /// <param name="loginRequest"> Mode : POST; 
        /// <br/><br/> Header: {"Content-Type":"application/json"}; 
        /// <br/><br/> Role: Customer Manager
        /// </param>
        /// <response code="200">OK</response>
        /// <response code="400">Invalid Api Request</response>
        /// <response code="401">UnAuthorized. Invalid API Key</response>
        /// <response code="403">Authenticate failed. Invalid username or password or inactive user </response>
        [AllowAnonymous]
        [HttpPost]
        [SwaggerRequestExample(typeof(LoginRequest), typeof(LoginDtoExample))]
        [TraceApi]
        public async Task<IActionResult> Authenticate([FromBody, Required]LoginRequest loginRequest)
        {
            User user = _mapper.Map<LoginRequest, User>(loginRequest);
            user.IPAddress = HttpContext.Connection.RemoteIpAddress?.ToString();

            ApiResponse response = await _userService.Authenticate(user);
            if (response.Code == 6102 || response.Code == 6104)
            {
                return StatusCode(403, response);
            }

            return Ok(response);
        }


        [HttpPost("CompanySwitch")]
        [SwaggerRequestExample(typeof(CompanySwitcherRequest), typeof(CompanySwitcherRequestExample))]
        [TraceApi]
        public async Task<IActionResult> CompanySwitchAuthenticate([FromBody, Required]CompanySwitcherRequest companySwitcherRequest)
        {
            CompanySwitcher companySwitcher = _mapper.Map<CompanySwitcherRequest, CompanySwitcher>(companySwitcherRequest);

            ApiResponse response = await _userService.CompanySwitch(companySwitcher);

            if (response.Code == 6144)
            {
                return Ok(response);
            }
            return StatusCode(403, response);
        }


        /// <summary>
        /// Change password
        /// </summary>
        /// <param name="Content-Type"> Mode : POST; 
        /// <br/><br/> Header: {"Content-Type":"application/json"}; 
        /// <br/><br/> Required: [Content-Type, ActivityBy]
        /// <br/><br/> Role: Customer Manager
        /// </param>
        /// <response code="200">OK</response>
        /// <response code="400">Invalid API Request. Invalid Email or Password</response>
        /// <response code="401">UnAuthorized. Invalid API Key</response>
        /// <response code="404">User not found.</response>
        /// <response code="500">Internal Server Error. User Activation Failed.</response>
        [AllowAnonymous]
        [HttpPut]
        [Route("Password")]
        [TraceApi]
        [NonAction]
        public async Task<IActionResult> ChangePassword([FromHeader, Required]string activityBy, [FromHeader, Required]string activityFrom, [FromBody, Required]UserPasswordChangeRequest userPasswordChangeRequest)
        {
            User user = _mapper.Map<UserPasswordChangeRequest, User>(userPasswordChangeRequest);
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;

            var result = await _userService.ChangePassword(user);

            if (_configuration.GetSection("ErrorCodes").Get<System.Collections.Generic.List<int>>().Contains(result.Code))
                return BadRequest(result);
            return Ok(result);
        }
    }
}
