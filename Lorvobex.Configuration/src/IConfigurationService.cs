/*
 * Contract for choosing the API environment, resolving its address and getting a persistent device
 * identifier.
 */
using System;

namespace Lorvobex.Configuration
{
    public interface IConfigurationService
    {
        Environment CurrentApiEnvironment();
        string GetApiEnvironment(Environment env, bool takeWebUrl = false);
        void UpdateApiEnvironment(Environment env);
        string GetDeviceId();
    }
}
