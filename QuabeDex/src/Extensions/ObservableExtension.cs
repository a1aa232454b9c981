/*
 * Merges a page of server results into a DynamicData SourceCache. Page 1 is treated as the
 * complete fresh list and diffed against the cache. Later pages are only added or updated, so the
 * earlier pages stay. The methods differ in which fields decide that an item with the same key has
 * changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DynamicData;
using QuabeDex.Data.Models;
using QuabeDex.Data.Models.Loyalties;

namespace QuabeDex.Extensions
{
    public static class ObservableExtension
    {
        public static void UpdateSourceCache<TObject, TKey>(this SourceCache<TObject, TKey> oldCache, IEnumerable<TObject> newData, int page = 1)
            where TObject : BaseModel
        {
            // EditDiff removes cached items whose key is missing from newData, adds new keys, and
            // updates a matching key only when the comparer says the items differ. For example, a
            // cache of {1,2,3} with page 1 {2,4} becomes {2,4}, and then page 2 {5} makes it
            // {2,4,5}.
            if (page == 1)
            {
                oldCache.EditDiff(newData, (arg1, arg2) => arg1.Id == arg2.Id);
            }
            else
            {
                // Every page other than 1, including 0 or a negative number, lands here. Nothing
                // is removed, so items from earlier pages stay until the next page 1 load.
                oldCache.Edit(innerCache =>
                {
                    innerCache.AddOrUpdate(newData);
                });
            }
        }

        public static void UpdateSourceCacheUsingUpdatedAt<TObject, TKey>(this SourceCache<TObject, TKey> oldCache, IEnumerable<TObject> newData, int page = 1)
            where TObject : BaseModelWithCreatedDate
        {
            if (page == 1)
            {
                oldCache.EditDiff(newData, (arg1, arg2) => arg1.Id == arg2.Id && arg1.UpdatedAt == arg2.UpdatedAt);
            }
            else
            {
                oldCache.Edit(innerCache =>
                {
                    innerCache.AddOrUpdate(newData);
                });
            }
        }

        public static void UpdateSourceCacheUsingUpdatedAtAndReadStatus<TObject, TKey>(this SourceCache<TObject, TKey> oldCache, IEnumerable<TObject> newData, int page = 1)
            where TObject : BaseModelWithReadStatus
        {
            if (page == 1)
            {
                oldCache.EditDiff(newData, (arg1, arg2) => arg1.Id == arg2.Id && arg1.UpdatedAt == arg2.UpdatedAt && arg1.IsRead == arg2.IsRead);
            }
            else
            {
                oldCache.Edit(innerCache =>
                {
                    innerCache.AddOrUpdate(newData);
                });
            }
        }

        public static void UpdateSourceCacheUsingUpdatedAtAndLoyaltyType<TObject, TKey>(this SourceCache<TObject, TKey> oldCache, IEnumerable<TObject> newData, int page = 1, bool firstPageAddIfNotExist = false)
            where TObject : LoyaltyItem
        {
            if (page == 1)
            {
                // Loyalty items are matched on Uuid, UpdatedAt and Type, not on Id.
                oldCache.EditDiff(newData, (arg1, arg2) => arg1.Uuid == arg2.Uuid && arg1.UpdatedAt == arg2.UpdatedAt && arg1.Type == arg2.Type);
                if (firstPageAddIfNotExist)
                {
                    // Except compares by the items' default equality against the cache contents
                    // after the diff. Whatever it returns is added or updated once more.
                    var notExistedItems = newData.Except(oldCache.Items);
                    if (notExistedItems.Any())
                    {
                        oldCache.AddOrUpdate(notExistedItems);
                    }
                }
            }
            else
            {
                oldCache.Edit(innerCache =>
                {
                    innerCache.AddOrUpdate(newData);
                });
            }
        }
    }
}
