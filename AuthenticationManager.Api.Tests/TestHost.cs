/*
 * Starts the API once in memory through a shared WebApplicationFactory and gives the tests helpers
 * over it: fresh logins and references, scoped services, an HTTP sender that adds the bearer token
 * and activity headers, sign-in for the seed account, and a reader for recorded mail. Every Send
 * makes a new client from the same factory, so all tests share the one host and its database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Authentication.DataRepository.Interface;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AuthenticationManager.Api.Tests
{
    /// <summary>
    /// The API as the program starts it, over the MariaDB and the mail stand-in that ./run.sh test brings up.
    /// </summary>
    public static class TestHost
    {
        public const string SeedLogin = "admin@security.local";
        public const string SeedPassword = "Admin@12345";
        public static readonly WebApplicationFactory<Startup> Factory = new WebApplicationFactory<Startup>();

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every call yields a login no
        /// earlier run has used.
        /// </summary>
        public static string NewLogin() => $"{Guid.NewGuid():N}@tests.local";

        public static string NewReference() => Guid.NewGuid().ToString();

        /// <summary>
        /// Each call opens a new scope, so scoped services are not shared between calls.
        /// </summary>
        public static T Service<T>() => Factory.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

        public static IUserRepository Repository() => Service<IUserRepository>();

        public static async Task<(HttpStatusCode Status, JObject Body)> Send(HttpMethod method, string url, object body = null,
            string token = null, string activityBy = "tests")
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (activityBy != null)
                request.Headers.Add("activityBy", activityBy);
            // activityFrom is always sent; only activityBy can be left out, by passing null.
            request.Headers.Add("activityFrom", "tests");
            HttpResponseMessage response = await Factory.CreateClient().SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            // Only an answer starting with "{" is parsed; an empty or non-object body gives a null
            // Body.
            return (response.StatusCode, text.StartsWith("{") ? JObject.Parse(text) : null);
        }

        public static async Task<(HttpStatusCode Status, JObject Body)> SignIn(string login, string password)
        {
            return await Send(HttpMethod.Post, "v1/api/Authenticate", new { login, password });
        }

        public static async Task<string> SeedToken()
        {
            // Signs in anew on each call, so every caller gets a fresh token.
            return (string)(await SignIn(SeedLogin, SeedPassword)).Body["response"]["JWTResultToken"];
        }

        /// <summary>
        /// The last message of this type that the mail stand-in took for this login.
        /// </summary>
        public static JObject MailTo(string login, string type)
        {
            // Reads the file named by MAIL_OUTBOX as one JSON message per line; Last throws if no
            // line matches both the login and the type.
            return File.ReadLines(Environment.GetEnvironmentVariable("MAIL_OUTBOX")).Select(JObject.Parse)
                .Last(message => (string)message["To"] == login && (string)message["Type"] == type);
        }
    }
}
