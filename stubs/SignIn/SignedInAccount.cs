// Stand-in helper for the sign-in SDK stand-ins: each sign-in hands out its own copy of the host's account.
using Lorvobex.ServiceBaseModule;

namespace SignIn
{
    internal static class SignedInAccount
    {
        public static Account Copy(Account account)
        {
            return new Account
            {
                Token = account.Token,
                Username = account.Username,
                FirstName = account.FirstName,
                LastName = account.LastName,
                Gender = account.Gender,
                ProfilePictureUri = account.ProfilePictureUri,
                Email = account.Email,
                ID = account.ID
            };
        }
    }
}
