// Stand-in for ReactiveUI.XamForms' activation fetcher: tells ReactiveUI when a Xamarin.Forms page, view or cell is shown.
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Splat;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    /// <summary>
    /// A page is active from its Appearing to its Disappearing (the navigation, the popup stack or
    /// the host sends them). A view or cell is active while it sits, through its Parent chain, on a
    /// page that has appeared; a cell also goes inactive between its own Disappearing and Appearing.
    /// WhenActivated blocks of the view, and of its view model, run and are disposed accordingly.
    /// </summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        static readonly FieldInfo _HasAppeared =
            typeof(Page).GetField("_hasAppeared", BindingFlags.Instance | BindingFlags.NonPublic);

        static bool _Registered;

#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void OnModuleLoaded() => Register();

        /// <summary>
        /// Puts the fetcher in Splat's current locator, and in each locator that replaces it. It runs
        /// by itself when this assembly is first used; a host calls it before the first page is made,
        /// as a page of another assembly may come first. A second call does nothing.
        /// </summary>
        public static void Register()
        {
            if (_Registered)
                return;
            _Registered = true;
            Locator.RegisterResolverCallbackChanged(() =>
                Locator.CurrentMutable?.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher)));
        }

        public int GetAffinityForView(Type view) =>
            typeof(Page).IsAssignableFrom(view) || typeof(View).IsAssignableFrom(view) || typeof(Cell).IsAssignableFrom(view)
                ? 10
                : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            switch (view)
            {
                case Page page:
                    return WhenPageShown(page).DistinctUntilChanged();
                case Cell cell:
                    return WhenOnShownPage(cell)
                        .CombineLatest(WhenAppearing(cell, h => cell.Appearing += h, h => cell.Appearing -= h,
                                                     h => cell.Disappearing += h, h => cell.Disappearing -= h)
                                           .StartWith(true),
                                       (onShownPage, cellShown) => onShownPage && cellShown)
                        .DistinctUntilChanged();
                case Element element:
                    return WhenOnShownPage(element).DistinctUntilChanged();
                default:
                    return Observable.Return(false);
            }
        }

        static IObservable<bool> WhenPageShown(Page page) =>
            WhenAppearing(page, h => page.Appearing += h, h => page.Appearing -= h,
                          h => page.Disappearing += h, h => page.Disappearing -= h)
                .StartWith(_HasAppeared != null && (bool)_HasAppeared.GetValue(page));

        static IObservable<bool> WhenAppearing(object sender,
                                               Action<EventHandler> addAppearing, Action<EventHandler> removeAppearing,
                                               Action<EventHandler> addDisappearing, Action<EventHandler> removeDisappearing) =>
            Observable.FromEvent<EventHandler, bool>(h => (s, e) => h(true), addAppearing, removeAppearing)
                      .Merge(Observable.FromEvent<EventHandler, bool>(h => (s, e) => h(false), addDisappearing, removeDisappearing));

        /// <summary>
        /// Follows the nearest page above the element; when the element or one of its ancestors is
        /// moved (its Parent changes), the chain is walked again.
        /// </summary>
        static IObservable<bool> WhenOnShownPage(Element element) =>
            Observable.Create<bool>(observer =>
            {
                var current = new SerialDisposable();

                void Follow()
                {
                    var subscriptions = new CompositeDisposable();
                    Page page = null;
                    for (var ancestor = element; ancestor != null && page == null; ancestor = ancestor.Parent)
                    {
                        if (ancestor != element && ancestor is Page found)
                        {
                            page = found;
                            break;
                        }

                        var watched = ancestor;
                        PropertyChangedEventHandler handler = (s, e) =>
                        {
                            if (e.PropertyName == nameof(Element.Parent))
                                Follow();
                        };
                        watched.PropertyChanged += handler;
                        subscriptions.Add(Disposable.Create(() => watched.PropertyChanged -= handler));
                    }

                    current.Disposable = subscriptions;
                    if (page == null)
                        observer.OnNext(false);
                    else
                        subscriptions.Add(WhenPageShown(page).Subscribe(observer.OnNext));
                }

                Follow();
                return current;
            });
    }
}
