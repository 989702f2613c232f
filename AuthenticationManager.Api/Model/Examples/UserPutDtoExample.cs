/*
 * Supplies the sample UserPutDto that Swagger shows for user updates. Startup picks it up by
 * scanning the assembly of LoginDtoExample.
 */
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationManager.Api.Model.Examples
{
    public class UserPutDtoExample : IExamplesProvider<UserPutDto>
    {
        public UserPutDto GetExamples()
        {
            // Sets every field that UserPutDto marks [Required], plus a ContactId.
            return new UserPutDto
            {
                Login = "jane.doe@security.local",
                ContactId = 3,
                CompanyReference = "11111111-1111-1111-1111-111111111111",
                ContactReference = "bbbbbbbb-0000-0000-0000-000000000003"
            };
        }
    }
}
