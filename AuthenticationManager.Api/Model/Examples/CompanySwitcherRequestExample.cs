/*
 * Supplies the Swagger example body for a company switch, with the same company and contact
 * references the API test posts and expects to succeed with 6144.
 */
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationManager.Api.Model.Examples
{
    public class CompanySwitcherRequestExample : IExamplesProvider<CompanySwitcherRequest>
    {
        public CompanySwitcherRequest GetExamples()
        {
            return new CompanySwitcherRequest
            {
                CurrentCompany = new CompanyRequest { CompanyReference = "11111111-1111-1111-1111-111111111111", ContactReference = "aaaaaaaa-0000-0000-0000-000000000001" },
                CompanyToSwitch = new CompanyRequest { CompanyReference = "22222222-2222-2222-2222-222222222222", ContactReference = "aaaaaaaa-0000-0000-0000-000000000002" }
            };
        }
    }
}
