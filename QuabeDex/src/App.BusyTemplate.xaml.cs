/*
 * Builds a page control template that stacks the page's own content and a centered activity
 * indicator in an AbsoluteLayout, showing one or the other according to the templated page's
 * BindingContext.IsBusy.
 */
namespace QuabeDex
{
    using Xamarin.Forms;

    public partial class App : Xamarin.Forms.Application
    {
        private ControlTemplate CreateBusyPageTemplate()
        {
            // The factory runs each time the template is applied, so every page gets its own
            // views.
            return new ControlTemplate(() =>
            {
                var layout = new AbsoluteLayout();

                // Page content, hidden while the page is busy
                var presenter = new ContentPresenter();
                // Proportional bounds 0,0,1,1 with all flags make the presenter fill the whole
                // layout.
                AbsoluteLayout.SetLayoutBounds(presenter, new Rectangle(0d, 0d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(presenter, AbsoluteLayoutFlags.All);
                presenter.SetBinding(VisualElement.IsVisibleProperty,
                    new TemplateBinding("BindingContext.IsBusy",
                        converter: (IValueConverter)Resources["InverseBool"]));
                layout.Children.Add(presenter);

                // Busy overlay
                var busyView = new ContentView();
                AbsoluteLayout.SetLayoutBounds(busyView, new Rectangle(0d, 0d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(busyView, AbsoluteLayoutFlags.All);
                busyView.SetBinding(VisualElement.IsVisibleProperty,
                    new TemplateBinding("BindingContext.IsBusy"));

                var indicator = new ActivityIndicator();
                indicator.SetBinding(ActivityIndicator.IsRunningProperty,
                    new TemplateBinding("BindingContext.IsBusy"));
                indicator.HorizontalOptions = LayoutOptions.Center;
                indicator.VerticalOptions = LayoutOptions.Center;

                busyView.Content = indicator;
                // Added after the presenter, so the overlay draws above it.
                layout.Children.Add(busyView);

                return layout;
            });
        }
    }
}
