/*
 * Code-behind for a story card that copies its view model's tap command, width, image and patient
 * name onto the named XAML elements whenever a non-null view model is assigned.
 */
using System;
using System.Reactive.Linq;
using QuabeDex.Modules.Information;
using ReactiveUI;
using ReactiveUI.XamForms;
using RxNavigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeDex.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatientStoryItemView : ReactiveContentView<PatientStoryItemViewModel> {
        public PatientStoryItemView() {
            InitializeComponent();

            // Values are copied each time ViewModel changes rather than bound. A null assignment
            // is skipped and leaves the previous values on screen.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(x => {
                    OpenYoutubeGestureRecognizer.Command = ViewModel.OpenListTestimony;
                    WidthRequest = ViewModel.ItemWidth;

                    ImgStory.Source = x.ImageUrl;

                    LblPatientName.Text = x.PatientName;
                });
        }
    }
}
