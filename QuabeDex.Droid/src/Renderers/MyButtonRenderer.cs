/*
 * Replaces the renderer for every Xamarin.Forms Button with one that sets TextColor and draws a
 * rounded background from the element's CornerRadius and BackgroundColor. SetColors runs when the
 * element is attached and again whenever IsEnabled changes.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using QuabeDex.Droid.Helpers;
using QuabeDex.Droid.Renderers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content.Res;
using System.Security.Policy;

[assembly: ExportRenderer(typeof(Button), typeof(MyButtonRenderer))]
namespace QuabeDex.Droid.Renderers
{
    public class MyButtonRenderer : Xamarin.Forms.Platform.Android.FastRenderers.ButtonRenderer
    {
        public MyButtonRenderer(Context context) : base(context)
        {
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e) {
            base.OnElementChanged(e);

            if (Control != null)
            {
                SetColors();
            }
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnElementPropertyChanged(sender, e);

            // Other property changes, such as BackgroundColor or TextColor, leave in place the
            // drawable from the last SetColors call.
            if (e.PropertyName == nameof(Button.IsEnabled))
            {
                SetColors();
            }
        }
        private void SetColors()
        {
            // A new drawable is created on each call and replaces the previous background
            // entirely.
            GradientDrawable drawable = new GradientDrawable();
            drawable.SetCornerRadius(ViewHelper.GetPxFromDip(Element.CornerRadius, Context));
            drawable.SetColor(Element.BackgroundColor.ToAndroid());
            Control.Background = drawable;
            Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }
}
