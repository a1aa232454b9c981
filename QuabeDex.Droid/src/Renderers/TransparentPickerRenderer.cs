/*
 * Android picker renderer that removes the native control's background, leaving only the picker
 * text.
 */
using Android.Content;
using Android.Graphics.Drawables;
using QuabeDex.Controls;
using QuabeDex.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace QuabeDex.Droid.Renderers
{
    public class TransparentPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        public TransparentPickerRenderer(Context context) : base(context)
        {
            this.AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // The background is cleared only on first attachment to a live control; a renderer
            // that is reused keeps its already cleared background.
            if (e.NewElement == null || e.OldElement != null || this.Control == null)
            {
                return;
            }

            // A null background removes the default underline drawable.
            this.Control.SetBackground(null);
        }
    }
}
