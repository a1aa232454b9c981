using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// ListView that asks for its next page: when the last item appears while CanLoadMore is true,
    /// LoadMoreCommand runs. IsWithLoadMoreIndicator shows a spinner as the footer while a page
    /// loads, unless the page gave the list a footer of its own.
    /// </summary>
    public class ExtListView : ListView
    {
        public static readonly BindableProperty CanLoadMoreProperty =
            BindableProperty.Create(nameof(CanLoadMore), typeof(bool), typeof(ExtListView), false);

        public bool CanLoadMore
        {
            get => (bool)GetValue(CanLoadMoreProperty);
            set => SetValue(CanLoadMoreProperty, value);
        }

        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(ExtListView), null);

        public ICommand LoadMoreCommand
        {
            get => (ICommand)GetValue(LoadMoreCommandProperty);
            set => SetValue(LoadMoreCommandProperty, value);
        }

        public static readonly BindableProperty IsWithLoadMoreIndicatorProperty =
            BindableProperty.Create(nameof(IsWithLoadMoreIndicator), typeof(bool), typeof(ExtListView), false,
                propertyChanged: (b, o, n) => ((ExtListView)b).UpdateLoadMoreIndicator((bool)n));

        public bool IsWithLoadMoreIndicator
        {
            get => (bool)GetValue(IsWithLoadMoreIndicatorProperty);
            set => SetValue(IsWithLoadMoreIndicatorProperty, value);
        }

        private readonly ActivityIndicator _LoadMoreIndicator = new ActivityIndicator { IsRunning = true, Margin = new Thickness(0, 10) };

        public ExtListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public ExtListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemAppearing += (s, e) =>
            {
                if (CanLoadMore && e.Item != null && e.Item == LastItem() && LoadMoreCommand?.CanExecute(null) == true)
                    LoadMoreCommand.Execute(null);
            };
        }

        /// <summary>
        /// The last row of the list; with grouping on, the last row of the last group.
        /// </summary>
        private object LastItem()
        {
            var last = ItemsSource?.Cast<object>().LastOrDefault();
            return IsGroupingEnabled ? (last as IEnumerable)?.Cast<object>().LastOrDefault() : last;
        }

        private void UpdateLoadMoreIndicator(bool isLoading)
        {
            if (isLoading && Footer == null)
                Footer = _LoadMoreIndicator;
            else if (!isLoading && Footer == _LoadMoreIndicator)
                Footer = null;
        }
    }
}
