using System.IO;
using System.Threading.Tasks;

namespace QuabeDex.NativeFeatures
{
    public interface ILocalFileProvider
    {
        /// <summary>
        /// The base address that local HTML content loads its bundled files from.
        /// </summary>
        string GetBasePath();

        /// <summary>
        /// Writes the stream to a file of that name in the device's storage and returns the file's
        /// full path.
        /// </summary>
        Task<string> SaveFileToStorage(Stream stream, string fileName);
    }
}
