// Stand-in for Akavache's IBlobCache: a keyed store of objects, as the QuabeDex services call it.
using System;
using System.Reactive;

namespace Akavache
{
    /// <summary>
    /// A keyed store of objects. Each call does its work when it is made and hands back the result as
    /// an observable; a key that is not there gives KeyNotFoundException in the observable.
    /// </summary>
    public interface IBlobCache
    {
        IObservable<T> GetObject<T>(string key);

        IObservable<Unit> InsertObject<T>(string key, T value);

        IObservable<Unit> InvalidateAll();
    }
}
