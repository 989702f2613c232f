/*
 * Unit tests for UserController in which a mocked IUserService returns fixed ApiResponse codes and
 * each test asserts the HTTP status code the action maps them to. Setup, identical to the
 * authentication tests, builds a fresh AutoFixture with AutoMoq, freezes the user service and
 * configuration mocks so the controller created afterwards shares them, and stubs a ResponseCodes
 * entry plus an ErrorCodes section holding 6105 and 6106. The tests cover adding a user, the
 * forgotten-password request, password reset and status updates, in most cases as one success and
 * one failure pair. Every assertion casts the action result to ObjectResult to read StatusCode.
 */
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Interface;
using AuthenticationManager.Api.Controllers;
using AuthenticationManager.Api.Model;
using AutoFixture;
using AutoFixture.AutoMoq;
using FluentAssertions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using Moq;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AuthenticationManager.Api.Tests.Controllers
{
    [TestFixture]
    public class UserControllerTests
    {
        private IFixture _fixture;
        private Mock<IUserService> _userService;
        private Mock<IConfiguration> _configuration;
        private UserController _userController;

        [SetUp]
        public void Setup()
        {
            _fixture = new Fixture();
            _fixture.Customize(new AutoMoqCustomization());
            // BindingInfo is built without auto-filled properties when AutoFixture constructs the
            // controller's object graph.
            _fixture.Customize<BindingInfo>(c => c.OmitAutoProperties());
            // Freezing before creating the controller is what makes the controller and these
            // fields share one mock; swapping the two steps would leave the setups below without
            // effect on the controller.
            _userService = _fixture.Freeze<Mock<IUserService>>();
            _configuration = _fixture.Freeze<Mock<IConfiguration>>();

            _userController = _fixture.Create<UserController>();

            // Recursive Moq setup: GetSection with this key returns a section whose Value is
            // "Invalid Input".
            _configuration.Setup(x => x.GetSection("ResponseCodes:6115").Value)
                        .Returns("Invalid Input");

            var sectionMock6105 = new Mock<IConfigurationSection>();
            sectionMock6105.Setup(s => s.Value).Returns("6105");

            var sectionMock6106 = new Mock<IConfigurationSection>();
            sectionMock6106.Setup(s => s.Value).Returns("6106");

            var errorCodeSectionMock = new Mock<IConfigurationSection>();
            // Enumerating the ErrorCodes children yields exactly two sections, with values "6105"
            // and "6106".
            errorCodeSectionMock.Setup(s => s.GetChildren()).Returns(new List<IConfigurationSection> { sectionMock6105.Object, sectionMock6106.Object });

            _configuration.Setup(c => c.GetSection("ErrorCodes"))
                            .Returns(errorCodeSectionMock.Object);
        }

        [Test]
        public async Task Post_should_return_Created_Response()
        {
            // AddUser answers 6121 for any User, and the test expects that code to produce 201
            // Created.
            _userService.Setup(x => x.AddUser(It.IsAny<User>()))
                        .Returns((Task.FromResult(new ApiResponse
                        {
                            Code = 6121,
                            Message = "User is Added"
                        })));
            // Arranges ForgetPassword for any User and any second argument, but only when the
            // third argument is exactly "NewUser". The setup runs on a task-pool thread, and
            // awaiting that task ensures it is registered before Post is called below.
            await Task.Factory.StartNew(() => _userService.Setup(x => x.ForgetPassword(It.IsAny<User>(), It.IsAny<string>(), "NewUser")).Returns((Task.FromResult(new ApiResponse
            {
                Code = 6121,
                Message = "User is Added"
            }))));
            // Random GUID strings fill the password and both references, so no assertion can
            // depend on their values; the two leading "1" arguments are the same in every test.
            var sut = await _userController.Post("1", "1", new UserPostV2
            {
                 Login = "Test123@test.com", Password= Guid.NewGuid().ToString(), ContactId=1,
                  CompanyReference=Guid.NewGuid().ToString(),ContactReference=Guid.NewGuid().ToString()
            });
            // The expected status is the literal 201 rather than an HttpStatusCode value.
            Assert.AreEqual(201, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task Post_should_Return_InternalServerError_When_Service_Unable_To_Add()
        {
            // Here only AddUser is arranged, with code 6122, and no ForgetPassword setup is made,
            // unlike the Created test.
            _userService.Setup(x => x.AddUser(It.IsAny<User>())).Returns((Task.FromResult(new ApiResponse
            {
                Code = 6122,
                Message = "Fail to add User"
            })));
            var sut = await _userController.Post("1", "1", new UserPostV2
            {
                Login = "Test123@test.com",
                Password = Guid.NewGuid().ToString(),
                ContactId = 1,
                CompanyReference = Guid.NewGuid().ToString(),
                ContactReference = Guid.NewGuid().ToString()
            });
            sut.Should().NotBeNull();
            // The test expects code 6122 to produce 500.
            Assert.AreEqual(500, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task ForgetPasswordRequest_should_Return_InternalServerError_When_Service_Unable_To_Save()
        {
            // All three ForgetPassword arguments are matched with It.IsAny, so this setup applies
            // whatever the controller passes as the third argument.
            _userService.Setup(x => x.ForgetPassword(It.IsAny<User>(), It.IsAny<string>(),
                    It.IsAny<string>()))
                        .Returns(Task.FromResult(new ApiResponse
                        {
                            Code = 6128,
                            Message = "User with provided email doesn't exist"
                        }));
            // The request carries an email and a base URL, and the service mock ignores both
            // because its matchers accept any input.
            var sut = await _userController.ForgetPassword("1", "1", new ForgetPasswordRequest()
            {
                 Email = "jane.doe@portal.example",BaseUrl="portal.example"
            });
            sut.Should().NotBeNull();
            // The test expects code 6128 to produce 500 rather than 404 or 400.
            Assert.AreEqual((int)System.Net.HttpStatusCode.InternalServerError, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task ForgetPasswordRequest_should_Return_Ok()
        {
            // Same matchers as the failure test; only the returned code differs (6129).
            _userService.Setup(x => x.ForgetPassword(It.IsAny<User>(), It.IsAny<string>(),
                    It.IsAny<string>()))
                        .Returns(Task.FromResult(new ApiResponse
                        {
                            Code = 6129,
                            Message = "Reset password request saved successfully"
                        }));
            var sut = await _userController.ForgetPassword("1", "1", new ForgetPasswordRequest()
            {
                Email = "jane.doe@portal.example", BaseUrl = "portal.example"
            });
            sut.Should().NotBeNull();
            // The test expects code 6129 to produce 200.
            Assert.AreEqual((int)System.Net.HttpStatusCode.OK, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task ResetPassword_should_Return_InternalServerError_When_Service_Unable_To_Save()
        {
            // ResetPassword answers 6133 for any User.
            _userService.Setup(x => x.ResetPassword(It.IsAny<User>()))
                        .Returns(Task.FromResult(new ApiResponse
                        {
                            Code = 6133,
                            Message = "Wrong Change Password Input"
                        }));
            // The reset key and password are arbitrary strings; the mock accepts any User built
            // from them.
            var sut = await _userController.ResetPassword("1", "1", new ResetPasswordRequest()
            {
                ResetKey = "sdfsdf",Password="brweb"
            });
            sut.Should().NotBeNull();
            // The test expects code 6133 to produce 500.
            Assert.AreEqual((int)System.Net.HttpStatusCode.InternalServerError, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task ResetPassword_should_Return_Ok()
        {
            // Code 6112 is the same success code the ChangePassword test uses, and here the test
            // also expects it to produce 200.
            _userService.Setup(x => x.ResetPassword(It.IsAny<User>()))
                        .Returns(Task.FromResult(new ApiResponse
                        {
                            Code = 6112,
                            Message = "Password Changed"
                        }));
            var sut = await _userController.ResetPassword("1", "1", new ResetPasswordRequest()
            {
                ResetKey = "sdfsdf", Password="brweb"
            });
            sut.Should().NotBeNull();
            Assert.AreEqual((int)System.Net.HttpStatusCode.OK, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task UserStatusUpdate_should_Return_BadRequest_When_Invalid_Input()
        {
            // No service behaviour is arranged for this test; it differs from the two status tests
            // below in that respect and in passing the status "Reset" instead of "Disabled" or
            // "Active".
            var sut = await _userController.UpdateUserStatus("1", "1", "12F7D444-3DF3-4FC4-9D1E-690CDE7410C6",
                      "Reset");
            sut.Should().NotBeNull();
            // The test expects 400 for the "Reset" status.
            Assert.AreEqual((int)System.Net.HttpStatusCode.BadRequest, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task UserStatusUpdate_should_Return_NotFound_When_User_Not_Exists()
        {
            // Matches any User and any strings for both remaining arguments, returning code 6139.
            _userService.Setup(x => x.UpdateUserStatus(It.IsAny<User>(), It.IsAny<string>(), 
                    It.IsAny<string>()))
                        .Returns(Task.FromResult(new ApiResponse
                        {
                            Code = 6139,
                            Message = "User status not found"
                        }));
            // The user identifier is the same GUID string in all three status tests, so only the
            // status text and the mocked code vary between them.
            var sut = await _userController.UpdateUserStatus("1", "1", "12F7D444-3DF3-4FC4-9D1E-690CDE7410C6",
                      "Disabled");
            sut.Should().NotBeNull();
            // The test expects code 6139 to produce 404.
            Assert.AreEqual((int)System.Net.HttpStatusCode.NotFound, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }

        [Test]
        public async Task UserStatusUpdate_should_Return_OK()
        {
            // Code 6134 is the success answer for a status update in these tests.
            _userService.Setup(x => x.UpdateUserStatus(It.IsAny<User>(), It.IsAny<string>(), 
                    It.IsAny<string>()))
                        .Returns(Task.FromResult(new ApiResponse
                        {
                            Code = 6134,
                            Message = "User status updated"
                        }));
            var sut = await _userController.UpdateUserStatus("1", "1","12F7D444-3DF3-4FC4-9D1E-690CDE7410C6",
                      "Active");
            sut.Should().NotBeNull();
            // The test expects code 6134 with the status "Active" to produce 200.
            Assert.AreEqual((int)System.Net.HttpStatusCode.OK, ((Microsoft.AspNetCore.Mvc.ObjectResult)sut).StatusCode);
        }
    }
}
