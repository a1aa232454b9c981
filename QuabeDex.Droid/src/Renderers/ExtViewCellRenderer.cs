/*
 * Removes the selection highlight from a native ListView when a cell that implements IExtViewCell
 * reports IsTransparent. The cell view from the base renderer is returned unchanged; only the
 * parent list is modified.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using QuabeDex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtViewCell), typeof(QuabeDex.Droid.Renderers.ExtViewCellRenderer))]
    namespace QuabeDex.Droid.Renderers
{
    public class ExtViewCellRenderer : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);
            var listView = parent as Android.Widget.ListView;
            if (listView != null)
            {
                var listCell = item as IExtViewCell;
                if (listCell != null && listCell.IsTransparent)
                {
                    // These settings belong to the whole ListView, so one transparent cell affects
                    // every row, and nothing here switches them back.
                    listView.SetSelector(Android.Resource.Color.Transparent);
                    listView.CacheColorHint = Android.Graphics.Color.Transparent;
                }
            }
            return cell;
        }
    }
}
