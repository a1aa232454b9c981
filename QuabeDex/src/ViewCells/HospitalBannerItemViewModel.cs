/*
 * Wraps one hospital gallery entry for the banner cell and copies its image URI into a read-only
 * property when constructed.
 */
using QuabeDex.Data.Models.Hospitals;
using ReactiveUI;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace QuabeDex.ViewCells
{
    public class HospitalBannerItemViewModel : ReactiveObject
    {
        public HospitalBannerItemViewModel(HospitalGallery gallery)
        {
            Gallery = gallery;
            ImageUri = gallery.Image;
        }

        public System.Uri ImageUri { get; }

        public HospitalGallery Gallery { get; }
    }
}
