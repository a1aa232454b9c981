// Stand-in for PanCardView.CarouselView: shows the item at SelectedIndex of ItemsSource, made from ItemTemplate, under
// the controls (such as IndicatorsControl) given as its children. No swiping: SelectedIndex moves it.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    public class CarouselView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView), null,
                propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelected());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView), null,
                propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelected());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelected());

        View _Current;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Replaces the shown item's view with one for the item at SelectedIndex; nothing is shown when the index
        /// is outside the items or there is no template.
        /// </summary>
        void ShowSelected()
        {
            if (_Current != null)
                Children.Remove(_Current);
            _Current = null;

            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex);
            if (item == null || ItemTemplate == null)
                return;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template.CreateContent();
            _Current = content as View ?? (content as ViewCell)?.View;
            if (_Current == null)
                return;
            _Current.BindingContext = item;
            Children.Insert(0, _Current);
        }
    }
}
