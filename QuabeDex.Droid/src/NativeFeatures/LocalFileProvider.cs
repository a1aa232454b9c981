/*
 * Copies a stream into a file under a "pdf" folder on external storage and returns the file's
 * path. The base path it reports is the Android asset URL, not that folder.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Widget;
using Android.OS;
using QuabeDex.Droid.NativeFeatures;
using QuabeDex.NativeFeatures;

namespace QuabeDex.Droid.NativeFeatures
{
    public class LocalFileProvider : ILocalFileProvider
    {
        private readonly string _rootDir = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.Path, "pdf");

        public string GetBasePath()
        {
            return "file:///android_asset/";
        }

        public async Task<string> SaveFileToStorage(Stream stream, string fileName)
        {
            // The folder is created on first save if it is missing.
            if (!Directory.Exists(_rootDir))
            {
                Directory.CreateDirectory(_rootDir);
            }

            var filePath = Path.Combine(_rootDir, fileName);

            // The whole stream is buffered in memory first, and an existing file with that name is
            // overwritten.
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                File.WriteAllBytes(filePath, memoryStream.ToArray());
            }

            return filePath;
        }
    }

}
