/*
 * Shows a patient's card image once the view activates, if both card URIs on the view model are
 * well-formed. The image's download-start and finish events show and hide a global loading dialog,
 * and both subscriptions end with the activation. The page width, compared with its height minus
 * the navigation bar, picks PatientCard or PatientCard90. If either URI is missing or malformed,
 * the navigation bar's left command runs instead.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FFImageLoading.Forms;
using QuabeDex.Data.Models.Accounts;
using Lorvobex.ViewBaseModule;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Reactive;
using ReactiveUI;

namespace QuabeDex.Modules.Account
{
	public partial class PatientCardView : BaseContentView<PatientCardViewModel>
	{
		public PatientCardView()
		{
			InitializeComponent();

			this.WhenActivated(disposable =>
			{
				// A null Patient or card yields null, which fails the == true check and sends
				// control to the else branch.
				if (ViewModel.Patient?.PatientCard?.IsWellFormedOriginalString() == true
				    && ViewModel.Patient?.PatientCard90?.IsWellFormedOriginalString() == true)
				{
					Observable.FromEvent<EventHandler<CachedImageEvents.DownloadStartedEventArgs>, CachedImageEvents.DownloadStartedEventArgs>(
						          handler => (sender, e) => handler(e),
						          handler => PatientCardImage.DownloadStarted += handler,
						          handler => PatientCardImage.DownloadStarted -= handler)
					          .Subscribe(e =>
					          {
						          UserDialogs.Instance.ShowLoading();
					          })
					          .DisposeWith(disposable);
					Observable.FromEvent<EventHandler<CachedImageEvents.FinishEventArgs>, CachedImageEvents.FinishEventArgs>(
						          handler => (sender, e) => handler(e),
						          handler => PatientCardImage.Finish += handler,
						          handler => PatientCardImage.Finish -= handler)
					          .Subscribe(e =>
					          {
						          UserDialogs.Instance.HideLoading();
					          })
					          .DisposeWith(disposable);

					// Example: width 400, height 800 and a 60-high bar give 400 > 740, which is
					// false, so PatientCard90 loads.
					PatientCardImage.Source = (Application.Current.MainPage.Width > Application.Current.MainPage.Height - NavigationBar.Height)
						                             ? ImageSource.FromUri(ViewModel.Patient.PatientCard)
						                             : ImageSource.FromUri(ViewModel.Patient.PatientCard90);
				}
				else
				{
					Observable.Return(Unit.Default)
					          .InvokeCommand(NavigationBar.LeftCommand);
				}
			});
		}
	}
}
