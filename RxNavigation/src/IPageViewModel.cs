namespace RxNavigation
{
    /// <summary>
    /// Screen model that can be shown as a page or a modal on the view stack.
    /// </summary>
    public interface IPageViewModel
    {
    }
}
