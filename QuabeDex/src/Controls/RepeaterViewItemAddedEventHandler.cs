namespace QuabeDex.Controls
{
    /// <summary>
    /// Handler of HorizontalListView.ItemCreated.
    /// </summary>
    public delegate void RepeaterViewItemAddedEventHandler(object sender, RepeaterViewItemAddedEventArgs args);
}
