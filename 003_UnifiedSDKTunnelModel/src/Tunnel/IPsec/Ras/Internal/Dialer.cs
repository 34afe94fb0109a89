/*
 * Starts asynchronous RAS dials and reports their progress as events. StartDial hands RasDial a
 * callback and records the returned handle under a lock. The callback raises StateChanged for each
 * step and calls OnCompleted on error or success. OnCompleted clears the tracked handle when it
 * matches and raises DialCompleted on a thread pool thread. CancelDial, CancelDialWith and Dispose
 * hang up the tracked handle through Connection.HangUp.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Delegates;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
    internal sealed class Dialer : IDialer
    {
        private readonly object currentConnectionLock;
        /// <summary>
        /// Kept in a field so the delegate stays reachable while RAS calls back through it after
        /// StartDial has returned.
        /// </summary>
        private readonly RasDialFunc2 rasDialCallback;
        private ConnectionHandle currentConnectionHandle;

        public Dialer()
        {
            currentConnectionLock = new object();
            rasDialCallback = RasDialCallback;
        }

        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        public event EventHandler<System.IO.ErrorEventArgs> Error;

        public event ValueEventHandler<RasDialState> StateChanged;

        /// <summary>
        /// Returns once RasDial has accepted the request; the outcome arrives later through
        /// RasDialCallback. If RasDial fails, this throws a RasException after hanging up any
        /// handle it returned.
        /// </summary>
        public ConnectionHandle StartDial(IEntry entry, NetworkCredential credential)
        {
            var parameters = CreateDialParameters(entry.ProfileName, credential);
            var extensions = new RASDIALEXTENSIONS();

            lock (currentConnectionLock)
            {
                // Recording the handle under the lock lets a later OnCompleted, CancelDial or
                // Dispose see it.
                currentConnectionHandle = Dial(entry.PhoneBookPath, parameters, extensions, rasDialCallback);
                return currentConnectionHandle;
            }
        }

        public void CancelDial()
        {
            lock (currentConnectionLock)
            {
                // Blocks while the hang-up polls, for at least about one second when a dial is
                // tracked. DialCompleted is then raised with no error and Connected false; if
                // nothing is tracked, OnCompleted returns without raising anything.
                Abort(currentConnectionHandle);
                OnCompleted(currentConnectionHandle, null, false, false, default);
            }
        }

        public void CancelDialWith(CancellationToken cancellationToken)
        {
            lock (currentConnectionLock)
            {
                Abort(currentConnectionHandle);
                // Differs from CancelDial only in the token, whose IsCancellationRequested becomes
                // the Cancelled flag of the event.
                OnCompleted(currentConnectionHandle, null, false, false, cancellationToken);
            }
        }

        public void Dispose()
        {
            lock (currentConnectionLock)
            {
                Abort(currentConnectionHandle);
                currentConnectionHandle?.Dispose();
            }
        }

        private static ConnectionHandle Dial(string phoneBookPath, RASDIALPARAMS parameters, RASDIALEXTENSIONS extensions, RasDialFunc2 callback)
        {
            RasConnectionHandle connectionHandle = null;
            var extensionSize = Marshal.SizeOf(typeof(RASDIALEXTENSIONS));
            var extensionsPointer = Marshal.AllocHGlobal(extensionSize);

            try
            {
                // Both size fields must be filled before marshaling, because RAS reads them to
                // check the structure layouts.
                extensions.size = extensionSize;
                extensions.devSpecificInfo.size = Marshal.SizeOf(typeof(RASDEVSPECIFICINFO));
                Marshal.StructureToPtr(extensions, extensionsPointer, true);
                var size = Marshal.SizeOf(typeof(RASDIALPARAMS));
                var paramPtr = Marshal.AllocHGlobal(size);

                try
                {
                    parameters.size = size;
                    Marshal.StructureToPtr(parameters, paramPtr, true);
                    // Notifier type 2 tells RAS that the callback is a RasDialFunc2 delegate.
                    RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasDial(extensionsPointer, phoneBookPath, paramPtr, 2, callback, out connectionHandle));
                    return connectionHandle;
                }
                catch
                {
                    // RasDial may hand back a handle even when it fails; that handle is hung up
                    // before rethrowing, and Abort does nothing when it is null.
                    Abort(connectionHandle);
                    throw;
                }
                finally
                {
                    Marshal.FreeHGlobal(paramPtr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(extensionsPointer);
            }
        }

        private static void Abort(ConnectionHandle handle)
        {
            if (handle != null)
            {
                Connection.HangUp(handle).GetAwaiter().GetResult();
            }
        }

        private static RASDIALPARAMS CreateDialParameters(string entryName, NetworkCredential credential)
        {
            return new RASDIALPARAMS
            {
                entryName = entryName,
                userName = credential.UserName,
                password = credential.Password,
                domain = credential.Domain
            };
        }

        private bool RasDialCallback(IntPtr callbackId, int subEntryId, IntPtr dangerousHandle, int message, RasDialState state, int errorCode, int extendedErrorCode)
        {
            // RAS passes a raw handle, so each call builds a new wrapper. handedOff records
            // whether OnCompleted took it; if not, the finally block disposes it.
            var handle = new RasConnectionHandle(dangerousHandle);
            var handedOff = false;

            try
            {
                OnStateChanged(state);

                if (errorCode != 0)
                {
                    // After an error the connection is hung up and the failure is reported.
                    // Returning false asks RAS to stop calling back for this dial.
                    Abort(handle);
                    handedOff = true;
                    OnCompleted(handle, RasErrorHelper.CreateRasException(errorCode), false, false, default);
                    return false;
                }

                if (state == RasDialState.Connected)
                {
                    handedOff = true;
                    // Success is reported with Connected true, and the callback stays registered
                    // by returning true below.
                    OnCompleted(handle, null, false, true, default);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from StateChanged handlers or from hanging up are reported through
                // Error, and the callback still returns true.
                Error?.Invoke(this, new System.IO.ErrorEventArgs(ex));
            }
            finally
            {
                if (!handedOff)
                    handle.Dispose();
            }

            return true;
        }

        private void OnCompleted(ConnectionHandle handle, Exception error, bool timedOut, bool connected, CancellationToken token)
        {
            // A null handle means no dial is tracked, so no event is raised.
            if (handle == null)
                return;

            var eventArgs = new DialCompletedEventArgs(handle, error, timedOut, connected, null, token);

            ConnectionHandle completedHandle = null;
            lock (currentConnectionLock)
            {
                // Only the tracked handle of this same dial is cleared; a newer dial stays tracked.
                if (currentConnectionHandle != null && currentConnectionHandle.DangerousGetHandle() == handle.DangerousGetHandle())
                {
                    completedHandle = currentConnectionHandle;
                    currentConnectionHandle = null;
                }
            }

            // Handlers run on a thread pool thread, so DialCompleted may fire after the RAS
            // callback or the cancel call has already returned.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    DialCompleted?.Invoke(this, (DialCompletedEventArgs)state);
                }
                catch (Exception ex)
                {
                    Error?.Invoke(this, new System.IO.ErrorEventArgs(ex));
                }
                finally
                {
                    // Only the tracked handle is released; the callback's wrapper is left to the
                    // handlers, which may keep it for the connection.
                    completedHandle?.Dispose();
                }
            }, eventArgs);
        }

        private void OnStateChanged(RasDialState state)
        {
            StateChanged?.Invoke(this, new ValueEventArgs<RasDialState>(state));
        }
    }
}
