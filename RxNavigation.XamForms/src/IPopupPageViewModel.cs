/*
 * Contract a view model must meet to be shown as a popup page.
 */
namespace RxNavigation.XamForms.PopupNavigation
{
    public interface IPopupPageViewModel
    {
        string VmName { get; }
    }
}
