/*
 * Draws a custom entry on Android as an EditText with a rounded GradientDrawable background,
 * optional images scaled from drawable resources, and a tappable eye icon that toggles password
 * masking. OnElementChanged builds all of this for each new element and caches the element and
 * drawables in fields. OnElementPropertyChanged later recolors that same background, so it depends
 * on OnElementChanged having installed the GradientDrawable first. The touch handler uses the
 * cached eye drawable's bounds to decide whether a tap hit the icon, then swaps the icon and flips
 * the element's IsPassword.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;
using QuabeDex.Controls;
using QuabeDex.Droid.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using EditText = Android.Widget.EditText;
using View = Android.Views.View;

namespace QuabeDex.Droid.Renderers
{
    public class ExtEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Typed copy of Element, set in OnElementChanged; it is null whenever the element is not
        /// an ExtEntry.
        /// </summary>
        private ExtEntry _Element;

        private BitmapDrawable _PasswordDrawable;
        /// <summary>
        /// Kept so the touch handler can redraw the left image when it swaps the eye icon; it is
        /// set only in the left-aligned password case, so otherwise the redraw has no left image.
        /// </summary>
        private BitmapDrawable _LeftDrawable;

        /// <summary>
        /// Starts false because the entry begins masked.
        /// </summary>
        private bool _IsPasswordShown = false;

        public ExtEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var editText = this.Control;

            if (e.PropertyName.Equals(ExtEntry.EntryBackgroundColorProperty.PropertyName))
            {
                // The cast assumes the background is the GradientDrawable set in OnElementChanged;
                // any other background throws InvalidCastException.
                var gradientDrawable = (GradientDrawable)editText.Background;

                gradientDrawable.SetColor(this._Element.EntryBackgroundColor.ToAndroid());
            }

            if (e.PropertyName.Equals(ExtEntry.BorderWidthProperty.PropertyName) || e.PropertyName.Equals(ExtEntry.BorderColorProperty.PropertyName))
            {
                var gradientDrawable = (GradientDrawable)editText.Background;

                // Border width is given in dip, converted to pixels and truncated to a whole
                // pixel.
                var borderWidth = (int)this._Element.BorderWidth.GetPxFromDip(this.Context);

                gradientDrawable.SetStroke(borderWidth, this._Element.BorderColor.ToAndroid());
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // The cast runs before the null check, so the field is cleared when the element is
            // detached.
            this._Element = this.Element as ExtEntry;

            if (e.NewElement == null)
            {
                return;
            }

            // On reuse for a new element, the old handler is unhooked and the old eye bitmap
            // disposed, so Touch is not subscribed twice.
            if (e.OldElement != null && this.Control != null)
            {
                this.Control.Touch -= this.EditText_Touch;

                if (this._PasswordDrawable != null)
                {
                    this._PasswordDrawable.Dispose();
                    this._PasswordDrawable = null;
                }
            }

            var control = this.Control;

            // An image takes priority: with Right alignment and IsPassword, only the image is
            // shown and no eye toggle is wired up.
            if (!string.IsNullOrEmpty(this._Element.Image))
            {
                switch (this._Element.ImageAlignment)
                {
                    case ImageAlignment.Left:
                        // Left image plus the eye icon on the right, both kept in fields for the
                        // touch handler.
                        if (this._Element.IsPassword)
                        {
                            this._PasswordDrawable = this.GetDrawable("ic_eye_outline");
                            this._LeftDrawable = this.GetDrawable(this._Element.Image);
                            control.SetCompoundDrawablesWithIntrinsicBounds(this._LeftDrawable, null, this._PasswordDrawable, null);

                            this.Control.Touch += this.EditText_Touch;
                        }
                        else
                        {
                            control.SetCompoundDrawablesWithIntrinsicBounds(this.GetDrawable(this._Element.Image), null, null, null);
                        }
                        break;
                    case ImageAlignment.Right:
                        control.SetCompoundDrawablesWithIntrinsicBounds(null, null, this.GetDrawable(this._Element.Image), null);
                        break;
                }
            }
            else if (this._Element.IsPassword)
            {
                this._PasswordDrawable = this.GetDrawable("ic_eye_outline");
                control.SetCompoundDrawablesWithIntrinsicBounds(null, null, this._PasswordDrawable, null);

                this.Control.Touch += this.EditText_Touch;
            }

            // Raw pixel gap between the text and the images.
            control.CompoundDrawablePadding = 25;

            var gradientDrawable = new GradientDrawable();
            gradientDrawable.Mutate();
            gradientDrawable.SetCornerRadius(this._Element.CornerRadius.GetPxFromDip(this.Context));

            gradientDrawable.SetColor(this._Element.EntryBackgroundColor.ToAndroid());

            control.SetBackground(gradientDrawable);
            // SrcAtop tints the whole background shape with LineColor, drawn over the fill color.
            this.Control.Background.SetColorFilter(this._Element.LineColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

            if (this._Element.HorizontalTextAlignment == Xamarin.Forms.TextAlignment.Center)
            {
                control.Gravity = GravityFlags.Center;
            }
            else
            {
                control.Gravity = GravityFlags.CenterVertical;
            }

            // Adds 12 dip to each side and 2 dip to top and bottom before converting; for example,
            // a Left padding of 0 becomes 12 dip.
            control.SetPadding((int)((float)this._Element.Padding.Left + 12).GetPxFromDip(this.Context), (int)((float)this._Element.Padding.Top + 2).GetPxFromDip(this.Context),
                (int)((float)this._Element.Padding.Right + 12).GetPxFromDip(this.Context), (int)((float)this._Element.Padding.Bottom + 2).GetPxFromDip(this.Context));
        }

        /// <summary>
        /// Looks up a drawable by resource name and requires it to be a BitmapDrawable, otherwise
        /// the cast throws; the result is fitted into a box of twice ImageWidth by twice
        /// ImageHeight pixels.
        /// </summary>
        private BitmapDrawable GetDrawable(string imageEntryImage)
        {
            var resourceId = this.Resources.GetIdentifier(imageEntryImage, "drawable", this.Context.PackageName);

            var drawable = ContextCompat.GetDrawable(this.Context, resourceId);
            var bitmapDrawable = (BitmapDrawable)drawable;
            var bitmap = bitmapDrawable.Bitmap;

            return new BitmapDrawable(this.Resources, this.ScaleBitmapAndKeepRatio(bitmap, this._Element.ImageHeight * 2, this._Element.ImageWidth * 2));
        }

        private Bitmap ScaleBitmapAndKeepRatio(Bitmap targetBitmap, int reqHeightInPixels, int reqWidthInPixels)
        {
            using (var matrix = new Matrix())
            {
                // Center fitting keeps the aspect ratio: a 100x50 bitmap fitted into 40x40 scales
                // by 0.4 to 40x20.
                matrix.SetRectToRect(new RectF(0, 0, targetBitmap.Width, targetBitmap.Height), new RectF(0, 0, reqWidthInPixels, reqHeightInPixels), Matrix.ScaleToFit.Center);

                var scaledBitmap = Bitmap.CreateBitmap(targetBitmap, 0, 0, targetBitmap.Width, targetBitmap.Height, matrix, true);

                return scaledBitmap;
            }
        }

        private void EditText_Touch(object sender, View.TouchEventArgs e)
        {
            if (e.Event.Action == MotionEventActions.Down && this._PasswordDrawable != null)
            {
                if (sender is View view && this._Element != null)
                {
                    // Treats the icon's pixel width as dip and converts it, giving a generous
                    // slack margin around the hit area.
                    var width = this._PasswordDrawable.Bounds.Width().GetPxFromDip(this.Context);
                    var x = e.Event.GetX();
                    var y = e.Event.GetY();

                    var bounds = this._PasswordDrawable.Bounds;

                    // Hit area runs horizontally from the icon's left edge minus the slack to past
                    // the right padding, and vertically across the content area plus the slack.
                    if (x >= (view.Width - bounds.Width() - width) && x <= (view.Width - view.PaddingRight) + width &&
                            y >= view.PaddingTop - width && y <= (view.Height - view.PaddingBottom) + width)
                    {
                        if (this._IsPasswordShown)
                        {
                            this._PasswordDrawable = this.GetDrawable("ic_eye_outline");
                        }
                        else
                        {
                            this._PasswordDrawable = this.GetDrawable("ic_eye_off_outline");
                        }
                        this.Control.SetCompoundDrawablesWithIntrinsicBounds(this._LeftDrawable, null, this._PasswordDrawable, null);

                        // After the flip, IsPassword becomes the inverse, so the text is masked
                        // exactly when it is not shown.
                        this._IsPasswordShown = !this._IsPasswordShown;
                        this._Element.IsPassword = !this._IsPasswordShown;
                        // Consuming the down event keeps the EditText from also handling the tap
                        // on the icon.
                        e.Handled = true;
                        return;
                    }
                }
            }

            // Every other touch falls through to the EditText's normal handling.
            e.Handled = false;
        }
    }
}
