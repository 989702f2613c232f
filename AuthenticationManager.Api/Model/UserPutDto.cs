/*
 * User update body. Unlike UserPostV2, both references are [Required]; ContactId, an int, is zero
 * when omitted.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class UserPutDto
    {
        [Required]
        public string Login { get; set; }
        public int ContactId { get; set; }
        [Required]
        public string CompanyReference { get; set; }
        [Required]
        public string ContactReference { get; set; }
    }
}
