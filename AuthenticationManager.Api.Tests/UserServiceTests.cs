/*
 * Checks UserService's decisions with the repository mocked by Moq and the API's own
 * appsettings.json. Tokens are validated with the configured Jwt settings to confirm their signer
 * and claims, and the forgotten-password tests post to the real mail API and read what it
 * recorded. A second EmailApiUrl can be layered over the settings to make the mail call fail, and
 * the tests then check the code and the calls made to LogData.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Implementation;
using Authentication.DataRepository.Interface;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Moq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using RestSharp;

namespace AuthenticationManager.Api.Tests
{
    /// <summary>
    /// UserService's rules over a mocked repository, with the API's own settings.
    /// </summary>
    [TestFixture]
    public class UserServiceTests
    {
        private Mock<IUserRepository> _repository;
        private IConfiguration _configuration;

        [SetUp]
        public void Setup()
        {
            _repository = new Mock<IUserRepository>();
            // Read from appsettings.json in the test run's working directory.
            _configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
        }

        private UserService Service(string emailApiUrl = null)
        {
            // An in-memory EmailApiUrl added after the file's settings takes precedence over the
            // file's value.
            var settings = new ConfigurationBuilder().AddConfiguration(_configuration);
            if (emailApiUrl != null)
                settings.AddInMemoryCollection(new Dictionary<string, string> { ["EmailApiUrl"] = emailApiUrl });
            return new UserService(_repository.Object, settings.Build());
        }

        [Test]
        public async Task Authenticate_issues_a_token_signed_with_the_configured_key_carrying_the_claims()
        {
            // The repository mock gives its values as strings, as the real repository does.
            _repository.Setup(r => r.Login(It.IsAny<User>())).ReturnsAsync(JObject.FromObject(new
            {
                Code = "6101", ContactID = "3", Status = "Active", CompanyReference = "company", ContactReference = "contact"
            }));

            ApiResponse response = await Service().Authenticate(new User { Login = "jane@tests.local" });
            Assert.AreEqual(6101, response.Code);
            Assert.AreEqual("Active", (string)response.Response["Status"]);

            IConfigurationSection jwt = _configuration.GetSection("Jwt");
            // MapInboundClaims = false keeps claim names as written, so FindFirst("Login") works;
            // validation also checks the issuer, audience, signing key and that the token has not
            // expired.
            var principal = new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken((string)response.Response["JWTResultToken"],
                new TokenValidationParameters
                {
                    ValidIssuer = jwt["Issuer"], ValidAudience = jwt["Audience"],
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]))
                }, out _);
            Assert.AreEqual("jane@tests.local", principal.FindFirst("Login").Value);
            Assert.AreEqual("3", principal.FindFirst("ContactID").Value);
            Assert.AreEqual("company", principal.FindFirst("CompanyReference").Value);
            Assert.AreEqual("contact", principal.FindFirst("ContactReference").Value);
        }

        [Test]
        public async Task Refused_sign_in_carries_no_token()
        {
            // Only Code is supplied, since a refused sign-in returns before any other field is
            // read.
            _repository.Setup(r => r.Login(It.IsAny<User>())).ReturnsAsync(JObject.FromObject(new { Code = "6102" }));

            ApiResponse response = await Service().Authenticate(new User { Login = "jane@tests.local" });
            Assert.AreEqual(6102, response.Code);
            Assert.AreEqual(_configuration["ResponseCodes:6102"], response.Message);
            Assert.IsNull(response.Response);
        }

        [Test]
        public async Task ForgetPassword_mails_the_link_logs_the_call_and_answers_no_key()
        {
            string login = TestHost.NewLogin();
            _repository.Setup(r => r.ResetPasswordRequestAddEdit(It.IsAny<User>()))
                .ReturnsAsync(new ApiResponse { Code = 6129, Response = JObject.FromObject(new { Resetkey = "k123" }) });

            ApiResponse response = await Service().ForgetPassword(new User { Login = login }, "http://app.test/reset?key=", "Forget");
            Assert.AreEqual(6129, response.Code);
            Assert.IsNull(response.Response);
            // The mail goes to the configured EmailApiUrl, and its link must be the base URL with
            // the mocked key appended.
            Assert.AreEqual("http://app.test/reset?key=k123", (string)TestHost.MailTo(login, "Forget")["Link"]);
            // LogData must get the configured URL, a request containing the key, and a 200
            // response.
            _repository.Verify(r => r.LogData(_configuration["EmailApiUrl"], It.Is<string>(request => request.Contains("k123")),
                It.Is<IRestResponse>(mail => mail.StatusCode == HttpStatusCode.OK)));
        }

        [Test]
        public async Task ForgetPassword_answers_a_failure_when_the_mail_api_refuses_and_nothing_for_an_unknown_login()
        {
            _repository.Setup(r => r.ResetPasswordRequestAddEdit(It.IsAny<User>()))
                .ReturnsAsync(new ApiResponse { Code = 6129, Response = JObject.FromObject(new { Resetkey = "k123" }) });
            // The post to this address is expected to fail, so the answer is 6130 rather than
            // 6129, and the failed response is still logged.
            ApiResponse response = await Service("http://127.0.0.1:9/").ForgetPassword(new User { Login = "jane@tests.local" }, "x", "Forget");
            Assert.AreEqual(6130, response.Code);
            _repository.Verify(r => r.LogData("http://127.0.0.1:9/", It.IsAny<string>(), It.Is<IRestResponse>(mail => !mail.IsSuccessful)));

            // A code with no payload makes the service return before mailing.
            _repository.Setup(r => r.ResetPasswordRequestAddEdit(It.IsAny<User>())).ReturnsAsync(new ApiResponse { Code = 6139 });
            response = await Service().ForgetPassword(new User { Login = "nobody@tests.local" }, "x", "Forget");
            Assert.AreEqual(6139, response.Code);
            // Once in total over the test: only the first call logged, so the unknown login sent
            // no mail.
            _repository.Verify(r => r.LogData(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<IRestResponse>()), Times.Once);
        }
    }
}
