/*
 * Turns a Testimony into the read-only values a story card shows. It also holds the width the card
 * should take and a command that opens the testimony list page.
 */
using System;
using System.Reactive;
using QuabeDex.Modules.Information;
using ReactiveUI;
using RxNavigation;
using Splat;

namespace QuabeDex.ViewCells
{
    public class PatientStoryItemViewModel : ReactiveObject {
        public PatientStoryItemViewModel(Data.Models.Articles.Testimony patientStory, double itemWidth, IViewStackService viewStackService = null) {
            // The service is resolved at construction. When none is passed in, an
            // IViewStackService must already be registered with the locator before this item is
            // created.
            viewStackService = viewStackService ?? Splat.Locator.Current.GetService<IViewStackService>();

            ItemWidth = itemWidth;

            ImageUrl = patientStory.Image;
            PatientName = patientStory.Title;
            Testimony = patientStory.Content;
            VideoUrl = patientStory.YoutubeUrl;

            // Each run pushes a new ListTestimoniesViewModel, which is built without this item's
            // testimony.
            OpenListTestimony = ReactiveCommand.CreateFromObservable(() =>
                viewStackService.PushPage(new ListTestimoniesViewModel(), null, false));
        }

        public double ItemWidth { get; }

        public Uri ImageUrl { get; }
        public string PatientName { get; }
        public string Testimony { get; }

        public Uri VideoUrl { get; }

        public ReactiveCommand<Unit, Unit> OpenListTestimony { get; }
    }
}
