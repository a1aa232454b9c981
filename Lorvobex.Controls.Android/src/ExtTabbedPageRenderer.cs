/*
 * Renders an ExtTabbedPage on Android and swaps each bottom tab's icon between a selected and an
 * unselected drawable. When the element is attached, and again whenever CurrentPage changes,
 * UpdateSelectedIcon runs. The first time, it walks the renderer's view tree to find the
 * BottomNavigationView, clears its icon tint and raises BottomNavigationViewFound. UpdateIcon then
 * shows the selected variant for the new tab and the plain variant for the previous one. Drawables
 * are looked up by resource name and cached for the renderer's lifetime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Views;
using Plugin.Badge.Droid;
using Lorvobex.Controls;
using Lorvobex.Controls.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(ExtTabbedPage), typeof(ExtTabbedPageRenderer))]
namespace Lorvobex.Controls.Android
{
    /// <summary>
    /// タブメニュー　レンダラー
    /// </summary>
    public class ExtTabbedPageRenderer : BadgedTabbedPageRenderer
    {
        /// <summary>
        /// Found lazily on the first icon update, and dropped when the element is replaced so that
        /// the next update searches the tree again.
        /// </summary>
        private BottomNavigationView _BottomNavigationView;
        /// <summary>
        /// Index of the tab currently shown as selected. It starts at 0, so the first tab counts as
        /// selected before any update.
        /// </summary>
        private int _PreviousSelectedTabIndex;
        /// <summary>
        /// Maps drawable resource names to loaded drawables, so each name is resolved from
        /// resources only once.
        /// </summary>
        private readonly Dictionary<string, Drawable> _CachedDrawable = new Dictionary<string, Drawable>();

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ExtTabbedPageRenderer"/> class.
        /// </summary>
        public ExtTabbedPageRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Occurs when bottom navigation view found.
        /// </summary>
        public event EventHandler<BottomNavigationView> BottomNavigationViewFound;

        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">イベント引数.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                this._BottomNavigationView?.Dispose();
                this._BottomNavigationView = null;
            }

            if (e.NewElement is ExtTabbedPage extTabbedPage)
            {
                this.UpdateSelectedIcon(extTabbedPage.Children.IndexOf(extTabbedPage.CurrentPage), extTabbedPage);
            }

        }

        /// <summary>
        /// Raises the element property changed event.
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var extTabbedPage = (ExtTabbedPage)this.Element;

            // Only CurrentPage changes refresh the icons; every other property change goes to the
            // base renderer alone.
            if (e.PropertyName.Equals(nameof(ExtTabbedPage.CurrentPage), StringComparison.Ordinal))
            {
                this.UpdateSelectedIcon(extTabbedPage.Children.IndexOf(extTabbedPage.CurrentPage), extTabbedPage);
            }
        }

        /// <summary>
        /// Updates the selected icon.
        /// </summary>
        /// <param name="selectedIndex">Selected index.</param>
        /// <param name="extTabbedPage">Ext tabbed page.</param>
        private void UpdateSelectedIcon(int selectedIndex, ExtTabbedPage extTabbedPage)
        {
            if (this._BottomNavigationView == null)
            {
                var childrenViews = this.GetAllChildViews(this.ViewGroup);
                // The search expects at most one BottomNavigationView among the descendants,
                // because SingleOrDefault throws on two or more.
                this._BottomNavigationView = (BottomNavigationView)childrenViews.SingleOrDefault(x => x is BottomNavigationView);
                // Clearing the tint list makes the menu show the drawables' own colors, so the
                // selected and unselected image pairs carry the visual state.
                this._BottomNavigationView.ItemIconTintList = null;
                this.BottomNavigationViewFound?.Invoke(extTabbedPage, this._BottomNavigationView);
            }

            // Update selected
            this.UpdateIcon(selectedIndex, extTabbedPage, true);

            // Reselecting the current tab must not reset its icon to the unselected variant right
            // after it was set as selected.
            if (this._PreviousSelectedTabIndex == selectedIndex)
            {
                return;
            }

            // Remove previous imageIndex
            this.UpdateIcon(this._PreviousSelectedTabIndex, extTabbedPage, false);

            this._PreviousSelectedTabIndex = selectedIndex;
        }

        private void UpdateIcon(int tabIndex, ExtTabbedPage extTabbedPage, bool isSelected)
        {
            // tabIndex is used both as a menu item index and as a child page index, so the tabs
            // must be in the same order as the child pages.
            var item = this._BottomNavigationView.Menu.GetItem(tabIndex);

            // Get Image Path
            var imageWithPath = ((FileImageSource)extTabbedPage.Children[tabIndex].IconImageSource).File;

            string fileName;
            if (isSelected)
            {
                // For example, an icon "home.png" with SelectedSuffixKey "_on" gives "home_on",
                // and with a null suffix it gives "home". Every ".png" in the path is replaced.
                fileName = imageWithPath.Replace(".png", extTabbedPage.SelectedSuffixKey ?? "");
            }
            else
            {
                fileName = imageWithPath.Replace(".png", "");
            }

            if (this._CachedDrawable.TryGetValue(fileName, out var drawable))
            {
                item.SetIcon(drawable);
                return;
            }

            var imageId = this.Context.Resources.GetIdentifier(fileName, "drawable", this.Context.PackageName);
            var loadedDrawable = ContextCompat.GetDrawable(this.Context, imageId);
            // The cache key is the resource name, so the selected and unselected variants are
            // cached separately.
            this._CachedDrawable.Add(fileName, loadedDrawable);
            item.SetIcon(loadedDrawable);
        }

        /// <summary>
        /// Get all children view.
        /// </summary>
        /// <returns>The all child views.</returns>
        /// <param name="view">View.</param>
        private List<View> GetAllChildViews(View view)
        {
            // A leaf view returns itself in a one-element list, and a group returns only its
            // descendants.
            if (!(view is ViewGroup viewGroup))
            {
                return new List<View> { view };
            }

            var result = new List<View>();

            for (var i = 0; i < viewGroup.ChildCount; i++)
            {
                var childView = viewGroup.GetChildAt(i);
                var childList = new List<View> { childView };
                // A leaf child is added twice, once here and once by its own recursive call, which
                // is why the result is passed through Distinct.
                childList.AddRange(this.GetAllChildViews(childView));

                result.AddRange(childList);
            }

            // Distinct keeps each view's first position, so the list stays in depth-first order
            // without duplicates.
            return result.Distinct().ToList();
        }
    }
}
