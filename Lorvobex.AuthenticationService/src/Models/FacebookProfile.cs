/*
 * Plain holder that bundles a token, a parsed profile and a list of permission names.
 */
using System.Collections.Generic;

namespace Lorvobex.AuthenticationService.Models
{
    public class FacebookProfile
    {
        public string Token { get; set; }
        public FacebookLogin Profile { get; set; }

        public IEnumerable<string> Permissions { get; set; }
    }
}
