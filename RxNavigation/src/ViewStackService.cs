using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Linq;

namespace RxNavigation
{
    /// <summary>
    /// The view stack over one view: each call is handed to the view, which resolves and shows the
    /// pages.
    /// </summary>
    public class ViewStackService : IViewStackService
    {
        readonly bool _IsAndroid;

        /// <summary>
        /// isAndroid is true on Android, where a page that replaces the top one is pushed without
        /// animation, since the page under it is removed while the push would still be running.
        /// </summary>
        public ViewStackService(IView view, bool isAndroid)
        {
            View = view;
            _IsAndroid = isAndroid;
        }

        public IView View { get; }

        public IObservable<IImmutableList<IPageViewModel>> PageStack => View.PageStack;

        public IObservable<Unit> PushPage(IPageViewModel page, string contract = null, bool resetStack = false, bool animate = true) =>
            View.PushPage(page, contract, resetStack, animate);

        public IObservable<Unit> PushAndDestroyLastPage(IPageViewModel page, bool isCleanStack = false) =>
            // The stack is read once before the push; the pages removed are the ones that were
            // there, from the top one (or the first above the root) up.
            View.PageStack
                .Take(1)
                .SelectMany(stack =>
                {
                    var push = View.PushPage(page, null, false, !_IsAndroid);
                    if (stack.Count == 0)
                    {
                        return push;
                    }

                    var first = isCleanStack ? Math.Min(1, stack.Count - 1) : stack.Count - 1;
                    return push.SelectMany(_ => View.RemovePages(first, stack.Count - first));
                });

        public IObservable<Unit> PopPages(int count = 1, bool animate = true) => View.PopPages(count, animate);

        public IObservable<Unit> PopToRoot(bool animate = true) => View.PopToRootPage(animate);

        public IObservable<Unit> PushModal(IPageViewModel modal, string contract = null) => View.PushModal(modal, contract);

        public IObservable<Unit> PopModal(bool animate = true) => View.PopModal(animate);

        public IObservable<Unit> PopAllModal(bool animate = true) => View.PopAllModal(animate);
    }
}
