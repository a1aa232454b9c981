/*
 * Adapts either a News or an Event into one read-only shape for the cell, copying its image,
 * title, last update time and excerpt at construction, so these properties never change
 * afterwards.
 */
using System;

using ReactiveUI;

using Lorvobex.ViewBaseModule;

using QuabeDex.Data.Models.Articles;

namespace QuabeDex.ViewCells
{
    public class NewsItemViewModel : ReactiveObject
    {
        public NewsItemViewModel(News news)
        {
            News = news;
            ImageUri = news.Image;
            Title = news.Title;
            Date = news.UpdatedAt;
            Content = news.Excerpt;
        }

        public NewsItemViewModel(Event @event)
        {
            Event = @event;
            ImageUri = @event.Image;
            Title = @event.Title;
            Date = @event.UpdatedAt;
            Content = @event.Excerpt;
        }

        /// <summary>
        /// Only one of Event and News is set, depending on which constructor ran; the other stays
        /// null.
        /// </summary>
        public Event Event { get; }

        public News News { get; }

        public Uri ImageUri { get; }

        public string Title { get; }

        public DateTimeOffset Date { get; }

        public string Content { get; }

    }

}
