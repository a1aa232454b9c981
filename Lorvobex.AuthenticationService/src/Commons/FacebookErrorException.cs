/*
 * Exception that carries only a message string, which it passes unchanged to the base Exception.
 */
using System;

namespace Lorvobex.AuthenticationService.Commons
{
    public class FacebookErrorException : Exception
    {
        public FacebookErrorException(string message) : base(message)
        {
        }
    }
}
