/*
 * An asynchronous operation given a completion callback and a state value passed to it.
 */
namespace Foundation.Installer.Common.OperationQueue
{
    using System;
    using System.Threading.Tasks;
    using Foundation.Annotations;

    public interface IOperation
    {
        #region Methods

        Task ExecuteAsync<TState>([NotNull] Func<TState, Task> onComplete, TState state);

        #endregion
    }
}
