// Stand-in for ReactiveUI.XamForms' ViewModel bindable property: ViewModel and BindingContext kept in step.
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    /// <summary>
    /// Builds the ViewModel property of the reactive pages, views and cells. Setting ViewModel sets
    /// BindingContext; each class sets ViewModel back from BindingContext when that changes, and an
    /// equal value raises no further change.
    /// </summary>
    internal static class ViewModelBindableProperty
    {
        public static BindableProperty Create<TViewModel>(System.Type declaringType) =>
            BindableProperty.Create(
                nameof(IViewFor.ViewModel),
                typeof(TViewModel),
                declaringType,
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => bindable.BindingContext = newValue);
    }
}
