/*
 * Starts an asynchronous RAS dial for a phonebook entry with the given credentials, and reports
 * progress and outcome through events. StartDial builds the dial parameters, copies them and the
 * extensions into unmanaged memory, calls RasDial with a RasDialFunc2 callback, and stores the
 * returned handle under currentConnectionLock. The native callback raises StateChanged for each
 * state. On an error code it hangs up and reports failure, and on Connected it reports success.
 * Completion events are queued to the thread pool, and the stored handle is disposed and cleared
 * when it is the one being completed. CancelDial, CancelDialWith and Dispose hang up the stored
 * handle under the same lock.
 */
using System;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop
{
    internal sealed class RasDialer
    {
        private readonly Object currentConnectionLock;
        /// <summary>
        /// Kept in a field for the dialer's lifetime so the garbage collector cannot collect the
        /// delegate while native code may still invoke it.
        /// </summary>
        private readonly RasBindings.Delegates.RasDialFunc2 rasDialCallback;

        /// <summary>
        /// Handle of the latest dial, read and written only under currentConnectionLock; it is null
        /// before any dial and after its completion has cleared it.
        /// </summary>
        private ConnectionHandle currentConnectionHandle;

        public RasDialer()
        {
            currentConnectionLock = new Object();
            rasDialCallback = new RasBindings.Delegates.RasDialFunc2(RasDialCallback);
        }

        internal event EventHandler<DialCompletedEventArgs> DialCompleted;
        internal event EventHandler<ValueEventArgs<Exception>> Error;
        internal event EventHandler<RasDialStateEventArgs> StateChanged;

        /// <summary>
        /// Hangs up the stored dial, if any, and disposes its handle. Unlike the cancel methods, it
        /// raises no DialCompleted.
        /// </summary>
        public void Dispose()
        {
            lock (currentConnectionLock)
            {
                Abort(currentConnectionHandle);
                currentConnectionHandle?.Dispose();
            }
        }

        /// <summary>
        /// If RasDial fails, the exception reaches the caller before the assignment runs, so the
        /// stored handle is left unchanged.
        /// </summary>
        internal ConnectionHandle StartDial(Entry entry, NetworkCredential credential)
        {
            RasBindings.Structures.RASDIALPARAMS parameters = CreateDialParameters(entry.ProfileName, credential);

            lock (currentConnectionLock)
            {
                currentConnectionHandle = Dial(entry.PhoneBookPath, parameters, new RasBindings.Structures.RASDIALEXTENSIONS(), rasDialCallback);
                return currentConnectionHandle;
            }
        }

        /// <summary>
        /// Hangs up the current dial and raises DialCompleted as not connected, with no error and a
        /// default token. With no stored handle, both steps do nothing.
        /// </summary>
        internal void CancelDial()
        {
            lock (currentConnectionLock)
            {
                Abort(currentConnectionHandle);
                OnCompleted(currentConnectionHandle, null, false, false, new CancellationToken());
            }
        }

        /// <summary>
        /// Same as CancelDial, except that the caller's token is carried in the completion event
        /// arguments.
        /// </summary>
        internal void CancelDialWith(CancellationToken cancellationToken)
        {
            lock (currentConnectionLock)
            {
                Abort(currentConnectionHandle);
                OnCompleted(currentConnectionHandle, null, false, false, cancellationToken);
            }
        }

        #region Helpers

        /// <summary>
        /// Each structure's size field is set to its marshaled size before it is copied out. Each
        /// unmanaged block is freed in a finally, whether RasDial returns or throws.
        /// </summary>
        private static RasConnectionHandle Dial(string phoneBookPath, RasBindings.Structures.RASDIALPARAMS parameters, RasBindings.Structures.RASDIALEXTENSIONS extensions, RasBindings.Delegates.RasDialFunc2 callback)
        {
            RasConnectionHandle connectionHandle = null;

            int extensionsSize = Marshal.SizeOf<RasBindings.Structures.RASDIALEXTENSIONS>();
            IntPtr extensionsPtr = Marshal.AllocHGlobal(extensionsSize);

            try
            {
                extensions.size = extensionsSize;
                extensions.devSpecificInfo.size = Marshal.SizeOf<RasBindings.Structures.RASDEVSPECIFICINFO>();
                Marshal.StructureToPtr(extensions, extensionsPtr, true);

                int parametersSize = Marshal.SizeOf<RasBindings.Structures.RASDIALPARAMS>();
                IntPtr parametersPtr = Marshal.AllocHGlobal(parametersSize);

                try
                {
                    parameters.size = parametersSize;
                    Marshal.StructureToPtr(parameters, parametersPtr, true);
                    // The argument 2 selects the RasDialFunc2 callback form. A nonzero return code
                    // becomes a RasException through ThrowIfNotSuccess.
                    NativeMethods.RasDial(extensionsPtr, phoneBookPath, parametersPtr, 2, callback, out connectionHandle)
                        .ThrowIfNotSuccess();

                    return connectionHandle;
                }
                catch
                {
                    // If RasDial produced a handle before failing, that handle is hung up before
                    // the exception is rethrown. Abort skips a null handle.
                    Abort(connectionHandle);
                    throw;
                }
                finally
                {
                    Marshal.FreeHGlobal(parametersPtr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(extensionsPtr);
            }
        }

        /// <summary>
        /// Blocks the calling thread until the hang-up task finishes, and does nothing for null.
        /// </summary>
        private static void Abort(ConnectionHandle handle)
        {
            if (handle != null)
            {
                Connection.HangUp(handle).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The size field is left unset here; Dial fills it in just before marshaling.
        /// </summary>
        private static RasBindings.Structures.RASDIALPARAMS CreateDialParameters(string entryName, NetworkCredential credential)
        {
            return new RasBindings.Structures.RASDIALPARAMS
            {
                entryName = entryName,
                userName = credential.UserName,
                password = credential.Password,
                domain = credential.Domain,
            };
        }

        private Boolean RasDialCallback(IntPtr callbackId, Int32 subEntryId, IntPtr dangerousHandle, Int32 message, RasDialState state, Int32 errorCode, Int32 extendedErrorCode)
        {
            // Wraps the raw handle for this callback and disposes it in finally, unless it was
            // handed to the completion handlers, which run later on the thread pool.
            RasConnectionHandle connectionHandle = new RasConnectionHandle(dangerousHandle);
            Boolean handedToCompletion = false;

            try
            {
                OnStateChanged(state);

                // A nonzero error ends the dial: it hangs up, reports a RasException, and returns
                // false so RAS sends no further notifications.
                if (errorCode != 0)
                {
                    Abort(connectionHandle);
                    handedToCompletion = true;
                    OnCompleted(connectionHandle, RasErrorHelper.CreateRasException(errorCode), false, false, new CancellationToken());
                    return false;
                }

                // Any other state without an error just returns true so notifications continue.
                if (state == RasDialState.Connected)
                {
                    handedToCompletion = true;
                    OnCompleted(connectionHandle, null, false, true, new CancellationToken());
                }
            }
            catch (Exception error)
            {
                // Exceptions, including those from StateChanged subscribers, are raised through
                // Error instead of escaping into native code, and the callback then returns true.
                Error?.Invoke(this, new ValueEventArgs<Exception>(error));
            }
            finally
            {
                if (!handedToCompletion)
                {
                    connectionHandle.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// A null handle raises nothing, which makes cancelling with no active dial a no-op.
        /// </summary>
        private void OnCompleted(ConnectionHandle handle, Exception error, Boolean timedOut, Boolean connected, CancellationToken token)
        {
            if (handle == null)
            {
                return;
            }

            var e = new DialCompletedEventArgs(handle, error, timedOut, connected, null, token);
            // Handlers run on a pool thread, not on the RAS callback thread or inside the lock.
            // Their exceptions are routed to Error.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    DialCompleted?.Invoke(this, (DialCompletedEventArgs)state);
                }
                catch (Exception exception)
                {
                    Error?.Invoke(this, new ValueEventArgs<Exception>(exception));
                }
            }, e);

            // Only the stored handle of this same dial is cleared; a newer dial stays stored. The
            // lock is re-entrant, so calls from CancelDial do not deadlock.
            lock (currentConnectionLock)
            {
                if (currentConnectionHandle == handle)
                {
                    currentConnectionHandle.Dispose();
                    currentConnectionHandle = null;
                }
            }
        }

        /// <summary>
        /// Raised synchronously on the calling thread, which is the RAS callback thread when called
        /// from RasDialCallback.
        /// </summary>
        private void OnStateChanged(RasDialState state)
        {
            StateChanged?.Invoke(this, new RasDialStateEventArgs(state));
        }

        #endregion
    }
}
