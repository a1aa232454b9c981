// Stand-in for Plugin.Badge.Abstractions.TabBadge: the badge text a page shows on its tab, as an attached property.
using Xamarin.Forms;

namespace Plugin.Badge.Abstractions
{
    public static class TabBadge
    {
        /// <summary>
        /// The text on the tab's badge; null or empty hides the badge.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.CreateAttached("BadgeText", typeof(string), typeof(TabBadge), default(string));
    }
}
