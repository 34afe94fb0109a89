/*
 * Makes the internal gate-opening call public, releasing every BaseOperation waiting in
 * ExecuteAsync and letting later ones run without waiting.
 */
namespace Foundation.Installer.Common.OperationQueue
{
    using System.Threading.Tasks;

    public static class OperationExtensions
    {
        #region Methods

        public static async Task AllowOperations()
        {
            await BaseOperation.AllowOperations().ConfigureAwait(false);
        }

        #endregion
    }
}
