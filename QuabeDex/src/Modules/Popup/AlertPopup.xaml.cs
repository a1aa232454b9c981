/*
 * Shows one reusable alert popup and lets callers await the user's confirmation. ShowAlertAsync
 * fills the image, labels and button, removes any alert popups already on the popup stack, pushes
 * this instance and returns a task that ConfirmButtonClicked completes. The ShowErrorAsync
 * overloads all route into it with the error flag set, which colors the button from the "RedChoco"
 * resource instead of "Green".
 */
using Lorvobex.ViewBaseModule;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using QuabeDex.Resx;
using Lorvobex.Common;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AlertPopup : PopupPage
    {
        private bool _IsError;
        private TaskCompletionSource<AlertEventArgs> _Tcs;
        /// <summary>
        /// One shared instance. Each call completes the previous caller's task, then resets its
        /// fields.
        /// </summary>
        private static readonly Lazy<AlertPopup> _AlertPopup = new Lazy<AlertPopup>(() => new AlertPopup());

        public static AlertPopup Instance => _AlertPopup.Value;
        private AlertPopup()
        {
            InitializeComponent();
        }

        public async Task<AlertEventArgs> ShowAlertAsync(string title, string content, string okText = "OK", bool isError = false, string imgSource = null)
        {
            // A caller still awaiting an earlier alert gets its task completed with that alert's
            // error flag before the fields are replaced, so it is not left waiting.
            _Tcs?.TrySetResult(new AlertEventArgs(_IsError));
            _Tcs = new TaskCompletionSource<AlertEventArgs>();
            _IsError = isError;

            AlertImage.Source = imgSource;
            AlertImage.IsVisible = !string.IsNullOrEmpty(imgSource);
            TitleLabel.Text = title;
            MessageLabel.Text = content;
            ConfirmButton.Text = okText;
            ConfirmButton.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources[isError ? "RedChoco" : "Green"];
            var existingAlerts = PopupNavigation.Instance.PopupStack.Where(x => x is AlertPopup);
            if (existingAlerts.Any())
            {
                // ToArray copies the matches first, because removing pages changes the stack that
                // the lazy query reads.
                foreach (var item in existingAlerts.ToArray())
                {
                    await PopupNavigation.Instance.RemovePageAsync(item, true);
                }
            }

            await PopupNavigation.Instance.PushAsync(this).ConfigureAwait(false);

            return await _Tcs.Task;
        }
        public Task<AlertEventArgs> ShowErrorAsync(string title, string content, string okText) =>
            ShowAlertAsync(title, content, okText, true);
        /// <summary>
        /// A NoInternetException shows the localized no-internet text instead of the exception
        /// message.
        /// </summary>
        public Task<AlertEventArgs> ShowErrorAsync(string title, Exception content, string okText) =>
            ShowAlertAsync(title, content is NoInternetException ? AppResources.NO_INTERNET : content.Message, okText, true);
        public Task<AlertEventArgs> ShowErrorAsync(string content) => ShowAlertAsync("Error", content, "OK", true);
        public Task<AlertEventArgs> ShowErrorAsync(Exception exception) => ShowErrorAsync(exception is NoInternetException ? AppResources.NO_INTERNET : exception.Message);


        private void ConfirmButtonClicked(object sender, EventArgs e)
        {
            // The pop is not awaited, so the awaiting caller can resume while the popup is still
            // closing.
            PopupNavigation.Instance.PopAsync(true);
            _Tcs?.TrySetResult(new AlertEventArgs(_IsError));
            return;
        }
    }
}
