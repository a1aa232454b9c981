/*
 * Holds the image URI a banner view displays; it is set only at construction.
 */
using System;
using ReactiveUI;

namespace QuabeDex.ViewCells
{
    public class BannerItemViewModel : ReactiveObject
    {
        public BannerItemViewModel(Uri imageUri)
        {
            ImageUri = imageUri;
        }

        public Uri ImageUri { get; }
    }
}
