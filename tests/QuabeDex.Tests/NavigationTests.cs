/*
 * Checks the RxNavigation page and popup stacks on a test Forms platform, with no host or API. The
 * constructor registers a plain page for each view model and a popup page for PopupViewModel in
 * Splat's locator. It then builds a MainView and a ViewStackService on immediate schedulers, so by
 * the time a push or pop is awaited it has already changed MainView.CurrentPage and PageStack. The
 * tests push view models, then compare the page on top and the stack's contents with the instances
 * they pushed.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RxNavigation;
using RxNavigation.XamForms;
using RxNavigation.XamForms.PopupNavigation;
using Splat;
using Xamarin.Forms;
using Xunit;

namespace QuabeDex.Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// These view models are empty, because the tests only compare them by reference.
        /// </summary>
        public class FirstViewModel : IPageViewModel { }
        public class SecondViewModel : IPageViewModel { }
        public class ThirdViewModel : IPageViewModel { }
        public class PopupViewModel : IPopupPageViewModel { public string VmName => nameof(PopupViewModel); }
        /// <summary>
        /// No view is registered for this view model, so pushing it is expected to fail.
        /// </summary>
        public class UnknownPopupViewModel : IPopupPageViewModel { public string VmName => nameof(UnknownPopupViewModel); }

        /// <summary>
        /// A minimal view for any view model. The explicit IViewFor.ViewModel setter casts, so it
        /// throws InvalidCastException when given another type.
        /// </summary>
        public class TestPage<T> : ContentPage, IViewFor<T> where T : class
        {
            public T ViewModel { get; set; }
            object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (T)value; }
        }

        public class TestPopup : PopupPage, IViewFor<PopupViewModel>
        {
            public PopupViewModel ViewModel { get; set; }
            object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (PopupViewModel)value; }
        }

        readonly MainView _MainView;
        readonly ViewStackService _ViewStack;

        public NavigationTests()
        {
            // xUnit builds a new instance for each test, so each test gets its own MainView and
            // stack, and the locator registrations are repeated every time.
            FormsTestPlatform.Install();
            Locator.CurrentMutable.InitializeReactiveUI();
            Locator.CurrentMutable.Register<IViewFor<FirstViewModel>>(() => new TestPage<FirstViewModel>());
            Locator.CurrentMutable.Register<IViewFor<SecondViewModel>>(() => new TestPage<SecondViewModel>());
            Locator.CurrentMutable.Register<IViewFor<ThirdViewModel>>(() => new TestPage<ThirdViewModel>());
            Locator.CurrentMutable.Register<IViewFor<PopupViewModel>>(() => new TestPopup());
            // Immediate schedulers run each navigation step inline, so the assertions after an
            // await see its result.
            _MainView = new MainView(ImmediateScheduler.Instance, ImmediateScheduler.Instance, ViewLocator.Current);
            _ViewStack = new ViewStackService(_MainView, false);
        }

        /// <summary>
        /// Pushes in order and awaits each push, so the stack ends with the last view model on top.
        /// </summary>
        async Task Push(params IPageViewModel[] viewModels)
        {
            foreach (var viewModel in viewModels)
            {
                await _ViewStack.PushPage(viewModel);
            }
        }

        [Fact]
        public async Task PushedPageIsTheLocatedViewBoundToItsViewModel()
        {
            var first = new FirstViewModel();
            var second = new SecondViewModel();
            await Push(first, second);

            var page = Assert.IsType<TestPage<SecondViewModel>>(_MainView.CurrentPage);
            Assert.Same(second, page.ViewModel);
            // Take(1) awaits the stack's first emitted value, which is its contents at that
            // moment, root first.
            Assert.Equal(new IPageViewModel[] { first, second }, await _ViewStack.PageStack.Take(1));
        }

        [Fact]
        public async Task PopAndPopToRootLeaveTheRightPageOnTop()
        {
            var first = new FirstViewModel();
            var second = new SecondViewModel();
            var third = new ThirdViewModel();
            await Push(first, second, third);

            await _ViewStack.PopPages();
            Assert.Same(second, ((IViewFor)_MainView.CurrentPage).ViewModel);

            // A second page is pushed above the remaining two so that PopToRoot must remove more
            // than one page.
            await _ViewStack.PushPage(new ThirdViewModel());
            await _ViewStack.PopToRoot();
            Assert.Same(first, ((IViewFor)_MainView.CurrentPage).ViewModel);
            Assert.Equal(new IPageViewModel[] { first }, await _ViewStack.PageStack.Take(1));
        }

        [Fact]
        public async Task PushAndDestroyLastPageReplacesTheTopPageOrAllAboveTheRoot()
        {
            var first = new FirstViewModel();
            var third = new ThirdViewModel();
            await Push(first, new SecondViewModel());

            // Without isCleanStack, only the top page is replaced: [first, second] becomes [first,
            // third].
            await _ViewStack.PushAndDestroyLastPage(third);
            Assert.Equal(new IPageViewModel[] { first, third }, await _ViewStack.PageStack.Take(1));

            var last = new SecondViewModel();
            await _ViewStack.PushPage(new SecondViewModel());
            // With isCleanStack, every page above the root goes: [first, third, second] becomes
            // [first, last].
            await _ViewStack.PushAndDestroyLastPage(last, isCleanStack: true);
            Assert.Equal(new IPageViewModel[] { first, last }, await _ViewStack.PageStack.Take(1));
        }

        [Fact]
        public async Task PopupStackPushesTheLocatedPopupAndPopsIt()
        {
            // Popups go to Rg.Plugins' global PopupNavigation.Instance, not to MainView.
            var popups = new PopupViewStackService(ImmediateScheduler.Instance, ImmediateScheduler.Instance, ViewLocator.Current);
            var viewModel = new PopupViewModel();

            await popups.PushPopup(viewModel);
            var popup = Assert.IsType<TestPopup>(PopupNavigation.Instance.PopupStack.Last());
            Assert.Same(viewModel, popup.ViewModel);

            await popups.PopPopup();
            Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);

            // No view is located for UnknownPopupViewModel, so the push throws and the popup stack
            // stays empty.
            await Assert.ThrowsAsync<InvalidOperationException>(async () => await popups.PushPopup(new UnknownPopupViewModel()));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }
    }
}
