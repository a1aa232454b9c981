/*
 * Renders ExtEditor as a top-aligned EditText on a rounded GradientDrawable that is filled with
 * BackgroundColor and tinted with LineColor. The drawable is built once, when the first element
 * attaches. Later changes to BackgroundColor, BorderWidth and BorderColor edit that same drawable
 * through the cached _Element.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using QuabeDex.Controls;
using QuabeDex.Droid.Helpers;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtEditor), typeof(QuabeDex.Droid.Renderers.ExtEditorRenderer))]
namespace QuabeDex.Droid.Renderers
{
    public class ExtEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// Refreshed on every OnElementChanged, even when the setup below is skipped.
        /// </summary>
        private ExtEditor _Element;

        public ExtEditorRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var editText = Control;

            // Both checks run without returning, and each casts Background to GradientDrawable,
            // which holds only after the setup in OnElementChanged.
            if (e.PropertyName.Equals("BackgroundColor"))
            {
                GradientDrawable drawable = (GradientDrawable)editText.Background;
                drawable.SetColor(_Element.BackgroundColor.ToAndroid());
            }

            // No border is drawn at setup; a stroke appears only after BorderWidth or BorderColor
            // changes.
            if (e.PropertyName.Equals("BorderWidth") || e.PropertyName.Equals("BorderColor"))
            {
                GradientDrawable drawable = (GradientDrawable)editText.Background;
                int borderWidth = (int)ViewHelper.GetPxFromDip(_Element.BorderWidth, Context);
                drawable.SetStroke(borderWidth, _Element.BorderColor.ToAndroid());
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            _Element = (ExtEditor)Element;

            // Styling is built only when an element is first attached, not when it is replaced or
            // removed.
            if (e.OldElement != null || e.NewElement == null)
            {
                return;
            }

            var editText = Control;
            // 25 is in pixels and is not converted from dip.
            editText.CompoundDrawablePadding = 25;

            GradientDrawable gradientDrawable = new GradientDrawable();
            gradientDrawable.Mutate();
            gradientDrawable.SetCornerRadius(ViewHelper.GetPxFromDip(_Element.CornerRadius, Context));
            gradientDrawable.SetColor(_Element.BackgroundColor.ToAndroid());
            editText.SetBackground(gradientDrawable);
            editText.Background.SetColorFilter(_Element.LineColor.ToAndroid(), PorterDuff.Mode.SrcAtop);

            editText.Gravity = GravityFlags.Top;
            // A zero Thickness keeps the EditText's own padding; otherwise 12 is added on the left
            // and right and 2 on the top and bottom before conversion.
            if (_Element.Padding != new Thickness())
            {
                editText.SetPadding((int)ViewHelper.GetPxFromDip((float)_Element.Padding.Left + 12f, Context),
                    (int)ViewHelper.GetPxFromDip((float)_Element.Padding.Top + 2f, Context),
                    (int)ViewHelper.GetPxFromDip((float)_Element.Padding.Right + 12f, Context),
                    (int)ViewHelper.GetPxFromDip((float)_Element.Padding.Bottom + 2f, Context));
            }
        }
    }
}
