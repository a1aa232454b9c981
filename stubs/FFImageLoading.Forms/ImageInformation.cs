// Stand-in for FFImageLoading.Work.ImageInformation and ITransformation: what a load found out about a picture, and the
// transformations a CachedImage holds.
namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public int OriginalWidth { get; internal set; }

        public int OriginalHeight { get; internal set; }
    }

    /// <summary>
    /// A change applied to a picture before it is shown. Nothing draws pictures here, so a transformation
    /// only keeps its settings.
    /// </summary>
    public interface ITransformation
    {
    }
}
