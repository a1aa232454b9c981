/*
 * Shows one testimony in a list cell. The view model copies title, content and image URI from the
 * testimony when it is built, and each activation copies them into the cell's labels and image.
 * The image height is set to the layout width, and the cell's size is recalculated only on its
 * first activation.
 */
using System;
using QuabeDex.Controls;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TestimonyItemView : ExtViewCell<TestimonyItemViewModel>
    {
        bool _NeedForceUpdateSize = true;
        public TestimonyItemView ()
		{
			InitializeComponent ();
            this.WhenActivated(disposable =>
            {
                LblTitle.Text = this.ViewModel.Title;
                LblContent.Text = this.ViewModel.Content;

                // A null URI gives false through ??, so no source is set and the image keeps the
                // source it already had.
                if (this.ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false)
                {
                    ImgStory.Source = ImageSource.FromUri(this.ViewModel.ImageUri);
                }
                ImgStory.HeightRequest = TestimonyLayout.Width;
                if (_NeedForceUpdateSize) {
                    this.ForceUpdateSize();
                    // Cleared so later activations skip the forced resize.
                    _NeedForceUpdateSize = false;
                }
            });
		}
	}

    public class TestimonyItemViewModel : ReactiveObject
    {
        public TestimonyItemViewModel(Data.Models.Articles.Testimony testimony)
        {
            this.Testimony = testimony;
            this.Title = testimony.Title;
            this.Content = testimony.Content;
            this.ImageUri = testimony.Image;
        }
        public Data.Models.Articles.Testimony Testimony { get; }
        public Uri ImageUri { get; }
        public string Title { get; }
        public string Content { get; }
    }
}
