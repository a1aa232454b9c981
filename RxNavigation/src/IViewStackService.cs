using System;
using System.Collections.Immutable;
using System.Reactive;

namespace RxNavigation
{
    /// <summary>
    /// Page and modal navigation by view model. Each call returns an observable that emits one
    /// Unit; nothing happens until it is subscribed.
    /// </summary>
    public interface IViewStackService
    {
        /// <summary>
        /// The view the pages are shown in.
        /// </summary>
        IView View { get; }

        /// <summary>
        /// The view models of the pages, root first and the page on top last.
        /// </summary>
        IObservable<IImmutableList<IPageViewModel>> PageStack { get; }

        /// <summary>
        /// With resetStack the pushed page becomes the only page, so it is the new root.
        /// </summary>
        IObservable<Unit> PushPage(IPageViewModel page, string contract = null, bool resetStack = false, bool animate = true);

        /// <summary>
        /// Pushes the page and removes the one that was on top, so going back skips it. With
        /// isCleanStack every page above the root goes too.
        /// </summary>
        IObservable<Unit> PushAndDestroyLastPage(IPageViewModel page, bool isCleanStack = false);

        IObservable<Unit> PopPages(int count = 1, bool animate = true);

        IObservable<Unit> PopToRoot(bool animate = true);

        IObservable<Unit> PushModal(IPageViewModel modal, string contract = null);

        IObservable<Unit> PopModal(bool animate = true);

        IObservable<Unit> PopAllModal(bool animate = true);
    }
}
