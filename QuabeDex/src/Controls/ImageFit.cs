/*
 * Sizes a cached image to its constraints while keeping its aspect ratio. OnMeasure first asks the
 * base for the image's natural size under unbounded constraints, then derives the missing or
 * limiting dimension from that ratio.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using FFImageLoading;

namespace QuabeDex.Controls
{
	public  class ImageFit : CachedImage
	{
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			var consultImageSize = base.OnMeasure(double.PositiveInfinity, double.PositiveInfinity);


			// A 0×0 natural size gives no ratio, so the base measurement with the real constraints
			// is returned.
			if (consultImageSize.Request.Height == 0 && consultImageSize.Request.Width == 0)
				return base.OnMeasure(widthConstraint, heightConstraint);

			var ratio = consultImageSize.Request.Width / consultImageSize.Request.Height;

			if (double.IsInfinity(heightConstraint))
			{
				if (double.IsInfinity(widthConstraint))
				{
					widthConstraint = consultImageSize.Request.Width;
					heightConstraint = consultImageSize.Request.Height;
				}
				else
				{
					// Only the width is bounded: a 200×100 image under width 300 gets height 300 ×
					// 100 / 200 = 150.
					heightConstraint = (widthConstraint * consultImageSize.Request.Height) / consultImageSize.Request.Width;
				}
			}
			else if (double.IsInfinity(widthConstraint))
			{
				widthConstraint = (heightConstraint * consultImageSize.Request.Width) / consultImageSize.Request.Height;
			}
			else
			{
				// specific width and height
				var constraintRatio = widthConstraint / heightConstraint;

				// Both bounded: the side that limits first sets the factor; 200×100 (ratio 2) in
				// 100×100 (ratio 1) uses 100/200 = 0.5, giving 100×50.
				var resizeFactor = ratio >= constraintRatio ?
					widthConstraint / consultImageSize.Request.Width :
					heightConstraint / consultImageSize.Request.Height;

				widthConstraint = consultImageSize.Request.Width * resizeFactor;
				heightConstraint = consultImageSize.Request.Height * resizeFactor;
			}

			return new SizeRequest(new Size(widthConstraint, heightConstraint));
		}
	}
}
