/*
 * Supplies the Swagger example body for a version-two user post: a login, a contact id, and
 * company and contact references, with no password set.
 */
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationManager.Api.Model.Examples
{
    public class UserPostV2Example : IExamplesProvider<UserPostV2>
    {
        public UserPostV2 GetExamples()
        {
            return new UserPostV2
            {
                Login = "jane.doe@security.local",
                ContactId = 3,
                CompanyReference = "11111111-1111-1111-1111-111111111111",
                ContactReference = "bbbbbbbb-0000-0000-0000-000000000003"
            };
        }
    }
}
