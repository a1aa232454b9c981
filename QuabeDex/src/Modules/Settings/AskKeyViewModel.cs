/*
 * A popup view model that checks a typed key: OpenCommand compares the bound Key text with a fixed
 * constant and, on a match, clears the text and emits true on AccessAccepted, while CancelCommand
 * pops the popup through the popup stack service.
 */
using Akavache;
using QuabeDex.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation.XamForms;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Subjects;
using Xamarin.Essentials;

namespace QuabeDex.Modules.Settings
{
    public class AskKeyViewModel : BasePopupViewModel
    {
        private const string _Key = "ACCESS_KEY_PLACEHOLDER";

        private readonly IPopupViewStackService _PopupViewStackService;

        /// <summary>
        /// A plain Subject keeps no value, so a subscriber added after an emission misses it.
        /// </summary>
        private readonly Subject<bool> _AccessAccepted;

        public AskKeyViewModel(IPopupViewStackService popupViewStackService = null)
        {
            // Falls back to the Splat locator when no service is passed in.
            _PopupViewStackService = popupViewStackService ?? Locator.Current.GetService<IPopupViewStackService>();

            _AccessAccepted = new Subject<bool>();

            OpenCommand = ReactiveCommand.Create(() =>
            {
                // On a mismatch nothing happens, and Key keeps the entered text.
                if (Key == _Key)
                {
                    // Cleared before emitting, so the matched key does not stay in the bound
                    // field.
                    Key = string.Empty;

                    _AccessAccepted.OnNext(true);
                }
            });

            CancelCommand = ReactiveCommand.CreateFromObservable(() =>
                _PopupViewStackService.PopPopup(true));
        }

        public ReactiveCommand<Unit, Unit> OpenCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; private set; }
        public IObservable<bool> AccessAccepted => _AccessAccepted;


        [Reactive]
        public string Key { get; set; }
    }
}
