/*
 * Shows a paged list of magazine articles from a magazine service and opens the selected item's
 * link in the system browser. GetMagazines restarts paging at page 1, and LoadMoreMagazines asks
 * for the next page. Both commands share the _CurrentPage counter. The list itself comes from the
 * service's Articles change set, not from the commands' results, and is bound only while the view
 * is activated. Choosing an item clears the selection and launches its URL.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Lorvobex.ViewBaseModule;
using QuabeDex.Services.Articles;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using RxNavigation;
using Splat;
using QuabeDex.ViewCells;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Lorvobex.FirebaseAnalytic;
using QuabeDex.Data.Models.Articles;
using Lorvobex.Language;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.Configuration;


namespace QuabeDex.Modules.Information
{
	public class ListMagazineViewModel : BaseViewModel
	{
		
		private readonly IMagazineService _MagazineService;
		ReadOnlyObservableCollection<MagazineItemViewModel> _Magazines;
		int _CurrentPage = 1;
		ObservableAsPropertyHelper<bool> _CanLoadMore;

		/// <summary>
		/// When no service is passed, it is resolved through the Splat locator. The base title gets
		/// the "List " prefix, while Title keeps the bare value.
		/// </summary>
		public ListMagazineViewModel(string title, IMagazineService magazineService, IViewStackService viewStackService = null,  IFirebaseAnalyticService firebaseAnalyticService = null)
			: base(viewStackService: viewStackService, firebaseAnalyticService: firebaseAnalyticService, title:$"List {title}")
		{
			Title = title;
			_MagazineService = magazineService ?? Locator.Current.GetService<IMagazineService>();

			GetMagazines = ReactiveCommand.CreateFromObservable(() =>
			{
				_CurrentPage = 1;
				return _MagazineService.GetArticles(_CurrentPage);
			});
			GetMagazines.ThrownExceptions
				.SelectMany(ex =>
				{
					this.Log().Write(ex, $"{VmName}/{nameof(GetMagazines)}", LogLevel.Error);

					// If the counter is 1, the error goes to the LoadingDataFailed interaction.
					// Otherwise an AlertEventArgs is returned directly without going through that
					// interaction.
					if (_CurrentPage == 1)
					{
						return Interactions.LoadingDataFailed.Handle(ex);
					}
					return Observable.Return(new AlertEventArgs(true));
				})
				.Subscribe();

			LoadMoreMagazines = ReactiveCommand.CreateFromObservable(() =>
			{
				// The counter is incremented before the request and rolled back on failure, so a
				// failed page is asked for again on the next load-more; page 1 resets only through
				// GetMagazines.
				_CurrentPage++;
				return _MagazineService.GetArticles(_CurrentPage);
			});
			LoadMoreMagazines.ThrownExceptions
				.Subscribe(ex =>
				{
					_CurrentPage--;
					this.Log().Write(ex, $"{VmName}/{nameof(LoadMoreMagazines)}", LogLevel.Error);
				});

			this.WhenAnyValue(x => x.SelectedMagazine)
				.Where(x => x != null)
				.ObserveOn(RxApp.MainThreadScheduler)
				.SelectMany(x =>
				{
					// The selection is reset so the same item can be picked again, because
					// WhenAnyValue fires only when the value changes.
					Device.BeginInvokeOnMainThread(() =>
					{
						SelectedMagazine = null;
					});
					// The concrete service type decides the link: MagazineService uses MagazineUrl
					// and any other implementation uses EyesightUrl. A null URL opens nothing.
					var url = _MagazineService is MagazineService ? x.MagazineUrl : x.EyesightUrl;
					if (url != null){
						return Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred).ToObservable();
					}
					return Observable.Return(Unit.Default);
				})
				.Subscribe();

			this.WhenActivated(disposable =>
			{
				// Items are wrapped on the task pool, and DisposeMany disposes each wrapper when
				// it is removed. Binding happens on the main thread, so Magazines stays null until
				// the first activation.
				_MagazineService.Articles.Connect()
					.ObserveOn(RxApp.TaskpoolScheduler)
					.Transform(magazine => new MagazineItemViewModel(magazine))
					.DisposeMany()
					.ObserveOn(RxApp.MainThreadScheduler)
					.Bind(out _Magazines)
					.Subscribe()
					.DisposeWith(disposable);


				// _CanLoadMore is assigned only here, during activation. It mirrors the service's
				// flag and skips repeated values.
				this.WhenAnyValue(x => x._MagazineService.CanLoadMore)
					.DistinctUntilChanged()
					.ToProperty(this, nameof(CanLoadMore), out _CanLoadMore)
					.DisposeWith(disposable);
			});
		}

		public string Title { get; }
		public ReactiveCommand<Unit, Unit> GetMagazines { get; }
		public ReactiveCommand<Unit, Unit> LoadMoreMagazines { get; }
		public ReadOnlyObservableCollection<MagazineItemViewModel> Magazines => _Magazines;
		[Reactive] public MagazineItemViewModel SelectedMagazine { get; set; }
		public bool CanLoadMore => _CanLoadMore.Value;

	}
}
