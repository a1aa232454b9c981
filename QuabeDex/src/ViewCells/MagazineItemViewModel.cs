/*
 * Wraps a Magazine model for display by copying its image, title, update time, excerpt and two
 * links into properties once, at construction. Later changes to the model do not reach these
 * properties.
 */
using System;

using QuabeDex.Data.Models.Articles;

using ReactiveUI;

namespace QuabeDex.ViewCells
{
    public class MagazineItemViewModel : ReactiveObject
    {
        public MagazineItemViewModel(Magazine magazine)
        {
            Magazine = magazine;
            ImageUri = magazine.Image;
            Title = magazine.Title;
            Date = magazine.UpdatedAt;
            Content = magazine.Excerpt;
            // MagazineUrl comes from File, while EyesightUrl comes from Url.
            MagazineUrl = magazine.File;
            EyesightUrl = magazine.Url;
        }

        public Magazine Magazine { get; }

        public Uri ImageUri { get; }

        public string Title { get; }

        public DateTimeOffset Date { get; }

        public string Content { get; }

        public Uri MagazineUrl { get; }

        public Uri EyesightUrl { get; set; }
    }
}
