/*
 * Body of a company switch: the current company and contact and the ones to switch to, each value
 * required, so a missing one fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class CompanySwitcherRequest
    {
        [Required]
        public CompanyRequest CurrentCompany { get; set; }
        [Required]
        public CompanyRequest CompanyToSwitch { get; set; }
    }

    public class CompanyRequest
    {
        [Required]
        public string CompanyReference { get; set; }
        [Required]
        public string ContactReference { get; set; }
    }
}
