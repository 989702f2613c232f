/*
 * Turns repository results into ApiResponse values whose Message is read from configuration under
 * ResponseCodes by code. Sign-in and company switch succeed only on their success codes, 6101 and
 * 6144, and only then is a signed JWT built and returned in the payload. Every other code comes
 * back with no payload. The forgotten-password path first stores a reset request, then posts a
 * link to the mail API at EmailApiUrl, logs that call through the repository, and answers 6130 if
 * the post fails. The remaining calls pass the repository's code straight through.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Interface;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Authentication.BusinessService.Implementation
{
    public class UserService : IUserService
    {
        /// <summary>
        /// Answered in place of the repository's code when the post to the mail API does not
        /// succeed.
        /// </summary>
        private const int MailNotSentCode = 6130;
        private readonly IUserRepository _userRepository;
        private readonly IConfiguration _configuration;

        public UserService(IUserRepository userRepository, IConfiguration configuration)
        {
            _userRepository = userRepository;
            _configuration = configuration;
        }

        public async Task<ApiResponse> Authenticate(User user)
        {
            JObject result = await _userRepository.Login(user);
            // The repository gives the code as a JSON string, such as "6101", so it is parsed
            // here; a missing or non-numeric Code makes int.Parse throw.
            int code = int.Parse((string)result["Code"]);
            // Any code but 6101 ends here with no payload, so a refused sign-in never carries a
            // token.
            if (code != 6101)
                return CreateApiResponse(code);

            // The claims come from the repository row, except Login, which is taken from the
            // caller's own input.
            string token = CreateToken(new Claim("Login", user.Login), new Claim("ContactID", (string)result["ContactID"]),
                new Claim("CompanyReference", (string)result["CompanyReference"]), new Claim("ContactReference", (string)result["ContactReference"]));
            return CreateApiResponse(code, JObject.FromObject(new { JWTResultToken = token, Status = (string)result["Status"] }));
        }

        public async Task<ApiResponse> CompanySwitch(CompanySwitcher companySwitcher)
        {
            int code = await _userRepository.CompanySwitch(companySwitcher);
            // Only 6144 issues a token; other codes, such as the 6145 the repository tests expect
            // for a contact of another login, come back with no payload.
            if (code != 6144)
                return CreateApiResponse(code);

            // The new token carries only the target company and contact; unlike a sign-in token it
            // has no Login or ContactID claim.
            string token = CreateToken(new Claim("CompanyReference", companySwitcher.CompanyToSwitch.CompanyReference),
                new Claim("ContactReference", companySwitcher.CompanyToSwitch.ContactReference));
            return CreateApiResponse(code, JObject.FromObject(new { JWTResultToken = token }));
        }

        public async Task<ApiResponse> ChangePassword(User user)
        {
            return CreateApiResponse(await _userRepository.ChangePassword(user));
        }

        public async Task<ApiResponse> AddUser(User user)
        {
            return CreateApiResponse(await _userRepository.AddUser(user));
        }

        public async Task<ApiResponse> EditUser(User user)
        {
            return CreateApiResponse(await _userRepository.EditUser(user));
        }

        public async Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom)
        {
            return CreateApiResponse(await _userRepository.UpdateUserStatus(user, activityBy, activityFrom));
        }

        /// <summary>
        /// Saves a reset request and mails its link (baseUrl followed by the key); the key leaves only in the mail.
        /// </summary>
        public async Task<ApiResponse> ForgetPassword(User user, string baseUrl, string type)
        {
            ApiResponse result = await _userRepository.ResetPasswordRequestAddEdit(user);
            // A null payload means no request was stored (an unknown login gives 6139), so no mail
            // is sent and nothing is logged.
            if (result.Response == null)
                return CreateApiResponse(result.Code);

            string request = JsonConvert.SerializeObject(new { To = user.Login, Type = type, Link = baseUrl + (string)result.Response["Resetkey"] });
            string url = _configuration.GetValue<string>("EmailApiUrl");
            var restRequest = new RestRequest(Method.POST);
            restRequest.AddParameter("application/json", request, ParameterType.RequestBody);
            // A new RestClient is made for each call, and the JSON goes out as the raw request
            // body to the configured EmailApiUrl.
            IRestResponse response = await new RestClient(url).ExecuteAsync(restRequest);
            // The call is logged whether or not the post succeeded, before the answer is chosen.
            _userRepository.LogData(url, request, response);

            // The answer never includes the key: it holds only the stored code on success, or 6130
            // if the mail API did not succeed.
            return CreateApiResponse(response.IsSuccessful ? result.Code : MailNotSentCode);
        }

        /// <summary>
        /// Passes the user, carrying its ResetKey and NewPassword, to the same repository call that
        /// ChangePassword uses.
        /// </summary>
        public async Task<ApiResponse> ResetPassword(User user)
        {
            return CreateApiResponse(await _userRepository.ChangePassword(user));
        }

        /// <summary>
        /// Message is the configuration value at ResponseCodes:{code}, for example
        /// ResponseCodes:6102; a code with no entry gives a null Message.
        /// </summary>
        private ApiResponse CreateApiResponse(int code, JObject response = null)
        {
            return new ApiResponse
            {
                Code = code,
                Message = _configuration.GetSection($"ResponseCodes:{code}").Value,
                Response = response
            };
        }

        /// <summary>
        /// Signs with HMAC-SHA256 over the UTF-8 bytes of Jwt:Key, sets Jwt:Issuer and
        /// Jwt:Audience, and expires Jwt:ExpiryMinutes after the current UTC time, so a value of 60
        /// gives one hour; the token is returned in compact serialized form.
        /// </summary>
        private string CreateToken(params Claim[] claims)
        {
            IConfigurationSection jwt = _configuration.GetSection("Jwt");
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]));
            var token = new JwtSecurityToken(jwt["Issuer"], jwt["Audience"], claims,
                expires: DateTime.UtcNow.AddMinutes(jwt.GetValue<int>("ExpiryMinutes")),
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
