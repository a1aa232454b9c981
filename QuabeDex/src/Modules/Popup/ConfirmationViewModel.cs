/*
 * Backs a two-button confirmation popup and reports the user's choice as a stream. The short
 * constructor picks the button styles from application resources and forwards to the full
 * constructor, which stores the texts, styles and image and builds the commands. Confirm and
 * Cancel each push an answer to ConfirmationClicked and then pop the popup. Tapping the background
 * only pops it, so subscribers receive nothing in that case. A plain Subject does not replay, so
 * callers must subscribe before a button is pressed.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using ReactiveUI;
using RxNavigation.XamForms.PopupNavigation;
using Xamarin.Forms;

namespace QuabeDex.Modules.Popup
{
	public class ConfirmationViewModel : BasePopupViewModel
	{
		private readonly Subject<ConfirmationEventArgs> _ConfirmationClicked;

		/// <summary>
		/// suggestOk swaps the two styles: true gives the left (OK) button GreenRoundedButton and
		/// the right one WhiteRoundedButton.
		/// </summary>
		public ConfirmationViewModel(string title, string message, string okText, string cancelText, bool suggestOk = false, string imgSource = null):this(title, message, okText, (Style)Application.Current.Resources[suggestOk ? "GreenRoundedButton" : "WhiteRoundedButton"], cancelText, (Style)Application.Current.Resources[suggestOk ? "WhiteRoundedButton" : "GreenRoundedButton"], imgSource)
		{

		}

		public ConfirmationViewModel(string title, string message, string leftText, Style leftStyle, string rightText, Style rightStyle, string imgSource = null) : base(null, null, null, null)
		{
			TitleMessage = title;
			Message = message;
			OkText = leftText;
			CancelText = rightText;
			LeftStyle = leftStyle;
			RightStyle = rightStyle;
			Image = imgSource;

			_ConfirmationClicked = new Subject<ConfirmationEventArgs>();

			Confirm = ReactiveCommand.CreateFromObservable(() =>
			{
				// The answer is pushed synchronously before the pop starts.
				_ConfirmationClicked.OnNext(new ConfirmationEventArgs(true));

				return PopupViewStackService.PopPopup(true);
			});
			Cancel = ReactiveCommand.CreateFromObservable(() =>
			{
				_ConfirmationClicked.OnNext(new ConfirmationEventArgs(false));

				return PopupViewStackService.PopPopup(true);
			});
			// Dismisses without emitting, so listeners cannot tell this apart from no answer.
			TapBackground = ReactiveCommand.CreateFromObservable(() => PopupViewStackService.PopPopup(true));
		}

		public string TitleMessage { get; set; }
		public string Message { get; set; }
		public string OkText { get; set; }
		public string CancelText { get; set; }

		public Style LeftStyle { get; set; }
		public Style RightStyle { get; set; }

		public string Image { get; set; }

		public IObservable<ConfirmationEventArgs> ConfirmationClicked => _ConfirmationClicked;

		public ReactiveCommand<Unit, Unit> Confirm { get; }

		public ReactiveCommand<Unit, Unit> Cancel { get; }

		public ReactiveCommand<Unit, Unit> TapBackground { get; }
	}
}
