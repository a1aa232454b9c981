// Stand-in for FFImageLoading.Forms.ImageSourceConverter: a web address becomes a UriImageSource, any other text a file.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme != Uri.UriSchemeFile
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }
    }
}
