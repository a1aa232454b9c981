/*
 * Paints a GradientGrid's Android view group with a top-to-bottom gradient built from its
 * GradientColors. Detaching from an old element clears the background and disposes the drawable,
 * and attaching to a new one installs a fresh gradient.
 */
using System.Linq;
using Lorvobex.Controls;
using Lorvobex.Controls.Android;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GradientGrid), typeof(GradientGridRenderer))]
namespace Lorvobex.Controls.Android
{
    /// <summary>
    /// Gradient grid renderer.
    /// </summary>
    public class GradientGridRenderer : VisualElementRenderer<Grid>
    {
        /// <summary>
        /// Gradient currently set as background, kept so it can be disposed when the element
        /// changes.
        /// </summary>
        private GradientDrawable _Drawable;
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Lorvobex.Controls.Android.GradientGridRenderer"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public GradientGridRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Grid> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Background is detached before disposal so the view no longer holds the drawable
                // being released.
                this.ViewGroup.SetBackground(null);

                this._Drawable?.Dispose();
            }

            if (e.NewElement != null)
            {
                // Each color becomes a packed ARGB int; the first color is drawn at the top, the
                // last at the bottom.
                this._Drawable = new GradientDrawable(
                    GradientDrawable.Orientation.TopBottom,
                    (e.NewElement as GradientGrid).GradientColors.Select(x => x.ToAndroid().ToArgb()).ToArray());

                this.ViewGroup.SetBackground(this._Drawable);
            }
        }
    }
}
