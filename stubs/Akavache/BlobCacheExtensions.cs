// Stand-in for Akavache's GetAndFetchLatest extension: the cached value first, then the fetched one, stored.
using System;
using System.Reactive.Linq;

namespace Akavache
{
    public static class BlobCacheExtensions
    {
        /// <summary>
        /// Emits the value stored under the key, if there is one, then runs fetchFunc and emits each
        /// value it gives after writing it under the key. An error from fetchFunc, thrown or emitted,
        /// ends the stream after the cached value.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<IObservable<T>> fetchFunc)
        {
            return Observable.Defer(() => blobCache.GetObject<T>(key))
                             .Catch(Observable.Empty<T>())
                             .Concat(Observable.Defer(fetchFunc)
                                               .SelectMany(value => blobCache.InsertObject(key, value).Select(_ => value)));
        }
    }
}
