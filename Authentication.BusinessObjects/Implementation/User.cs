/*
 * Holds one user's sign-in, password, reset and contact values together with who acted and from
 * where; each repository call reads only the fields it needs.
 */
namespace Authentication.BusinessObjects.Implementation
{
    public class User
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string ResetKey { get; set; }
        public int ContactId { get; set; }
        public string CompanyReference { get; set; }
        public string ContactReference { get; set; }
        public string ActivityBy { get; set; }
        public string ActivityFrom { get; set; }
        public string IPAddress { get; set; }
        public Status Status { get; set; }
    }
}
