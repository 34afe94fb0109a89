// Written for the callers in 014 (no file held it): an IDisposable that runs an action once.
using System;
using System.Threading;

namespace Foundation.Common
{
    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        private sealed class ActionDisposable : IDisposable
        {
            private Action dispose;

            public ActionDisposable(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose() => Interlocked.Exchange(ref dispose, null)?.Invoke();
        }
    }
}
