using System;
using System.Reactive.Linq;
using QuabeDex.Controls;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    /// <summary>
    /// One inbox message: title, the start of its text and its age; an unread message is marked and
    /// shown on a light background.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxItemViewCell : ExtViewCell<InboxItemViewModel>
    {
        public InboxItemViewCell()
        {
            InitializeComponent();

            // The item is read once per view model: the read mark does not change while the cell
            // shows the same item.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x =>
                {
                    TitleLabel.Text = x.Title;
                    DescriptionLabel.Text = x.Description;
                    DateLabel.Text = x.DateHumanizer;
                    UnreadMark.IsVisible = !x.IsReaded;
                    BgGrid.BackgroundColor = x.IsReaded ? Color.White : (Color)Application.Current.Resources["BlueBg"];
                });
        }
    }
}
