/*
 * Plain data holder for one user account: a token, name and profile fields and an identifier, all
 * settable strings with no logic.
 */
namespace Lorvobex.ServiceBaseModule
{
    public class Account
    {
        public string Token { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string ProfilePictureUri { get; set; }
        public string Email { get; set; }
        public string ID { get; set; }
    }
}
