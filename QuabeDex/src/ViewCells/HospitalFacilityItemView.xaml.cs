/*
 * Shows a facility's title and remote image in a list cell and, once the image loads, sets the
 * image height so it keeps its original aspect ratio at the container's width, with a floor of 85.
 * On activation the cell copies the title, subscribes to the image's load-success event and only
 * then assigns the image source, so the handler is attached before loading starts. The view model
 * copies its values from a News item once, in its constructor.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FFImageLoading.Forms;
using QuabeDex.Controls;
using QuabeDex.Data.Models.Articles;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HospitalFacilityItemView
        : ExtViewCell<HospitalFacilityItemViewModel>
    {
        /// <summary>
        /// Holds the load-success subscription, so clearing it detaches the handler.
        /// </summary>
        readonly CompositeDisposable _Disposables;

        public HospitalFacilityItemView()
        {
            InitializeComponent();
            _Disposables = new CompositeDisposable();
            this.WhenActivated(disposable =>
            {
                TitleLabel.Text = ViewModel.Title;
                Observable.FromEventPattern<CachedImageEvents.SuccessEventArgs>(
                                 h => FacilityImage.Success += h,
                                 h => FacilityImage.Success -= h)
                             .Select(x => x.EventArgs)
                             .ObserveOn(RxApp.MainThreadScheduler)
                             .Subscribe(e =>
                             {
                                 int width  = e.ImageInformation.OriginalWidth;
                                 int height = e.ImageInformation.OriginalHeight;

                                 // Scales the original height by the container-to-image width
                                 // ratio, all in double arithmetic: a 400-wide container and an
                                 // 800x600 image give 400 / 800 * 600 = 300.
                                 double newHeight = FrameContainer.Width / width * height;

                                 double minHeight = 85;

                                 // A wide 800x100 image in the same container gives 50, which is
                                 // raised to 85.
                                 if (newHeight < minHeight)
                                     newHeight = minHeight;

                                 FacilityImage.HeightRequest = newHeight;
                                 // The cell and the grid are told to re-measure so the row grows
                                 // or shrinks to the new image height.
                                 ForceUpdateSize();
                                 GradientGrid.ForceLayout();
                                 // Clearing the composite ends this subscription, so the height
                                 // is set from the first successful load only.
                                 _Disposables.Clear();
                             })
                             .DisposeWith(_Disposables);

                // A null URI yields false here, so the source stays unset and the success handler
                // never runs.
                if (ViewModel.ImageUri?.IsWellFormedOriginalString() ?? false)
                    FacilityImage.Source = ImageSource.FromUri(ViewModel.ImageUri);
            });
        }
    }

    public class HospitalFacilityItemViewModel : ReactiveObject
    {
        public HospitalFacilityItemViewModel(News facility)
        {
            Facility = facility;
            ImageUri = facility.Image;
            Title    = facility.Title;
        }
        public News Facility { get; }
        public Uri ImageUri { get; }
        public string Title { get; }
    }
}
