/*
 * Uses the seeded administrator's credentials as the Swagger example, which the Swagger test
 * checks against SeedLogin.
 */
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationManager.Api.Model.Examples
{
    public class LoginDtoExample : IExamplesProvider<LoginRequest>
    {
        public LoginRequest GetExamples()
        {
            return new LoginRequest { Login = "admin@security.local", Password = "Admin@12345" };
        }
    }
}
