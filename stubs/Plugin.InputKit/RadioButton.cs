// Stand-in for Plugin.InputKit.Shared.Controls.RadioButton and RadioButtonGroupView: a tap checks a button, and its
// group unchecks the others and keeps the checked one's index in SelectedIndex.
using System.Linq;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class RadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) =>
                {
                    if ((bool)n)
                        ((b as Element)?.Parent as RadioButtonGroupView)?.Select((RadioButton)b);
                });

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButton), null);

        public RadioButton()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = true) });
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>
    /// Holds radio buttons among its children; at most one is checked.
    /// </summary>
    public class RadioButtonGroupView : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadioButtonGroupView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadioButtonGroupView)b).CheckSelected());

        /// <summary>
        /// The checked button's place among the group's radio buttons; -1 when none is checked.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        internal void Select(RadioButton button)
        {
            SelectedIndex = Children.OfType<RadioButton>().ToList().IndexOf(button);
            CheckSelected();
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is RadioButton button && button.IsChecked)
                Select(button);
            else
                CheckSelected();
        }

        void CheckSelected()
        {
            var index = 0;
            foreach (var button in Children.OfType<RadioButton>())
                button.IsChecked = index++ == SelectedIndex;
        }
    }
}
