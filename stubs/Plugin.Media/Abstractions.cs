// Stand-in for Plugin.Media.Abstractions: the picked or taken picture, the request options and the permission error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Permissions.Abstractions;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// A picture file; each GetStream call opens it afresh for reading.
    /// </summary>
    public class MediaFile : IDisposable
    {
        private readonly string _Path;

        public MediaFile(string path)
        {
            _Path = path;
        }

        public Stream GetStream()
        {
            return File.OpenRead(_Path);
        }

        /// <summary>
        /// The file is the host's, so nothing is deleted; the streams handed out are closed by their readers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;

        public bool AllowCropping { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(params Permission[] permissions)
            : base($"{string.Join(", ", permissions.Select(x => x.ToString()))} permission(s) are required.")
        {
            Permissions = permissions;
        }

        public IEnumerable<Permission> Permissions { get; }
    }
}
