/*
 * Wraps a Twitter record in a reactive view model by copying its fields once in the constructor.
 * Properties marked Reactive raise change notifications when set later; CreatedAt does not.
 */
using System;
using System.Collections.Generic;
using QuabeDex.Data.Models.Aggregator;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace QuabeDex.ViewCells
{
    public class TweetItemViewModel : ReactiveObject
    {
        [Reactive]
        public string Username { get; set; }

        [Reactive]
        public string FullName { get; set; }

        [Reactive]
        public ImageSource UserThumb { get; set; }

        [Reactive]
        public List<Media> Media { get; set; }

        [Reactive]
        public string Content { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

        public TweetItemViewModel(Twitter twitter)
        {
            Username = twitter.Username;
            FullName = twitter.FullName;
            // An absolute URI string loads the thumbnail from the web. Any other string goes
            // through Xamarin.Forms' implicit string-to-ImageSource conversion, which treats it as
            // a file path.
            if (Uri.TryCreate(twitter.UserThumb, UriKind.Absolute, out var uriSource))
            {
                UserThumb = ImageSource.FromUri(uriSource);
            }
            else
            {
                UserThumb = twitter.UserThumb;
            }

            Media = twitter.Media;
            Content = twitter.Content;
            this.CreatedAt = twitter.CreatedAt;
        }
    }
}
