// Stand-in for Rg.Plugins.Popup's PopupPage: a page shown above the current one by PopupNavigation.
using System.Linq;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A content page that PopupNavigation pushes onto its own stack, above the app's pages. A tap on
    /// the background (SendBackgroundClick, from the host) closes it unless CloseWhenBackgroundIsClicked
    /// is false.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(PopupAnimation), typeof(PopupPage));

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public PopupAnimation Animation
        {
            get => (PopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>A popup that doesn't handle the back button itself is closed by it.</summary>
        protected override bool OnBackButtonPressed() => false;

        public void SendBackgroundClick()
        {
            if (CloseWhenBackgroundIsClicked && PopupNavigation.Instance.PopupStack.Contains(this))
                PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
