/*
 * Generic tabbed page base that limits its view model to BaseViewModel subclasses and adds no
 * behavior.
 */
using ReactiveUI.XamForms;

namespace Lorvobex.ViewBaseModule
{
    public class BaseTabbedView<TViewModel> : ReactiveTabbedPage<TViewModel> where TViewModel : BaseViewModel
    {
        public BaseTabbedView()
        {
        }
    }
}
