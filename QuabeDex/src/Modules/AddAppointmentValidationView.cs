/*
 * Shows the profile-incomplete alert for its view model and starts the login and profile check
 * each time the page is activated. The handler is registered on each activation and removed with
 * that activation's disposables.
 */
using QuabeDex.Modules.Popup;
using QuabeDex.Resx;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Disposables;

namespace QuabeDex.Modules
{
    public abstract class AddAppointmentValidationView<TViewModel> : ReactiveExtPage<TViewModel> where TViewModel : AddAppointmentValidationViewModel
    {
        public AddAppointmentValidationView()
        {
            this.WhenActivated(disposable =>
            {
                ViewModel.ProfileNotComplete.RegisterHandler(async arg =>
                {
                    await AlertPopup.Instance.ShowAlertAsync(AppResources.PROFILE_NOT_COMPLETE_TITLE_CAPS,
                                                             AppResources.PROFILE_NOT_COMPLETE_DESCRIPTION,
                                                             AppResources.COMPLITING_ALLCAPS);

                    // The interaction completes only after the alert is dismissed, so the view
                    // model's subscriber opens profile editing afterwards.
                    arg.SetOutput(Unit.Default);
                }).DisposeWith(disposable);

                ViewModel.CheckLoginState();
            });
        }
    }
}
