// Stand-in for ReactiveUI's old ISupportsActivation, which ReactiveUI 20 names IActivatableViewModel.
namespace ReactiveUI
{
    public interface ISupportsActivation : IActivatableViewModel { }
}
