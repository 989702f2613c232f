/*
 * Body of a forgotten-password request: a required email and an optional base URL.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class ForgetPasswordRequest
    {
        [Required]
        public string Email { get; set; }
        public string BaseUrl { get; set; }
    }
}
