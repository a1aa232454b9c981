/*
 * Applies the per-corner CornerRadius of an ExtFrame to the background drawable of the native
 * frame. UpdateCornerRadius runs once both the element and the control exist, and again when the
 * CornerRadius property changes. It converts each corner from Forms units to pixels and sets the
 * results as the drawable's corner radii.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using QuabeDex.Droid.Renderers;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using QuabeDex.Controls;

[assembly: ExportRenderer(typeof(ExtFrame), typeof(ExtFrameRenderer))]

namespace QuabeDex.Droid.Renderers
{
    public class ExtFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public ExtFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control != null)
            {
                UpdateCornerRadius();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // nameof(ExtFrame) is the string "ExtFrame", so this also matches a property with that
            // name.
            if (e.PropertyName == "CornerRadius" ||
                e.PropertyName == nameof(ExtFrame))
            {
                UpdateCornerRadius();
            }
        }

        private void UpdateCornerRadius()
        {
            // If the background is not a GradientDrawable, nothing changes.
            GradientDrawable gradientDrawable = Control.Background as GradientDrawable;

            if (gradientDrawable != null)
            {
                var cornerRadius = (Element as ExtFrame)?.CornerRadius;
                // Null when the element is not an ExtFrame.
                if (!cornerRadius.HasValue)
                {
                    return;
                }
                var topLeftRadius = Context.ToPixels(cornerRadius.Value.TopLeft);
                var topRightRadius = Context.ToPixels(cornerRadius.Value.TopRight);
                var bottomLeftRadius = Context.ToPixels(cornerRadius.Value.BottomLeft);
                var bottomRightRadius = Context.ToPixels(cornerRadius.Value.BottomRight);

                // SetCornerRadii takes an x and a y radius for each corner, clockwise from the
                // top-left, so each value appears twice and bottom-right comes before bottom-left.
                float[] corners = {
                    topLeftRadius, topLeftRadius,
                    topRightRadius, topRightRadius,
                    bottomRightRadius, bottomRightRadius,
                    bottomLeftRadius, bottomLeftRadius
                };

                gradientDrawable.SetCornerRadii(corners);
            }
        }
    }
}
