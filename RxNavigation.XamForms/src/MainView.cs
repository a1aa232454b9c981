/*
 * Carries out the view stack's page and modal changes on a Xamarin.Forms navigation page and
 * reports the resulting stack. Pushes go through LocatePageFor to get a bound page before the
 * navigation call. Pops and removals go through OnMainThread, which waits for the platform task to
 * finish. Every removal passes through RemoveAll, which signals _PagesRemoved, so PageStack is
 * recomputed after removals as well as after the page's push and pop events.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using Xamarin.Forms;

namespace RxNavigation.XamForms
{
    /// <summary>
    /// The app's navigation page: shows the page the view locator gives for each view model,
    /// bound to it.
    /// </summary>
    public class MainView : NavigationPage, IView
    {
        readonly IScheduler _BackgroundScheduler;

        readonly IScheduler _MainScheduler;

        readonly IViewLocator _ViewLocator;

        /// <summary>
        /// Raised by removals, which the navigation page reports with no event.
        /// </summary>
        readonly Subject<Unit> _PagesRemoved = new Subject<Unit>();

        /// <summary>
        /// Views are resolved on the background scheduler; every page change runs on the main one.
        /// </summary>
        public MainView(IScheduler backgroundScheduler, IScheduler mainScheduler, IViewLocator viewLocator)
        {
            _BackgroundScheduler = backgroundScheduler;
            _MainScheduler = mainScheduler;
            _ViewLocator = viewLocator;

            // Each event re-reads Navigation.NavigationStack, with one read at subscribe from
            // StartWith. A page whose view has no IPageViewModel bound appears as null in the
            // list.
            PageStack = Observable.Merge(
                    Observable.FromEventPattern<NavigationEventArgs>(h => Pushed += h, h => Pushed -= h).Select(_ => Unit.Default),
                    Observable.FromEventPattern<NavigationEventArgs>(h => Popped += h, h => Popped -= h).Select(_ => Unit.Default),
                    Observable.FromEventPattern<NavigationEventArgs>(h => PoppedToRoot += h, h => PoppedToRoot -= h).Select(_ => Unit.Default),
                    _PagesRemoved)
                .StartWith(Unit.Default)
                .Select(_ => (IImmutableList<IPageViewModel>)Navigation.NavigationStack
                    .Select(page => (page as IViewFor)?.ViewModel as IPageViewModel)
                    .ToImmutableList());
        }

        public IObservable<IImmutableList<IPageViewModel>> PageStack { get; }

        public IObservable<Unit> PushPage(IPageViewModel pageViewModel, string contract, bool resetStack, bool animate)
        {
            return Observable.Start(() => LocatePageFor(pageViewModel, contract), _BackgroundScheduler)
                             .ObserveOn(_MainScheduler)
                             .SelectMany(async page =>
                             {
                                 // Awaited so that any reset below starts only once the new page
                                 // is on the stack.
                                 await Navigation.PushAsync(page, animate);
                                 if (resetStack)
                                 {
                                     // Example: the stack A, B, C is pushed with New, giving Count
                                     // 4. RemoveAll(0, 3) removes index 0 three times, taking A,
                                     // then B, then C, and leaves New as the root.
                                     RemoveAll(0, Navigation.NavigationStack.Count - 1);
                                 }

                                 return Unit.Default;
                             });
        }

        public IObservable<Unit> PopPages(int count, bool animate)
        {
            // The pages under the top one go first, unseen; then the top one is popped.
            return OnMainThread(() =>
            {
                // Example: with the stack A, B, C, D and count 2, RemoveAll(2, 1) removes C, then
                // PopAsync pops D, leaving A, B. With count 1 nothing is removed and only the top
                // page pops.
                RemoveAll(Navigation.NavigationStack.Count - count, count - 1);
                return Navigation.PopAsync(animate);
            });
        }

        public IObservable<Unit> PopToRootPage(bool animate) => OnMainThread(() => Navigation.PopToRootAsync(animate));

        public IObservable<Unit> RemovePages(int index, int count) => OnMainThread(() =>
        {
            RemoveAll(index, count);
            // Removal is synchronous, so an already finished task is returned and the observable
            // emits once the pages are gone.
            return Task.CompletedTask;
        });

        public IObservable<Unit> PushModal(IPageViewModel modalViewModel, string contract)
        {
            return Observable.Start(() => LocatePageFor(modalViewModel, contract), _BackgroundScheduler)
                             .ObserveOn(_MainScheduler)
                             .SelectMany(page => Navigation.PushModalAsync(page).ToObservable());
        }

        public IObservable<Unit> PopModal(bool animate) => OnMainThread(() => Navigation.PopModalAsync(animate));

        public IObservable<Unit> PopAllModal(bool animate) => OnMainThread(async () =>
        {
            // Pops one modal at a time, awaiting each. With no modal open, the loop is skipped and
            // the observable emits at once.
            while (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync(animate);
            }
        });

        IObservable<Unit> OnMainThread(Func<Task> change)
        {
            // Observable.Start runs the delegate on the main scheduler and emits the task it
            // returns. SelectMany then waits for that task, so the one Unit comes only when the
            // change has completed.
            return Observable.Start(change, _MainScheduler)
                             .SelectMany(task => task.ToObservable());
        }

        void RemoveAll(int index, int count)
        {
            for (var i = 0; i < count; i++)
            {
                // The index stays the same because each removal shifts the pages above it down by
                // one. This way count removals take count consecutive pages starting at index.
                Navigation.RemovePage(Navigation.NavigationStack[index]);
            }

            // Signals only when something was removed, so a zero count causes no re-read of
            // PageStack.
            if (count > 0)
            {
                _PagesRemoved.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Resolves the view for the view model and contract, binds it, and throws if the view is
        /// null or not a Page.
        /// </summary>
        Page LocatePageFor(object viewModel, string contract)
        {
            var viewInstance = _ViewLocator.ResolveView(viewModel, contract);

            if (viewInstance is null)
            {
                throw new InvalidOperationException($"No view could be located for type '{viewModel.GetType().FullName}', contract '{contract}'. Be sure Splat has an appropriate registration.");
            }

            if (!(viewInstance is Page page))
            {
                throw new InvalidOperationException($"Resolved view '{viewInstance.GetType().FullName}' for type '{viewModel.GetType().FullName}', contract '{contract}' is not a Page.");
            }

            // For pushes this runs on the background scheduler, so the page is bound to its view
            // model before it reaches the main thread.
            viewInstance.ViewModel = viewModel;

            return page;
        }
    }
}
