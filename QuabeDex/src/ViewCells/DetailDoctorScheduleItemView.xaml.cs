/*
 * Pairs a schedule row view with a view model holding one doctor schedule, and copies its day and
 * hours into labels whenever a non-null view model arrives while the view is active.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using QuabeDex.Modules.Doctor.Models;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetailDoctorScheduleItemView : ReactiveContentView<DetailDoctorScheduleItemViewModel>
	{
		public DetailDoctorScheduleItemView ()
		{
			InitializeComponent ();

			// The subscription lives only while the view is activated and is disposed on
			// deactivation.
			this.WhenActivated(disposable =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .Where(v => v != null)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(v =>
                    {
                        DayLabel.Text = v.DoctorScheduleModel.Day;
                        // On Android, hours without a line break get a trailing space appended;
                        // multi-line hours and all other platforms show the text unchanged.
                        HoursLabel.Text =
                            Device.RuntimePlatform == "Android"
                            ? v.DoctorScheduleModel.Hours.Contains(Environment.NewLine) 
                                ? v.DoctorScheduleModel.Hours
                                : v.DoctorScheduleModel.Hours + " "
                            : v.DoctorScheduleModel.Hours;
                    })
                    .DisposeWith(disposable);

			});
		}
	}

	public class DetailDoctorScheduleItemViewModel : ReactiveObject
    {
        public DetailDoctorScheduleItemViewModel(
			DoctorScheduleModel doctorScheduleModel)
        {
			DoctorScheduleModel = doctorScheduleModel;
		}

		public DoctorScheduleModel DoctorScheduleModel { get; set; }
	}
}
