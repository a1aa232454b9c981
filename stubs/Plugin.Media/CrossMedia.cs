// Stand-in for Plugin.Media's CrossMedia: the camera and the photo gallery, answered with a picture file the host gives.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>
        /// The picture file that the camera takes and the gallery picks; null (or a missing file)
        /// answers as a user who cancels.
        /// </summary>
        public static string PicturePath { get; set; }

        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    /// <summary>
    /// The picture is handed on as the file is; the compression and cropping options are not applied.
    /// </summary>
    public class MediaImplementation
    {
        /// <summary>
        /// The host may set this to false for a device without a camera.
        /// </summary>
        public bool IsCameraAvailable { get; set; } = true;

        public bool IsTakePhotoSupported { get; set; } = true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(GivenPicture());
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(GivenPicture());
        }

        private static MediaFile GivenPicture()
        {
            var path = CrossMedia.PicturePath;
            return string.IsNullOrWhiteSpace(path) || !File.Exists(path) ? null : new MediaFile(path);
        }
    }
}
