using System;
using System.Reactive.Linq;
using Humanizer;
using QuabeDex.Controls;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    /// <summary>
    /// One post of the social feed: author, text and age. The cells for posts with pictures derive
    /// from it and put their pictures in AdditionalView, between the text and the age.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TweetTextItemView : ExtViewCell<TweetItemViewModel>
    {
        public static readonly BindableProperty AdditionalViewProperty =
            BindableProperty.Create(nameof(AdditionalView), typeof(View), typeof(TweetTextItemView), null,
                propertyChanged: (b, o, n) =>
                {
                    var cell = (TweetTextItemView)b;
                    cell.AdditionalViewContainer.Content = (View)n;
                    cell.AdditionalViewContainer.IsVisible = n != null;
                });

        public View AdditionalView
        {
            get => (View)GetValue(AdditionalViewProperty);
            set => SetValue(AdditionalViewProperty, value);
        }

        public TweetTextItemView()
        {
            InitializeComponent();

            // Filled for each item the cell is given; null items are skipped.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    UserThumbImage.Source = x.UserThumb;
                    FullNameLabel.Text = x.FullName;
                    UsernameLabel.Text = string.IsNullOrEmpty(x.Username) ? string.Empty : "@" + x.Username;
                    ContentLabel.Text = x.Content;
                    DateLabel.Text = x.CreatedAt.Humanize();
                });
        }
    }
}
