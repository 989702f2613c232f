/*
 * Carries a login, its current password and the new one, all [Required]; Startup maps it onto User
 * with AutoMapper.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class UserPasswordChangeRequest
    {
        [Required]
        public string Login { get; set; }
        [Required]
        public string Password { get; set; }
        [Required]
        public string NewPassword { get; set; }
    }
}
