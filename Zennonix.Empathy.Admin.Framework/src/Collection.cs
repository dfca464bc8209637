/*
 * Replaces the first item that matches a predicate and reports whether one was found; it returns
 * false for an empty collection or when nothing matches.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Collections.Generic;

    public static class Collection
    {
        public static bool Replace<T>(ICollection<T> collection, Predicate<T> match, T newItem)
        {
            var index = 0;
            foreach (var item in collection)
            {
                if (match(item))
                {
                    var list = collection as IList<T>;
                    if (list != null)
                    {
                        list[index] = newItem;
                    }
                    else
                    {
                        // Without an index, Remove and Add are used, so the item's position isn't
                        // kept. Returning right after the change means the enumerator never moves
                        // on over the changed collection.
                        collection.Remove(item);
                        collection.Add(newItem);
                    }

                    return true;
                }

                index++;
            }

            return false;
        }
    }
}
