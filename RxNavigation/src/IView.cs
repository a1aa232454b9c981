using System;
using System.Collections.Immutable;
using System.Reactive;

namespace RxNavigation
{
    /// <summary>
    /// The navigation surface that shows a page for each view model. Each call returns an
    /// observable that emits one Unit once the change is made; nothing happens until it is
    /// subscribed.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// The view models of the pages shown, root first; emits the current stack on subscribe and
        /// again on every change, including a page the user leaves with the back button.
        /// </summary>
        IObservable<IImmutableList<IPageViewModel>> PageStack { get; }

        IObservable<Unit> PushPage(IPageViewModel pageViewModel, string contract, bool resetStack, bool animate);

        IObservable<Unit> PopPages(int count, bool animate);

        IObservable<Unit> PopToRootPage(bool animate);

        /// <summary>
        /// Removes count pages from index on, without animation.
        /// </summary>
        IObservable<Unit> RemovePages(int index, int count);

        IObservable<Unit> PushModal(IPageViewModel modalViewModel, string contract);

        IObservable<Unit> PopModal(bool animate);

        IObservable<Unit> PopAllModal(bool animate);
    }
}
