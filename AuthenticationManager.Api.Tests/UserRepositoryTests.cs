/*
 * Checks the result codes the repository gives for each rule, using the repository exactly as the
 * host builds it against the real database. Each test adds its own fresh users and then asserts
 * the code of every follow-up call, so the expected codes here are what UserService receives. The
 * last test also reads the ApiLog table directly to confirm what LogData stored.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Authentication.BusinessObjects;
using Authentication.BusinessObjects.Implementation;
using Authentication.DataRepository.Interface;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using NUnit.Framework;
using RestSharp;
using static AuthenticationManager.Api.Tests.TestHost;

namespace AuthenticationManager.Api.Tests
{
    /// <summary>
    /// The stored procedures' rules, through UserRepository and DataManager as the host builds them, on MariaDB.
    /// </summary>
    [TestFixture]
    public class UserRepositoryTests
    {
        /// <summary>
        /// Set anew before every test from its own scope.
        /// </summary>
        private IUserRepository _repository;

        [SetUp]
        public void Setup()
        {
            _repository = Repository();
        }

        /// <summary>
        /// Fresh login and references by default, so added users never collide across tests;
        /// ContactId 7 is what sign-in echoes back as "7".
        /// </summary>
        private static User NewUser(string login = null, string contactReference = null)
        {
            return new User
            {
                Login = login ?? NewLogin(), Password = "Secret@1", ContactId = 7, CompanyReference = NewReference(),
                ContactReference = contactReference ?? NewReference(), ActivityBy = "tests", ActivityFrom = "tests"
            };
        }

        [Test]
        public async Task SignIn_gives_the_contact_or_refuses_a_wrong_password_and_an_inactive_user()
        {
            User user = NewUser();
            // Adding a new user answers 6121.
            Assert.AreEqual(6121, await _repository.AddUser(user));

            var result = await _repository.Login(user);
            // Sign-in returns its fields as strings, so codes are compared as text such as "6101".
            Assert.AreEqual("6101", (string)result["Code"]);
            Assert.AreEqual("7", (string)result["ContactID"]);
            Assert.AreEqual("Active", (string)result["Status"]);
            Assert.AreEqual(user.ContactReference, (string)result["ContactReference"]);

            Assert.AreEqual("6102", (string)(await _repository.Login(new User { Login = user.Login, Password = "wrong" }))["Code"]);
            user.Status = Status.Disabled;
            // Disabling answers 6134, and the same user is then refused at sign-in with 6104 even
            // with the right password.
            Assert.AreEqual(6134, await _repository.UpdateUserStatus(user, "tests", "tests"));
            Assert.AreEqual("6104", (string)(await _repository.Login(user))["Code"]);
        }

        [Test]
        public async Task Adding_a_new_login_an_existing_login_a_repeated_contact_and_a_taken_contact()
        {
            User user = NewUser();
            Assert.AreEqual(6121, await _repository.AddUser(user));
            // Adding the same user again answers 6128, the same login with a new contact 6138, and
            // a new login with a taken contact 6122.
            Assert.AreEqual(6128, await _repository.AddUser(user));
            Assert.AreEqual(6138, await _repository.AddUser(NewUser(user.Login)));
            Assert.AreEqual(6122, await _repository.AddUser(NewUser(contactReference: user.ContactReference)));
        }

        [Test]
        public async Task Reset_key_is_made_used_once_and_refused_after()
        {
            User user = NewUser();
            await _repository.AddUser(user);
            ApiResponse request = await _repository.ResetPasswordRequestAddEdit(user);
            Assert.AreEqual(6129, request.Code);
            string resetKey = (string)request.Response["Resetkey"];
            // The key comes back in the payload under "Resetkey" and must be between 1 and 20
            // characters long.
            Assert.That(resetKey.Length, Is.InRange(1, 20));

            var reset = new User { ResetKey = resetKey, NewPassword = "Reset@1" };
            // A user holding only ResetKey and NewPassword resets with 6112 the first time; the
            // same key then answers 6133.
            Assert.AreEqual(6112, await _repository.ChangePassword(reset));
            Assert.AreEqual(6133, await _repository.ChangePassword(reset));

            request = await _repository.ResetPasswordRequestAddEdit(NewUser());
            // A login that was never added answers 6139 with a null payload, the case
            // UserService.ForgetPassword stops on.
            Assert.AreEqual(6139, request.Code);
            Assert.IsNull(request.Response);
        }

        [Test]
        public async Task ChangePassword_refuses_a_wrong_old_password_and_an_unknown_login()
        {
            User user = NewUser();
            await _repository.AddUser(user);
            // A wrong old password answers 6105; a login that was never added answers 6106.
            Assert.AreEqual(6105, await _repository.ChangePassword(new User { Login = user.Login, Password = "wrong", NewPassword = "Changed@1" }));
            Assert.AreEqual(6106, await _repository.ChangePassword(NewUser()));
        }

        [Test]
        public async Task Status_and_edit_of_an_unknown_contact_are_not_found()
        {
            User unknown = NewUser();
            // Neither a status change nor an edit finds a contact that was never added; both
            // answer 6139.
            Assert.AreEqual(6139, await _repository.UpdateUserStatus(unknown, "tests", "tests"));
            Assert.AreEqual(6139, await _repository.EditUser(unknown));
        }

        [Test]
        public async Task CompanySwitch_refuses_a_contact_of_another_login()
        {
            User user = NewUser(), other = NewUser();
            await _repository.AddUser(user);
            await _repository.AddUser(other);
            var current = new CompanyContact { CompanyReference = user.CompanyReference, ContactReference = user.ContactReference };
            var target = new CompanyContact { CompanyReference = other.CompanyReference, ContactReference = other.ContactReference };
            // Switching from one user's contact to another user's contact answers 6145.
            Assert.AreEqual(6145, await _repository.CompanySwitch(new CompanySwitcher { CurrentCompany = current, CompanyToSwitch = target }));
        }

        [Test]
        public async Task LogData_stores_the_call()
        {
            // A new GUID as the request text lets the query below find exactly this row.
            string request = Guid.NewGuid().ToString();
            // LogData is called without await, and its row is expected to be readable right after.
            _repository.LogData("http://mail.test/api", request, new RestResponse { StatusCode = HttpStatusCode.Accepted, Content = "ok" });

            using var connection = new MySqlConnection(Service<IConfiguration>()["UserRepository:ConnectionString"]);
            await connection.OpenAsync();
            var command = new MySqlCommand("SELECT Code FROM ApiLog WHERE Request = @Request", connection);
            command.Parameters.AddWithValue("@Request", request);
            // The Code column holds the response's HTTP status as a number, 202 for Accepted.
            Assert.AreEqual(202, await command.ExecuteScalarAsync());
        }
    }
}
