/*
 * Serves a fixed set of three news items through the news service contract without any network
 * access. GetNews fills a keyed cache that consumers observe through News. CanLoadMore is false,
 * so paging never continues.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using QuabeDex.Data.Models.Articles;

namespace QuabeDex.Services.Articles
{
    public class DummyNewsService : INewsService, IDisposable
    {
        /// <summary>
        /// Exposes the cache read-only; subscribers see changes, but only GetNews writes to it.
        /// </summary>
        public IObservableCache<News, long> News => _InternalSourceCache;
        private readonly SourceCache<News, long> _InternalSourceCache;

        public bool CanLoadMore => false;

        public DummyNewsService()
        {
            // Items are keyed by Id, so adding an item whose Id is already present replaces it.
            _InternalSourceCache = new SourceCache<News, long>(news => news.Id);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Ignores page and perPage. Repeated calls re-add the same Ids 1 to 3, which update in
        /// place rather than duplicate.
        /// </summary>
        public IObservable<Unit> GetNews(int page = 1, int? perPage = null)
        {
            var news = new[]
            {
                new News
                {
                    Id = 1, Title = "INFORMASI HARGA OPERASI KATARAK",
                    Description = "Apa itu Dry Eye Syndrom? Setiap bla bla bla",
                    Image = new Uri("https://api.clinic.example/public/dist/img/banner/ID_41eb1904b7751246093639a00bf0c014.jpg"),
                },
                new News
                {
                    Id = 2, Title = "INFORMASI HARGA OPERASI KATARAK",
                    Description = "Apa itu Dry Eye Syndrom? Setiap bla bla bla",
                    Image = new Uri("https://api.clinic.example/public/dist/img/banner/ID_41eb1904b7751246093639a00bf0c014.jpg"),
                },
                new News
                {
                    Id = 3, Title = "INFORMASI HARGA OPERASI KATARAK",
                    Description = "Apa itu Dry Eye Syndrom? Setiap bla bla bla",
                    Image = new Uri("https://api.clinic.example/public/dist/img/banner/ID_41eb1904b7751246093639a00bf0c014.jpg"),
                },
            };

            _InternalSourceCache.Edit(obj => obj.AddOrUpdate(news));
            // Emits one Unit and completes at once, after the cache edit has already run.
            return Observable.Return(Unit.Default);
        }
    }
}
