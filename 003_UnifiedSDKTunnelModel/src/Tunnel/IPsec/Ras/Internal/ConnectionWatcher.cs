/*
 * Turns RAS connection notifications into .NET events. Each Register call pairs an AutoResetEvent,
 * which the thread pool waits on, with a RasConnectionNotification request, so RAS signals the
 * event and the pool runs the callback. Watch sets up two such registrations, and Dispose
 * unregisters and closes every one kept in the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal.RasBindings.Enums;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
	internal sealed partial class ConnectionWatcher : IConnectionWatcher
	{
		private readonly List<Registration> registrations;

		public ConnectionWatcher()
		{
			registrations = new List<Registration>();
		}

		public void Watch(ConnectionHandle connectionHandle)
		{
			// A handle value of -1 requests Connection notifications that are not tied to one
			// connection. The wrapper is disposed once the call returns, while the registration
			// stays in the list.
			using (var disconnectionHandle = new RasConnectionHandle(new System.IntPtr(-1)))
			{
				Register(disconnectionHandle,
						 RASCN.Connection,
						 OnConnectedCallback,
						 connectionHandle);
			}

			// The Disconnection notification is tied to the watched handle, which is also passed
			// to the callback as its state.
			Register(connectionHandle,
					 RASCN.Disconnection,
					 OnDisconnectedCallback,
					 connectionHandle);
		}

		private void OnDisconnectedCallback(object state, bool timedOut)
		{
			try
			{
				// Exceptions thrown by Disconnected handlers are reported through the Error event
				// instead of escaping onto the thread pool thread.
				Disconnected?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Error?.Invoke(
					this,
					new System.IO.ErrorEventArgs(ex));
			}
		}

		private void Register(ConnectionHandle connectionHandle,
							  RASCN eventType,
							  WaitOrTimerCallback callback,
							  object state)
		{
			var registration = new Registration(callback, state);
			var result =
				NativeMethods.RasConnectionNotification(
					connectionHandle,
					registration.SafeWaitHandle,
					eventType);

			// On failure the event is unregistered and closed before throwing, so only successful
			// registrations are kept.
			if (result != 0)
			{
				registration.Dispose();
				throw RasErrorHelper.CreateRasException(result);
			}

			registrations.Add(registration);
		}

		public event EventHandler<ConnectionEventArgs> Connected;
		public event EventHandler Disconnected;
		public event EventHandler<System.IO.ErrorEventArgs> Error;

		public void Dispose()
		{
			foreach (var registration in registrations)
			{
				registration.Dispose();
			}
		}

		private sealed class Registration : IDisposable
		{
			private readonly AutoResetEvent @event;
			private readonly RegisteredWaitHandle registeredWaitHandle;

			public Registration(WaitOrTimerCallback callback, object state)
			{
				@event = new AutoResetEvent(false);
				// A timeout of -1 means no timeout, and false for execute-once keeps the callback
				// armed for every signal until Unregister.
				registeredWaitHandle =
					ThreadPool.RegisterWaitForSingleObject(
						@event,
						callback,
						state,
						-1,
						false);
			}

			public SafeWaitHandle SafeWaitHandle => @event.SafeWaitHandle;

			public void Dispose()
			{
				registeredWaitHandle.Unregister(@event);
				@event.Dispose();
			}
		}
	}
}
