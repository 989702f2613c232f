using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    /// <summary>
    /// A new user; blank references and a ContactId of zero are stored as unset.
    /// </summary>
    public class UserPostV2
    {
        [Required]
        public string Login { get; set; }
        public string Password { get; set; }
        public int ContactId { get; set; }
        public string CompanyReference { get; set; }
        public string ContactReference { get; set; }
    }
}
