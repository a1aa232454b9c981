/*
 * On disappearing, disposes the view model 150 ms later unless a sleep message arrived or the
 * doctor-finder page is showing; also switches the choose-doctor controls.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

using QuabeDex.Common;

using Lorvobex.ViewBaseModule;

using ReactiveUI;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.Modules.Appointments
{
    public partial class EditAppointmentView : BaseContentView<EditAppointmentViewModel>
    {
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Set by the sleep listener so the delayed check can skip disposal when the app is
            // backgrounding.
            bool isSleep = false;

            MessageBus.Current.Listen<OnSleepEventArgs>()
                .Subscribe( _ => isSleep = true );

            // The delay lets navigation and any sleep message land first; pushing the doctor
            // finder makes it CurrentPage, so the view model is kept.
            Observable.Return( Unit.Default )
                .Delay( TimeSpan.FromMilliseconds( 150 ) )
                .Where( _ =>
                {
                    if ( !isSleep )
                    {
                        if ( Application.Current.MainPage is NavigationPage navigationPage )
                        {
                            return !( navigationPage.CurrentPage is FindDoctorForAppointmentView );
                        }
                    }

                    // A main page that is not a NavigationPage also keeps the view model.
                    return false;
                } )
                .Subscribe( _ => ViewModel.Dispose() );
        }

        private void UpdateChooseDoctorView( bool isChooseDoctorManually )
        {
            if ( isChooseDoctorManually )
            {
                // No selected doctor shows the choose button; otherwise the change layout shows
                // the doctor's name.
                var isChooseButtonVisible = ViewModel.SelectedDoctor == null;

                ChooseDoctorButton.IsVisible = isChooseButtonVisible;
                ChangeDoctorLayout.IsVisible = !isChooseButtonVisible;

                if ( !isChooseButtonVisible )
                {
                    DoctorNameLabel.Text = ViewModel.SelectedDoctor.Name;
                }
            }
            else
            {
                ChooseDoctorButton.IsVisible = false;
                ChangeDoctorLayout.IsVisible = false;
            }
        }
    }
}
