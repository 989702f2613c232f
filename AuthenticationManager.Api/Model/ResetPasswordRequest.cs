/*
 * Body for setting a new password with a reset key; both fields are [Required].
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class ResetPasswordRequest
    {
        [Required]
        public string ResetKey { get; set; }
        [Required]
        public string Password { get; set; }
    }
}
