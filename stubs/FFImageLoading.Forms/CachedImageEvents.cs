// Stand-in for FFImageLoading.Forms.CachedImageEvents: the arguments of CachedImage's load events.
using System;
using FFImageLoading.Work;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class DownloadStartedEventArgs : EventArgs
        {
        }

        public class SuccessEventArgs : EventArgs
        {
            /// <summary>
            /// Unlike the library, no LoadingResult is taken or kept here.
            /// </summary>
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }

        public class FinishEventArgs : EventArgs
        {
        }
    }
}
