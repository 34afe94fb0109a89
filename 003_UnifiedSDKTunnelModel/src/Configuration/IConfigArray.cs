using System.Collections.Generic;

namespace UnifiedSDK.Tunnel.Model
{
    /// <summary>
    /// A list view over a JSON array, as both ConfigArray&lt;T&gt; (remote configuration and Hydra configuration) give it.
    /// </summary>
    public interface IConfigArray<T> : IEnumerable<T>
    {
        int Count { get; }

        bool IsReadOnly { get; }

        T this[int index] { get; set; }

        void Add(T item);

        void Clear();

        void CopyTo(T[] array, int arrayIndex);

        void Insert(int index, T item);

        void RemoveAt(int index);
    }
}
