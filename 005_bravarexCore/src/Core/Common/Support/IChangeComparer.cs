/*
 * Equality comparer that adds a separate state-change check and state hash code.
 */
using System.Collections.Generic;

namespace Core.Common.Support
{
    public interface IChangeComparer<T> : IEqualityComparer<T>
    {
        bool StateChanged(T x, T y);
        int GetStateHashCode(T obj);
    }
}
