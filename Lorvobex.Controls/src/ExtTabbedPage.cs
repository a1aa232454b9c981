/*
 * Extends a tabbed page with one bindable string, SelectedSuffixKey, which defaults to an empty
 * string. The class does not read the value itself.
 */
using System;
using Xamarin.Forms;

namespace Lorvobex.Controls
{
    public class ExtTabbedPage : TabbedPage
    {
        public ExtTabbedPage() : base()
        {

        }

        public String SelectedSuffixKey
        {
            get { return (String)GetValue(SelectedSuffixKeyProperty); }
            set { SetValue(SelectedSuffixKeyProperty, value); }
        }

        public static readonly BindableProperty SelectedSuffixKeyProperty =
        BindableProperty.Create(nameof(SelectedSuffixKey), typeof(string), typeof(ExtWebView), string.Empty);
    }
}
