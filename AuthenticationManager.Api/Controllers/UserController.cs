/*
 * Exposes user management over HTTP: creating users, editing them, starting and completing
 * password resets, and changing a user's status. Each action copies request headers and body into
 * a User, hands it to IUserService, and turns the numeric Code in the returned ApiResponse into an
 * HTTP status. The ApiResponse is always passed through as the body. Creating a user and handling
 * a forgotten password both call ForgetPassword with the configured BaseAppUrl, and differ only in
 * the mode string they pass.
 */
using System;
using System.Threading.Tasks;
using AuthenticationManager.Api.Model;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Rensavio.Logging.WebApi.Standard;
using System.ComponentModel.DataAnnotations;
using Swashbuckle.AspNetCore.Filters;
using AuthenticationManager.Api.Model.Examples;
using AutoMapper;
using Authentication.BusinessObjects;
using Microsoft.Extensions.Configuration;


namespace AuthenticationManager.Api.Controllers
{
    [ApiVersion("1.0")]
    public class UserController : BaseController
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IConfiguration _configuration;
        private readonly string _baseUrl = string.Empty;

        public UserController(IUserService userService, IMapper mapper, IConfiguration configuration) : base(configuration)
        {
            _userService = userService;
            _mapper = mapper;
            _configuration = configuration;
            // This is read once per controller instance and passed to ForgetPassword in both Post
            // and ForgetPassword. A missing BaseAppUrl key yields null, which replaces the
            // empty-string initializer.
            _baseUrl = _configuration.GetValue<string>("BaseAppUrl");
        }

        /// <summary>
        /// Create User
        /// </summary>
        /// <param name="Content-Type"> Mode : POST; 
        /// <br/><br/> Header: {"Content-Type":"application/json"}; 
        /// <br/><br/> Required: [Content-Type, ActivityBy]
        /// <br/><br/> Role: Customer Manager
        /// </param>
        /// <response code="201">Created. User Added Successfully.</response>
        /// <response code="400">Invalid API Request</response>
        /// <response code="401">UnAuthorized. Invalid API Key</response>
        /// <response code="409">Email is already exits. Please try with another Email.</response>
        /// <response code="500">Internal Server Error. User Addition Failed.</response>
        [HttpPost]
        [SwaggerRequestExample(typeof(UserPostV2), typeof(UserPostV2Example))]
        [TraceApi]
        public async Task<IActionResult> Post([FromHeader, Required]string activityBy, [FromHeader, Required]string activityFrom, [FromBody, Required]UserPostV2 userPost)
        {
            User user = _mapper.Map<UserPostV2, User>(userPost);
            // The audit headers are assigned after mapping, so they come from the request headers
            // whatever the body mapping set.
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;

            ApiResponse response = await _userService.AddUser(user);

            // Only code 6121 triggers the follow-up ForgetPassword call in NewUser mode. Code 6138
            // also returns 201 but makes no second call. The result of the second call is
            // discarded, so its outcome does not change the 201 response.
            if (response.Code == 6121)
            {
                await _userService.ForgetPassword(user, _baseUrl, "NewUser");
            }
            if (response.Code == 6121 || response.Code == 6138)
            {
                return StatusCode(201, response);
            }
            else if (response.Code == 6128)
            {
                return StatusCode(409, response);
            }
            // Any code other than 6121, 6138 or 6128 becomes 500, with the service response still
            // in the body.
            return StatusCode(500, response);
        }

        /// <summary>
        /// Edit User
        /// </summary>
        /// <param name="activityBy"> Mode : PUT; 
        /// <br/><br/> Header: {"Content-Type":"application/json"}; 
        /// <br/><br/> Required: [Content-Type, ActivityBy];
        /// <br/><br/> Role: Customer Manager, HR Executive
        /// <br/><br/> Notes:Enter only HR role codes in UserRolesList param. Other role codes will be ignored.
        /// </param>
        /// <returns></returns>
        /// <response code="200">OK. User Updated Successfully.</response>
        /// <response code="400">Bad. Invalid API Request.</response>
        /// <response code="401">UnAuthorized. Invalid API Key.</response>
        /// <response code="404">User not found.</response>
        /// <response code="500">Internal Server Error. User Updation Failed.</response>
        [AllowAnonymous]
        [HttpPut]
        [SwaggerRequestExample(typeof(UserPutDto), typeof(UserPutDtoExample))]
        [TraceApi]
        [NonAction]
        public async Task<IActionResult> Put([FromHeader, Required]string activityBy, [FromHeader, Required]string activityFrom, [FromBody, Required]UserPutDto userPut)
        {
            User user = _mapper.Map<UserPutDto, User>(userPut);
            user.ActivityBy = activityBy;
            user.ActivityFrom = activityFrom;
            
            ApiResponse response = await _userService.EditUser(user);

            // Code 6127 maps to 200 and 6139 maps to 404; every other code becomes 500.
            if (response.Code == 6127)
                return Ok(response);
            else if (response.Code == 6139)
            {
                return StatusCode(404, response);
            }
            return StatusCode(500, response);
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("Password/Forget")]
        [TraceApi]
        public async Task<IActionResult> ForgetPassword([FromHeader, Required]string activityBy, [FromHeader, Required]string activityFrom, [FromBody, Required]ForgetPasswordRequest forgetPasswordRequest)
        {
            // Only the email is taken from the body, and it is stored in Login. The service is
            // then called in Forget mode, which is the same method Post calls with NewUser.
            User user = new User
            {
                ActivityBy = activityBy,
                ActivityFrom = activityFrom,
                Login = forgetPasswordRequest.Email
            };

            ApiResponse response = await _userService.ForgetPassword(user, _baseUrl, "Forget");

            if (response.Code == 6129)
                return Ok(response);
            else if (response.Code == 6139)
            {
                // Code 6139 answers 403 here, while UpdateUserStatus maps the same code to 404.
                return StatusCode(403, response);
            }
            else
            {
                return StatusCode(500, response);
            }
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("Password/Reset")]
        [TraceApi]
        public async Task<IActionResult> ResetPassword([FromHeader, Required]string activityBy, [FromHeader, Required]string activityFrom, [FromBody, Required]ResetPasswordRequest resetPasswordRequest)
        {
            // The reset key and new password come from the body. The service decides whether the
            // key is accepted, and only code 6112 counts as success.
            User user = new User
            {
                ActivityBy = activityBy,
                ActivityFrom = activityFrom,
                ResetKey = resetPasswordRequest.ResetKey,
                NewPassword = resetPasswordRequest.Password
            };

            ApiResponse response = await _userService.ResetPassword(user);

            if (response.Code == 6112)
                return Ok(response);
            else
            {
                // Every code other than 6112 is returned with status 500.
                return StatusCode(500, response);
            }
        }

        [HttpPatch]
        [Route("{userReference}/Status", Name = "Update User Status")]
        [TraceApi]
        public async Task<IActionResult> UpdateUserStatus([FromHeader, Required]string activityBy, [FromHeader, Required]string activityFrom, 
            [FromRoute, Required]string userReference, [FromQuery, Required]string status)
        {
            // Parsing ignores case, so differently cased spellings of a member name resolve to the
            // same member. Enum.TryParse also accepts numeric text, which gives the matching
            // underlying value.
            bool isParsed = Enum.TryParse(status, true, out Status parsedStatus);
            // An unparsable status returns 400 with code 6115 before the service is called.
            if (!isParsed)
                return CreateBadRequest();
            // Only Status and ContactReference are set, and the route's userReference becomes the
            // contact reference. The audit values are passed as separate arguments rather than set
            // on the User.
            User user = new User()
            {
                Status = parsedStatus,
                ContactReference = userReference,
            };
            ApiResponse response = await _userService.UpdateUserStatus(user, activityBy, activityFrom);

            if (response.Code == 6134) // User status updated successfully
            {
                return Ok(response);
            }
            else if (response.Code == 6139) // User_Contact_Reference NOT FOUND
            {
                return StatusCode(404, response);
            }
            // Codes other than 6134 and 6139 become 500.
            return StatusCode(500, response);
        }

    }
}
