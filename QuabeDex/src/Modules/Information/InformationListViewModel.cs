/*
 * Base for menu screens whose items come from a subclass's GenerateItems. Items are kept in a
 * source list and bound to MenuCollections on the main thread while the view model is active. If
 * resetEveryActive is false, items are generated once in the constructor. If it is true, they are
 * cleared and regenerated on every activation. Choosing an item runs its TargetCommand and clears
 * the selection.
 */
using DynamicData;
using DynamicData.Binding;
using QuabeDex.Services.Faqs;
using QuabeDex.ViewCells;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Language;
using Lorvobex.ViewBaseModule;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information
{
    public abstract class InformationListViewModel : BaseViewModel
    {
        protected readonly ILanguageService LanguageService;

        [Reactive] public Language CurrentLanguage { get; private set; }

        /// <summary>
        /// Assigned by Bind on activation, so it stays null until the view model is first
        /// activated.
        /// </summary>
        private ReadOnlyObservableCollection<MenuInformationItemViewModel> _MenuCollections;
        public ReadOnlyObservableCollection<MenuInformationItemViewModel> MenuCollections => _MenuCollections;

        private SourceList<MenuInformationItemViewModel> _Menus { get; } = new SourceList<MenuInformationItemViewModel>();
        [Reactive] public MenuInformationItemViewModel SelectedMenu { get; set; }

        protected InformationListViewModel(
            ILanguageService languageService = null
            , bool resetEveryActive = false
            , IViewStackService viewStackService = null
            , IFirebaseAnalyticService firebaseAnalyticService = null
            , string title = null
            ) : base(viewStackService, firebaseAnalyticService, title)
        {
            LanguageService = languageService ?? Locator.Current.GetService<ILanguageService>();

            CurrentLanguage = LanguageService.GetCurrentLanguage();

            if (!resetEveryActive)
                _Menus.AddRange(GenerateItems());

            this.WhenActivated(disposable =>
            {
                // This drops a selection without a TargetCommand, as well as the null written back
                // after each pick.
                this.WhenAnyValue(x => x.SelectedMenu)
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Where(x => x?.TargetCommand != null)
                .Select(x => x.TargetCommand)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(targetCommand =>
                {
                    // Resetting the selection lets the same item be picked again, because
                    // WhenAnyValue only emits on a change.
                    Device.BeginInvokeOnMainThread(() => this.SelectedMenu = null);
                    return Observable.Return(Unit.Default)
                    .InvokeCommand(targetCommand);
                })
                .Subscribe()
                .DisposeWith(disposable);

                // DisposeMany disposes item view models as they leave the list, including those
                // removed by Clear on reactivation.
                _Menus.Connect()
                    .DisposeMany()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _MenuCollections)
                    .Subscribe()
                    .DisposeWith(disposable);

                if (resetEveryActive)
                {
                    if (_Menus.Items.Any())
                        _Menus.Clear();

                    _Menus.AddRange(GenerateItems());
                }
            });
        }

        protected abstract IList<MenuInformationItemViewModel> GenerateItems();
    }
}
