// Stand-in for ReactiveUI's old ISupportsActivation, which ReactiveUI 20 names IActivatableViewModel.
using System;
using System.Reactive.Disposables;

namespace ReactiveUI
{
    public interface ISupportsActivation : IActivatableViewModel { }

    public static class SupportsActivationMixins
    {
        /// <summary>
        /// The old API's choice for a block that may take either form (d => ...): ReactiveUI 20 finds its two
        /// overloads for IActivatableViewModel equally good there; both register the block alike.
        /// </summary>
        public static void WhenActivated(this ISupportsActivation item, Action<CompositeDisposable> block) =>
            ViewForMixins.WhenActivated(item, block);
    }
}
