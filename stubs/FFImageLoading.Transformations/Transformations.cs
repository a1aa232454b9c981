// Stand-in for FFImageLoading.Transformations: the circle, rounded-corner and grayscale transformations, each keeping
// its settings (nothing draws pictures here).
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>
    /// Crops the picture to a circle with a border of BorderSize in BorderHexColor (such as "#F6F6F6").
    /// </summary>
    public class CircleTransformation : ITransformation
    {
        public double BorderSize { get; set; }

        public string BorderHexColor { get; set; }
    }

    /// <summary>
    /// Rounds the picture's corners by Radius.
    /// </summary>
    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }
    }

    /// <summary>
    /// Turns the picture gray.
    /// </summary>
    public class GrayscaleTransformation : ITransformation
    {
    }
}
