/*
 * Shows a menu entry as a list cell. The view model holds a title, an image file name and a
 * command, and the cell copies the title and image into its controls.
 */
using System.Reactive;
using QuabeDex.Controls;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuInformationItemView : ExtViewCell<MenuInformationItemViewModel>
    {
        public MenuInformationItemView()
        {
            InitializeComponent();

            // Values are read once when the cell activates, so ViewModel must be assigned by then;
            // they are set directly rather than bound.
            this.WhenActivated(disposable =>
            {
                Image.Source = ImageSource.FromFile(ViewModel.ImageName);
                TitleLabel.Text = ViewModel.Title;
            });
        }
    }

    public class MenuInformationItemViewModel : ReactiveObject
    {
        public MenuInformationItemViewModel(string title, string imageName, ReactiveCommand<Unit, Unit> targetCommand)
        {
            Title = title;
            ImageName = imageName;
            TargetCommand = targetCommand;
        }

        public string Title
        {
            get;
        }

        public string ImageName
        {
            get;
        }

        public ReactiveCommand<Unit, Unit> TargetCommand
        {
            get;
        }
    }
}
