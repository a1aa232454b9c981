/*
 * Hides or shows the doctor-choice controls, and disposes the view model once the view disappears.
 * On disappearing, it waits 150 ms and disposes the view model unless an app sleep message arrived
 * meanwhile or the navigation page now shows the doctor finder or profile editor.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using QuabeDex.Common;
using QuabeDex.Modules.Account;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using Xamarin.Forms;

namespace QuabeDex.Modules.Appointments
{
  public partial class AddAppointmentView : BaseContentView<AddAppointmentViewModel>
  {
    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      var isSleep = false;
      // Any sleep message that arrives during the delay sets the flag, which cancels the dispose.
      MessageBus.Current.Listen<OnSleepEventArgs>()
        .Subscribe(_ => isSleep = true);
      // The delay lets the navigation finish, so CurrentPage is checked against the page being
      // shown.
      Observable.Return(Unit.Default)
       .Delay(TimeSpan.FromMilliseconds(150))
        .Where(_ => !isSleep &&
                    Xamarin.Forms.Application.Current.MainPage is NavigationPage page &&
                       !(page.CurrentPage is FindDoctorForAppointmentView) &&
                       !(page.CurrentPage is EditProfileView))
       .Subscribe(_ => ViewModel.Dispose());
    }

    private void UpdateChooseDoctorView(bool isChooseDoctorManually)
    {
      if (isChooseDoctorManually)
      {
        // With manual choice, the button shows only while no doctor is picked; otherwise the
        // change layout shows, with the doctor's name.
        var isDoctorNull = ViewModel.SelectedDoctor == null;
        ChooseDoctorButton.IsVisible = isDoctorNull;
        ChangeDoctorLayout.IsVisible = !isDoctorNull;
        if (!isDoctorNull)
          DoctorNameLabel.Text = ViewModel.SelectedDoctor.Name;
      }
      else
      {
        // Without manual choice, both controls stay hidden.
        ChooseDoctorButton.IsVisible = false;
        ChangeDoctorLayout.IsVisible = false;
      }
    }
  }
}
