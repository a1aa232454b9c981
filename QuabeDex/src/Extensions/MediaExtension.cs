/*
 * Gets a photo for upload. One method makes sure camera or storage permission is granted and asks
 * the user when it is not. The other takes a photo or picks one from the gallery, then rejects it
 * if it is too large. Failures, including the user cancelling, come back as exceptions rather than
 * null results.
 */
using System;
using System.Threading.Tasks;
using QuabeDex.Common;
using QuabeDex.Resx;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace QuabeDex.Extensions
{
    public static class MediaExtension
    {
        const long MAXIMUM_FILE_SIZE = Constant.MaxFileSize;

        public static async Task CheckMediaPermission(this Permission permission)
        {
            if ((permission != Permission.Camera) && (permission != Permission.Storage))
            {
                throw new ArgumentException("Only for ask Camera or Storage permission");
            }
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                // The request result is read back from the returned dictionary using the same
                // permission key. If it is still not granted, the exception below is thrown.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                status = results[permission];
            }
            if (status != PermissionStatus.Granted)
            {
                throw new MediaPermissionException(new[] { permission });
            }
        }

        public static async Task<MediaFile> GetImage(this Permission permission)
        {
            if (permission == Permission.Camera && (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported))
                throw new NotSupportedException(AppResources.NO_CAMERA);

            // Any permission other than Camera picks from the gallery. Both paths ask for
            // compression quality 25, and only the camera path allows cropping.
            var mediaFile = permission == Permission.Camera ? await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { CompressionQuality = 25, AllowCropping = true })
                                                            : await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { CompressionQuality = 25 });
            // A null file means the user backed out, so it is reported as a cancellation.
            if (mediaFile == null)
                throw new OperationCanceledException();

            using (var stream = mediaFile.GetStream())
            {
                if (stream.Length > MAXIMUM_FILE_SIZE)
                    throw new Exception(AppResources.PICKED_PHOTO_TOO_LARGE);
            }

            return mediaFile;
        }
    }
}
