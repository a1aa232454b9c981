/*
 * Popup telling the user to cover one eye or use both, built from its two flags, with a Next
 * button that closes it.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using QuabeDex.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuabeDex.Modules.Popup
{
    public partial class CoverEye : PopupPage
    {
        public CoverEye(bool isBothEye, bool isCoverRightEye)
        {
            InitializeComponent();

            // The small description shows only when a single eye is covered.
            SmallDescLabel.IsVisible = !isBothEye;
            if (isBothEye)
            {
                ImgCoverEye.Source = ImageSource.FromFile("duamata.png");
                ImgCoverEye.RotateYTo(360);
                LblCoverEye.Text = AppResources.PLEASE_USE_BOTH_EYE;
            }
            else
            {
                // Rotating 180 degrees about the Y axis mirrors the image for the right eye; the
                // animation is not awaited, and the image keeps its existing source.
                ImgCoverEye.RotateYTo(isCoverRightEye ? 180 : 360);
                LblCoverEye.Text = isCoverRightEye
                    ? AppResources.COVER_RIGHT_EYE
                    : AppResources.COVER_LEFT_EYE;
            }
            // Tapping outside does not dismiss the popup.
            CloseWhenBackgroundIsClicked = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Unsubscribing on disappearing keeps one handler attached if the page appears again.
            BtnNext.Clicked += OnNext;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BtnNext.Clicked -= OnNext;
        }


        private async void OnNext(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
