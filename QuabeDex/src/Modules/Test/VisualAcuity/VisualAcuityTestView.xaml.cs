/*
 * Code-behind for the visual acuity test screen: on each activation it shows a cover-eye popup,
 * shows one of two acuity charts based on the view model, and wires the answer button.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using RxNavigation.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using Refit;
using Lorvobex.Controls;
using Lorvobex.ReactivePopup;
using Rg.Plugins.Popup.Services;
using Lorvobex.AuthenticationService;
using System.Net.Http;
using QuabeDex.Modules.Popup;

namespace QuabeDex.Modules.Test.VisualAcuity
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VisualAcuityTestView : Lorvobex.ViewBaseModule.BaseContentView<VisualAcuityTestViewModel>
	{
		public VisualAcuityTestView ()
		{
			InitializeComponent ();

			// Runs on every activation, so the popup and chart choice are reapplied whenever the
			// view returns; ViewModel must already be set here.
			this.WhenActivated(disposable => {
				PopupNavigation.Instance.PushAsync(new QuabeDex.Modules.Popup.CoverEye(false, ViewModel.IsCoverRightEye), true);

				// Exactly one chart is visible: the first when IsCoverRightEye is false, the
				// second when it is true.
				TestVisualAcuity1.IsVisible = !ViewModel.IsCoverRightEye;
				TestVisualAcuity2.IsVisible = ViewModel.IsCoverRightEye;
				BtnAnswer.Command = ViewModel.AnswerCommand;
			});
		}
	}
}
