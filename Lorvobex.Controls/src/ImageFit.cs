/*
 * Sizes an image to keep its natural aspect ratio within the space it is offered. It measures at
 * unlimited size to find the natural dimensions, then fills whichever constraints are finite.
 */
using Xamarin.Forms;

namespace Lorvobex.Controls
{
    public class ImageFit : Image
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Measures with no limits to get the image's natural pixel size, whatever the real
            // constraints are.
            var sizeRequest = base.OnMeasure(double.PositiveInfinity, double.PositiveInfinity);
            // An unloaded or empty image has a zero dimension; returning early avoids dividing by
            // zero.
            if (sizeRequest.Request.Width <= 0 || sizeRequest.Request.Height <= 0)
                return sizeRequest;
            var ratio = sizeRequest.Request.Width / sizeRequest.Request.Height;

            if (double.IsInfinity(heightConstraint))
            {
                if (double.IsInfinity(widthConstraint))
                {
                    widthConstraint = sizeRequest.Request.Width;
                    heightConstraint = sizeRequest.Request.Height;
                }
                else
                {
                    // Width 100 for a 200x100 image gives height 100*100/200 = 50.
                    heightConstraint = widthConstraint * sizeRequest.Request.Height / sizeRequest.Request.Width;
                }
            }
            else if (double.IsInfinity(widthConstraint))
            {
                widthConstraint = heightConstraint * sizeRequest.Request.Width / sizeRequest.Request.Height;
            }
            else
            {
                var constraintRatio = widthConstraint / heightConstraint;
                // For a 200x100 image (ratio 2) in 300x300 (ratio 1), the width limits the size,
                // so scale = 300/200 = 1.5 and the result is 300x150. The image can be scaled up
                // past its natural size.
                var scale = ratio < constraintRatio ? heightConstraint / sizeRequest.Request.Height : widthConstraint / sizeRequest.Request.Width;

                widthConstraint = sizeRequest.Request.Width * scale;
                heightConstraint = sizeRequest.Request.Height * scale;
            }

            return new SizeRequest(new Size(widthConstraint, heightConstraint));
        }
    }
}
