/*
 * Renders ExtDatePicker as an EditText with a rounded, bordered background, extra padding and an
 * optional placeholder. OnElementChanged builds all of the styling from the element, and
 * OnElementPropertyChanged reapplies only the part that a changed property affects. When a
 * placeholder is set it stays visible until the picker is first focused; after that, each loss of
 * focus writes the formatted date into the text and raises the element's date-selected event.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using QuabeDex.Controls;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using QuabeDex.Droid.Helpers;

[assembly: ExportRenderer(typeof(ExtDatePicker), typeof(QuabeDex.Droid.Renderers.ExtDatePickerRenderer))]
namespace QuabeDex.Droid.Renderers
{
    public class ExtDatePickerRenderer : DatePickerRenderer
    {
        public ExtDatePickerRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Stays false until the first focus, so the placeholder is kept until then; once set to
        /// true it is never reset.
        /// </summary>
        private bool _IsAlreadyFirstTimeFocus;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
            // Handlers that UpdatePlaceholder attached are removed from the outgoing element so
            // that it no longer drives this renderer.
            if (e.OldElement != null)
            {
                e.OldElement.Focused -= ElementFocused;
                e.OldElement.Unfocused -= ElementUnfocused;

                var oldDatePicker = e.OldElement as ExtDatePicker;
                if (oldDatePicker != null)
                    oldDatePicker.ClearDate -= ClearDateControl;
            }

            if (e.NewElement == null)
                return;

            // The hard cast means this renderer works only for ExtDatePicker elements.
            var element = (ExtDatePicker)e.NewElement;
            // Clearing the background and then rebuilding it in UpdateCornerRadius must come
            // before UpdateLineColor and UpdateBorder, because those tint the current Background
            // and cast it to GradientDrawable.
            Control.SetBackground(null);
            UpdatePadding(element, Control);
            UpdateCornerRadius(element, Control);
            UpdateLineColor(element, Control);
            UpdateBorder(element, Control);
            UpdatePlaceholder(element, Control);
            UpdateReadOnly(element, Control);
            Control.Gravity = GravityFlags.CenterVertical;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var element = Element as ExtDatePicker;
            if (element != null)
            {
                // Each branch returns, so one property change updates one aspect; Padding,
                // CornerRadius and BackgroundColor are matched case-insensitively, the others
                // exactly.
                if (e.PropertyName.Equals("Padding", StringComparison.OrdinalIgnoreCase))
                {
                    UpdatePadding(element, Control);
                    return;
                }

                if (e.PropertyName.Equals("CornerRadius", StringComparison.OrdinalIgnoreCase))
                {
                    UpdateCornerRadius(element, Control);
                    return;
                }

                if (e.PropertyName.Equals("BackgroundColor", StringComparison.OrdinalIgnoreCase))
                {
                    UpdateBackgroundColor(element, Control);
                    return;
                }

                if (e.PropertyName.Equals("BorderWidth") || e.PropertyName.Equals("BorderColor"))
                {
                    UpdateBorder(element, Control);
                    return;
                }

                if (e.PropertyName.Equals("Date"))
                {
                    // A picked date replaces the placeholder text, so the color switches from
                    // PlaceholderColor to TextColor.
                    Control.SetTextColor(Element.TextColor.ToAndroid());
                    return;
                }

                if (e.PropertyName.Equals("IsReadOnly"))
                {
                    UpdateReadOnly(element, Control);
                    return;
                }
            }
        }

        private void UpdatePlaceholder(ExtDatePicker element, EditText editText)
        {
            // With a blank or whitespace placeholder, no text is set and no focus or clear
            // handlers are attached.
            if (!string.IsNullOrWhiteSpace(element.Placeholder))
            {
                editText.Text = element.Placeholder;
                editText.SetTextColor(element.PlaceholderColor.ToAndroid());
                element.Focused += ElementFocused;
                element.Unfocused += ElementUnfocused;
                element.ClearDate += ClearDateControl;
            }
        }

        private void ElementUnfocused(object sender, FocusEventArgs e)
        {
            if (_IsAlreadyFirstTimeFocus)
            {
                Control.SetTextColor(Element.TextColor.ToAndroid());
                // Both the old and the new date passed to the event are the current Date.
                Control.Text = Element.Date.ToString(Element.Format);
                (Element as ExtDatePicker).InvokeDateSelectedEvent(Element.Date, Element.Date);
            }
        }

        private void ElementFocused(object sender, FocusEventArgs e)
        {
            _IsAlreadyFirstTimeFocus = true;
        }

        private void ClearDateControl(object sender, EventArgs e)
        {
            var element = Element as ExtDatePicker;
            if (element != null)
            {
                // Only the text goes back to the placeholder; the text color is left as it is.
                Control.Text = element.Placeholder;
            }
        }

        private void UpdateReadOnly(ExtDatePicker element, EditText editText)
        {
            editText.Enabled = !element.IsReadOnly;
        }

        private void UpdatePadding(ExtDatePicker element, EditText editText)
        {
            // Adds 12 on the left and right and 2 on the top and bottom to the element's padding
            // before GetPxFromDip; for Padding.Left 8 the value 20 is converted and truncated to
            // int.
            editText.SetPadding((int)ViewHelper.GetPxFromDip((float)element.Padding.Left + 12f, Context),
                (int)ViewHelper.GetPxFromDip((float)element.Padding.Top + 2f, Context),
                (int)ViewHelper.GetPxFromDip((float)element.Padding.Right + 12f, Context),
                (int)ViewHelper.GetPxFromDip((float)element.Padding.Bottom + 2f, Context));
        }

        private void UpdateCornerRadius(ExtDatePicker element, EditText editText)
        {
            GradientDrawable gradientDrawable = new GradientDrawable();
            gradientDrawable.Mutate();
            // A fresh drawable replaces the background, so an earlier stroke or line-color filter
            // is not carried over.
            gradientDrawable.SetCornerRadius(ViewHelper.GetPxFromDip(element.CornerRadius, Context));
            gradientDrawable.SetColor(element.BackgroundColor.ToAndroid());

            editText.SetBackground(gradientDrawable);
        }

        private void UpdateLineColor(ExtDatePicker element, EditText editText)
        {
            // SrcAtop tints the drawn pixels of the background with LineColor and keeps their
            // shape.
            editText.Background.SetColorFilter(element.LineColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
        }

        private void UpdateBorder(ExtDatePicker element, EditText editText)
        {
            // Throws InvalidCastException unless UpdateCornerRadius has already set a
            // GradientDrawable background.
            GradientDrawable drawable = (GradientDrawable)editText.Background;
            int borderWidth = (int)ViewHelper.GetPxFromDip(element.BorderWidth, Context);
            drawable.SetStroke(borderWidth, element.BorderColor.ToAndroid());
        }

        private void UpdateBackgroundColor(ExtDatePicker element, EditText editText)
        {
            GradientDrawable drawable = (GradientDrawable)editText.Background;
            drawable.SetColor(element.BackgroundColor.ToAndroid());
        }
    }
}
