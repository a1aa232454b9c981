/*
 * Generic master-detail page base that limits its view model to BaseViewModel subclasses and adds
 * no behavior.
 */
using ReactiveUI;
using ReactiveUI.XamForms;

namespace Lorvobex.ViewBaseModule
{
    public class BaseMasterDetailView<TViewModel> : ReactiveMasterDetailPage<TViewModel> where TViewModel : BaseViewModel
    {
        public BaseMasterDetailView()
        {
        }
    }
}
