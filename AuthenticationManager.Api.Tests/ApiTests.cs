/*
 * Drives the running API end to end through TestHost. Most tests send HTTP requests, sign in as
 * the seeded administrator for a bearer token where a route needs one, and read result codes from
 * the JSON answer. Users are made with fresh logins and references, so the tests can share one
 * database and run in any order. Mail is checked by reading the message recorded for a login. Two
 * tests instead call controller actions directly, with services from a new scope and the header
 * values passed as arguments.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AuthenticationManager.Api.Controllers;
using AuthenticationManager.Api.Model;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using static AuthenticationManager.Api.Tests.TestHost;

namespace AuthenticationManager.Api.Tests
{
    /// <summary>
    /// One test for each thing the API does, over HTTP or, for the [NonAction] calls, through the controller as the host builds it.
    /// </summary>
    [TestFixture]
    public class ApiTests
    {
        /// <summary>
        /// Posts a user with a random company reference and contact id 9, using a freshly signed-in
        /// seed token, and fails the test unless the API answers 201; the password may be null.
        /// </summary>
        private static async Task<string> AddUser(string login, string contactReference, string password = null)
        {
            var (status, body) = await Send(HttpMethod.Post, "v1/api/User",
                new { login, password, contactId = 9, companyReference = NewReference(), contactReference }, await SeedToken());
            Assert.AreEqual(HttpStatusCode.Created, status, body?.ToString());
            return login;
        }

        [Test]
        public async Task SignIn_answers_a_token_and_a_wrong_password_403()
        {
            var (status, body) = await SignIn(SeedLogin, SeedPassword);
            Assert.AreEqual(HttpStatusCode.OK, status);
            Assert.AreEqual("Active", (string)body["response"]["Status"]);
            Assert.IsNotEmpty((string)body["response"]["JWTResultToken"]);

            // A wrong password must answer 403 with body code 6102, not just the status.
            AssertAnswer(await SignIn(SeedLogin, "wrong"), HttpStatusCode.Forbidden, 6102);
        }

        [Test]
        public async Task CompanySwitch_with_the_token_answers_a_new_token()
        {
            // Posts the same references as the Swagger example; success is code 6144 with a new
            // token in the payload.
            var (status, body) = await Send(HttpMethod.Post, "v1/api/Authenticate/CompanySwitch", new
            {
                currentCompany = new { companyReference = "11111111-1111-1111-1111-111111111111", contactReference = "aaaaaaaa-0000-0000-0000-000000000001" },
                companyToSwitch = new { companyReference = "22222222-2222-2222-2222-222222222222", contactReference = "aaaaaaaa-0000-0000-0000-000000000002" }
            }, await SeedToken());
            Assert.AreEqual(HttpStatusCode.OK, status);
            Assert.AreEqual(6144, (int)body["code"]);
            Assert.IsNotEmpty((string)body["response"]["JWTResultToken"]);
        }

        [Test]
        public async Task AddUser_needs_a_token_and_mails_the_new_user_a_link()
        {
            string login = NewLogin();
            // Without a bearer token the request is refused with 401, so the body is not examined.
            var (status, _) = await Send(HttpMethod.Post, "v1/api/User", new { login, contactReference = NewReference() });
            Assert.AreEqual(HttpStatusCode.Unauthorized, status);

            await AddUser(login, NewReference());
            // The mail recorded for the new login must carry a link holding "key=".
            StringAssert.Contains("key=", (string)MailTo(login, "NewUser")["Link"]);
        }

        [Test]
        public async Task Forgotten_password_then_reset_with_the_mailed_key_then_sign_in()
        {
            string login = await AddUser(NewLogin(), NewReference());
            // This route takes the login under the name "email"; its answer must have a null
            // payload, so the reset key is never returned over HTTP.
            var (status, body) = await Send(HttpMethod.Post, "v1/api/User/Password/Forget", new { email = login });
            Assert.AreEqual(HttpStatusCode.OK, status);
            Assert.IsNull(body["response"].ToObject<object>());

            // The key is whatever follows "key=" in the mailed link: ".../reset?key=abc" gives
            // "abc".
            string resetKey = ((string)MailTo(login, "Forget")["Link"]).Split("key=")[1];
            (status, _) = await Send(HttpMethod.Post, "v1/api/User/Password/Reset", new { resetKey, password = "Reset@123" });
            Assert.AreEqual(HttpStatusCode.OK, status);
            Assert.AreEqual(HttpStatusCode.OK, (await SignIn(login, "Reset@123")).Status);
        }

        [Test]
        public async Task Disabled_user_is_refused_at_sign_in()
        {
            string contactReference = NewReference();
            string login = await AddUser(NewLogin(), contactReference, "Secret@1");
            // The contact reference goes in the route and the new status in the query string, with
            // the seed token.
            var (status, _) = await Send(HttpMethod.Patch, $"v1/api/User/{contactReference}/Status?status=Disabled", token: await SeedToken());
            Assert.AreEqual(HttpStatusCode.OK, status);

            // A disabled user with the right password must still be refused, with 403 and code
            // 6104.
            AssertAnswer(await SignIn(login, "Secret@1"), HttpStatusCode.Forbidden, 6104);
        }

        [Test]
        public async Task Missing_activityBy_header_answers_400_with_6115()
        {
            // Passing null for activityBy leaves the header out entirely, which the parameter
            // filter answers with 400 and code 6115.
            AssertAnswer(await Send(HttpMethod.Post, "v1/api/User/Password/Forget", new { email = SeedLogin }, activityBy: null),
                HttpStatusCode.BadRequest, 6115);
        }

        [Test]
        public async Task Swagger_lists_the_versioned_routes_with_an_example()
        {
            var (status, body) = await Send(HttpMethod.Get, "swagger/v1/swagger.json");
            Assert.AreEqual(HttpStatusCode.OK, status);
            // The sign-in route's example login must equal the seeded login, as LoginDtoExample
            // supplies it.
            Assert.AreEqual(SeedLogin, (string)body.SelectToken("paths['/v1/api/Authenticate'].post.requestBody.content['application/json'].example.login"));
            Assert.IsNotNull(body.SelectToken("paths['/v1/api/User/{userReference}/Status'].patch"));
        }

        [Test]
        public async Task ChangePassword_through_the_controller_checks_the_old_password()
        {
            string login = await AddUser(NewLogin(), NewReference(), "Secret@1");
            // ActivatorUtilities fills the controller's constructor from a new scope's services,
            // so the direct call runs with the host's real dependencies.
            var controller = ActivatorUtilities.CreateInstance<AuthenticateController>(Factory.Services.CreateScope().ServiceProvider);

            var result = (ObjectResult)await controller.ChangePassword("tests", "tests",
                new UserPasswordChangeRequest { Login = login, Password = "wrong", NewPassword = "Changed@1" });
            // A wrong old password must answer 400, and the right one 200, after which only the
            // new password signs in.
            Assert.AreEqual(400, result.StatusCode);
            result = (ObjectResult)await controller.ChangePassword("tests", "tests",
                new UserPasswordChangeRequest { Login = login, Password = "Secret@1", NewPassword = "Changed@1" });
            Assert.AreEqual(200, result.StatusCode);
            Assert.AreEqual(HttpStatusCode.OK, (await SignIn(login, "Changed@1")).Status);
        }

        [Test]
        public async Task Put_through_the_controller_edits_a_known_contact_only()
        {
            string contactReference = NewReference();
            string login = await AddUser(NewLogin(), contactReference);
            var controller = ActivatorUtilities.CreateInstance<UserController>(Factory.Services.CreateScope().ServiceProvider);

            // Editing with the contact reference the user was added under answers 200; a contact
            // reference never added answers 404.
            var result = (ObjectResult)await controller.Put("tests", "tests",
                new UserPutDto { Login = login, ContactId = 10, CompanyReference = NewReference(), ContactReference = contactReference });
            Assert.AreEqual(200, result.StatusCode);
            result = (ObjectResult)await controller.Put("tests", "tests",
                new UserPutDto { Login = login, ContactId = 10, CompanyReference = NewReference(), ContactReference = NewReference() });
            Assert.AreEqual(404, result.StatusCode);
        }

        [Test]
        public async Task Traced_actions_are_logged_with_their_status()
        {
            var logger = new Mock<ILogger>();
            // IsEnabled must return true, or the logging extension methods skip the call to Log
            // and nothing could be verified.
            logger.Setup(l => l.IsEnabled(It.IsAny<LogLevel>())).Returns(true);
            var provider = new Mock<ILoggerProvider>();
            provider.Setup(p => p.CreateLogger(It.IsAny<string>())).Returns(new Mock<ILogger>().Object);
            // Set up after the catch-all, so Moq matches this setup first for the trace
            // attribute's category, while every other category gets a throwaway logger.
            provider.Setup(p => p.CreateLogger("Rensavio.Logging.WebApi.Standard.TraceApiAttribute")).Returns(logger.Object);
            // WithWebHostBuilder makes a separate host that also carries the mocked provider,
            // leaving the shared Factory unchanged.
            var client = Factory.WithWebHostBuilder(b => b.ConfigureLogging(l => l.AddProvider(provider.Object))).CreateClient();

            await client.PostAsJsonAsync("v1/api/Authenticate", new { login = SeedLogin, password = "wrong" });
            // A wrong password answers 403, so an Information entry must mention "Authenticate"
            // and end with "answered 403".
            logger.Verify(l => l.Log(LogLevel.Information, It.IsAny<EventId>(),
                It.Is<It.IsAnyType>((state, _) => state.ToString().Contains("Authenticate") && state.ToString().EndsWith("answered 403")),
                null, It.IsAny<System.Func<It.IsAnyType, System.Exception, string>>()));
        }

        /// <summary>
        /// Checks both the HTTP status and the code in the JSON body.
        /// </summary>
        private static void AssertAnswer((HttpStatusCode Status, JObject Body) answer, HttpStatusCode status, int code)
        {
            Assert.AreEqual(status, answer.Status);
            Assert.AreEqual(code, (int)answer.Body["code"]);
        }
    }
}
