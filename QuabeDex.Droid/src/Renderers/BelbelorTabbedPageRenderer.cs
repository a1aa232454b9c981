/*
 * Replaces the renderer for every Xamarin.Forms TabbedPage and restyles the item text of the
 * bottom navigation bar. The base renderer raises BottomNavigationViewFound with the bar. The
 * handler attached in the constructor then sets the active and inactive text styles and a color
 * list.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using System;
using Xamarin.Forms.Platform.Android;
using XF = Xamarin.Forms;
using Lorvobex.Controls.Android;
using Xamarin.Forms;
using Android.Support.Design.Widget;

[assembly: ExportRenderer(typeof(XF.TabbedPage), typeof(QuabeDex.Droid.Renderers.BelbelorTabbedPageRenderer))]
namespace QuabeDex.Droid.Renderers
{
    public class BelbelorTabbedPageRenderer : ExtTabbedPageRenderer
    {
        public BelbelorTabbedPageRenderer(Context context) : base(context)
        {
            BottomNavigationViewFound += BottomNavViewFound;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<XF.TabbedPage> e)
        {
            base.OnElementChanged(e);
            // Detaches the constructor's handler once this renderer receives a replacement
            // element.
            if (e.OldElement != null)
            {
                BottomNavigationViewFound -= BottomNavViewFound;
            }
        }

        private void BottomNavViewFound(object sender, BottomNavigationView e)
        {
            // ColorStateList uses the color at the same index as the first state set that matches
            // the view's state: selected tabs get blue (0, 137, 207) and the other rows grey (69,
            // 84, 91).
            int[][] states = new int[][] {
                        new int[] { Android.Resource.Attribute.StateSelected},
                        new int[] { Android.Resource.Attribute.StateEmpty},
                        new int[] { -Android.Resource.Attribute.StateSelected }
                    };

            int[] colors = new int[] {
                        new Android.Graphics.Color(0, 137, 207),
                        new Android.Graphics.Color(69, 84, 91),
                        new Android.Graphics.Color(69, 84, 91),
                        new Android.Graphics.Color(69, 84, 91)
                    };

            // Selected and unselected labels use separate style resources, the small and the mini
            // text sizes.
            e.ItemTextAppearanceActive = Resource.Style.IconTextSize_Small;
            e.ItemTextAppearanceInactive = Resource.Style.IconTextSize_Mini;
            e.ItemTextColor = new ColorStateList(states, colors);
        }
    }
}
