// Written for the callers in 014 (no file held it): remembers a value (TakeSnapshot) and tells
// whether the value read now differs from it (IsChanged).
using System;

namespace Foundation.Common.Data
{
    public sealed class Snapshot
    {
        private readonly Func<object> read;
        private object taken;

        public Snapshot(Func<object> read)
        {
            this.read = read;
        }

        public bool IsChanged => !Equals(taken, read());

        public void TakeSnapshot() => taken = read();
    }
}
