/*
 * Picks the display template for each feed item by its number of attachments. Items that are not
 * TweetItemViewModel, that have null or empty Media, or that have more than four media entries use
 * TextTemplate. Items with one to four entries get the image template with that count.
 */
using System;
using System.Linq;
using QuabeDex.ViewCells;
using Xamarin.Forms;

namespace QuabeDex.Modules.Information.Selectors
{
    public class SocialFeedTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }

        public DataTemplate Image1TextTemplate { get; set; }
        public DataTemplate Image2TextTemplate { get; set; }
        public DataTemplate Image3TextTemplate { get; set; }
        public DataTemplate Image4TextTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var model = item as TweetItemViewModel;

            if (model == null)
                return TextTemplate;

            if (model.Media == null || model.Media.Any() == false)
                return TextTemplate;

            // For example, a Media count of 3 returns Image3TextTemplate. A count of 5 falls to
            // default and is shown as text only.
            switch (model.Media.Count)
            {
                case 1:
                    return Image1TextTemplate;
                case 2:
                    return Image2TextTemplate;
                case 3:
                    return Image3TextTemplate;
                case 4:
                    return Image4TextTemplate;
                default:
                    return TextTemplate;
            }
        }
    }
}
