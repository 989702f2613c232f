/*
 * Unit tests for AuthenticateController in which the user service and configuration are Moq mocks,
 * so each test fixes the service's ApiResponse code and checks which MVC result or HTTP status the
 * action returns. Setup runs before every test and rebuilds the fixture, both mocks and the
 * controller, so no arrangement carries over between tests. The configuration mock answers a
 * ResponseCodes lookup and lists 6105 and 6106 as the children of the ErrorCodes section.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using AuthenticationManager.Api.Model;
using Authentication.BusinessObjects;
using AutoFixture;
using NUnit.Framework;
using System.Net;
using AuthenticationManager.Api.Controllers;
using AutoFixture.AutoMoq;
using FluentAssertions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using Moq;
using Newtonsoft.Json.Linq;

namespace AuthenticationManager.Api.Tests.Controllers
{
    [TestFixture]
    public class AuthenticateControllerTests
    {
        /// <summary>
        /// AutoFixture container that builds the controller; with AutoMoqCustomization it supplies
        /// Moq mocks for any interface the constructor asks for.
        /// </summary>
        private IFixture _fixture;
        private Mock<IUserService> _userService;
        private Mock<IConfiguration> _configuration;
        private AuthenticateController _authenticateController;

        [SetUp]
        public void Setup()
        {
            _fixture = new Fixture();
            _fixture.Customize(new AutoMoqCustomization());
            // BindingInfo is left without generated property values when AutoFixture builds the
            // controller and the objects it holds.
            _fixture.Customize<BindingInfo>(c => c.OmitAutoProperties());
            // Freeze must come before Create so the controller receives these same mock instances;
            // if the order were reversed, setups made on these fields would not reach the
            // controller.
            _userService = _fixture.Freeze<Mock<IUserService>>();
            _configuration = _fixture.Freeze<Mock<IConfiguration>>();

            // The mocks are configured after the controller exists, which works because the
            // controller holds references to the frozen mocks rather than snapshots of them.
            _authenticateController = _fixture.Create<AuthenticateController>();

            // Moq sets up the chained call recursively: GetSection for this key returns a mock
            // section whose Value is "Invalid Input".
            _configuration.Setup(x => x.GetSection("ResponseCodes:6115").Value)
                        .Returns("Invalid Input");

            var sectionMock6105 = new Mock<IConfigurationSection>();
            sectionMock6105.Setup(s => s.Value).Returns("6105");

            var sectionMock6106 = new Mock<IConfigurationSection>();
            sectionMock6106.Setup(s => s.Value).Returns("6106");

            var errorCodeSectionMock = new Mock<IConfigurationSection>();
            // GetChildren yields two sections whose values are "6105" and "6106", so anything
            // enumerating ErrorCodes sees exactly those two codes.
            errorCodeSectionMock.Setup(s => s.GetChildren()).Returns(new List<IConfigurationSection> { sectionMock6105.Object, sectionMock6106.Object});

            // Only the exact key "ErrorCodes" is arranged; other GetSection calls fall back to the
            // mock's default behaviour.
            _configuration.Setup(c => c.GetSection("ErrorCodes"))
                            .Returns(errorCodeSectionMock.Object);
        }

        [Test]
        public async Task Authenticate_should_return_Ok_Response()
        {
            // Only this test replaces ControllerContext with a fresh DefaultHttpContext whose
            // connection has a remote IP address set.
            _authenticateController.ControllerContext = new ControllerContext();
            _authenticateController.ControllerContext.HttpContext = new DefaultHttpContext();
            _authenticateController.ControllerContext.HttpContext.Connection.RemoteIpAddress = new System.Net.IPAddress(175177931);
            // Any User argument matches, and the service answers with code 6101 plus a JObject
            // payload holding a token and a status.
            _userService.Setup(x => x.Authenticate(It.IsAny<User>()))
                        .Returns(Task.FromResult(new ApiResponse
                        {
                            Code = 6101,
                            Message = "Logged in Successfully.",
                            Response = JObject.FromObject(new { JWTResultToken = "<jwt-token>", Status = "Active" })
                        }));
            var sut = await _authenticateController.Authenticate(new LoginRequest
            {
                Login = "Test123@test.com", Password = "Password1!"
            });
            // Only the result type is checked here, not the status code or the body.
            sut.Should().BeOfType<OkObjectResult>();
        }

        [Test]
        public async Task ChangePassword_should_Return_BadRequest_When_Service_Returns_Error()
        {
            // Code 6105 is one of the two values listed under ErrorCodes in Setup.
            _userService.Setup(x => x.ChangePassword(It.IsAny<User>()))
                        .Returns((Task.FromResult(new ApiResponse
                        {
                            Code = 6105
                        })));

            var sut = await _authenticateController.ChangePassword("1", "Unit Test",
                new UserPasswordChangeRequest
                {
                    Password = "Password",
                    NewPassword = "NewPassword",
                    Login = "Test123@test.com"
                });

            sut.Should().NotBeNull();
            // The result is cast to ObjectResult to read StatusCode, so this test also fails with
            // an exception if the action returns a result of another type.
            Assert.AreEqual((int)HttpStatusCode.BadRequest, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task ChangePassword_should_Return_200()
        {
            // Code 6112 is not among the ErrorCodes children, and the test expects it to produce
            // 200.
            _userService.Setup(x => x.ChangePassword(It.IsAny<User>())).Returns(Task.FromResult(new ApiResponse
            {
                Code = 6112
            }));

            var sut = await _authenticateController.ChangePassword("1", "Unit Testt", new UserPasswordChangeRequest
            {
                Password = "Password",
                NewPassword = "NewPassword",
                Login = "Test123@test.com"
            });
            sut.Should().NotBeNull();
            Assert.AreEqual((int)HttpStatusCode.OK, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }
    }
}
