using System;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Akavache;
using Lorvobex.ServiceBaseModule;
using Xamarin.Essentials;

namespace QuabeDex.Commons
{
    /// <summary>
    /// Credentials for the API's handlers: the signed-in user's token and the basic credentials of
    /// an environment.
    /// </summary>
    public class HttpHelper : IHttpHelper
    {
        private const string TOKEN_KEY = "token_key";

        /// <summary>
        /// "user:password" for the environment, from the variable QUABEDEX_BASIC_AUTH_DEVELOPMENT or
        /// QUABEDEX_BASIC_AUTH_PRODUCTION; null when it is not set, so requests go without basic
        /// credentials.
        /// </summary>
        public byte[] GenerateBasicAuth(Lorvobex.Configuration.Environment env)
        {
            var credentials = System.Environment.GetEnvironmentVariable("QUABEDEX_BASIC_AUTH_" + env.ToString().ToUpperInvariant());
            return string.IsNullOrEmpty(credentials) ? null : Encoding.UTF8.GetBytes(credentials);
        }

        /// <summary>
        /// The token ProfileService.SaveUser stored: from secure storage, else from the secure blob
        /// cache it falls back to; null when no one is signed in.
        /// </summary>
        public async Task<string> GetTokenAsync()
        {
            try
            {
                var token = await SecureStorage.GetAsync(TOKEN_KEY);
                if (!string.IsNullOrEmpty(token))
                    return token;
            }
            catch (Exception)
            {
            }

            return await BlobCache.Secure.GetObject<string>(TOKEN_KEY).Catch(Observable.Return<string>(null));
        }
    }
}
