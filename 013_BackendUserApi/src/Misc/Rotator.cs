using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Backend.UserApi.Misc
{
    /// <summary>
    /// Walks a snapshot of a collection once, starting at a given index and wrapping around, e.g.
    /// [a, b, c] from index 1 gives b, c, a. Index is the position of Current in the collection.
    /// </summary>
    public sealed class Rotator<T> : IEnumerator<T>, IEnumerable<T>
    {
        private readonly T[] items;
        private readonly int startIndex;
        private int step = -1;

        public Rotator(IEnumerable<T> collection, int startIndex)
        {
            items = collection.ToArray();
            // A start index outside the snapshot (the list shrank meanwhile) starts from the first item.
            this.startIndex = startIndex >= 0 && startIndex < items.Length ? startIndex : 0;
        }

        public int Index => (startIndex + step) % items.Length;

        public T Current => items[Index];

        object IEnumerator.Current => Current;

        public T CurrentOrDefault() => step >= 0 && step < items.Length ? Current : default;

        public bool MoveNext()
        {
            if (step >= items.Length)
                return false;
            step++;
            return step < items.Length;
        }

        public void Reset() => step = -1;

        public void Dispose()
        {
        }

        public IEnumerator<T> GetEnumerator() => this;

        IEnumerator IEnumerable.GetEnumerator() => this;
    }
}
