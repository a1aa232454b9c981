using System.Threading.Tasks;
using QuabeDex.Common.Enums;
using Environment = Lorvobex.Configuration.Environment;

namespace QuabeDex.NativeFeatures
{
    public interface IPlatformEnvironment
    {
        /// <summary>
        /// The light or dark theme the device is set to.
        /// </summary>
        Task<Theme> GetOperatingSystemTheme();

        /// <summary>
        /// Sets up the image loader's HTTP client for the given API environment; call it before any
        /// image loads.
        /// </summary>
        void SetFFImageHttpClient(Environment env);
    }
}
