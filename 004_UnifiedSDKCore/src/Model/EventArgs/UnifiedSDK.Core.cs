using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace UnifiedSDK.Core.Model.EventArgs
{
	public class TrafficChangedEventArgs:System.EventArgs
	{
		private readonly UnifiedSDK.Core.RPC.Events.TrafficChanged traffic;

		/// <summary>
		/// Traffic is not checked here. A null argument fails only when a property is first read.
		/// </summary>
		public TrafficChangedEventArgs(UnifiedSDK.Core.RPC.Events.TrafficChanged traffic)
		{
			this.traffic=traffic;
		}

		/// <summary>
		/// Each property reads straight from the wrapped event, so the values follow that object
		/// rather than a copy.
		/// </summary>
		public System.DateTime TimeStamp
		{
			get
			{
				return this.traffic.TimeStamp;
			}
		}

		public long Rx
		{
			get
			{
				return this.traffic.Rx;
			}
		}

		public long Tx
		{
			get
			{
				return this.traffic.Tx;
			}
		}
	}
}

namespace UnifiedSDK.Core.Model.Configuration
{
	/// <summary>
	/// Config carries both the result and its failure. ErrorCode is None unless it is set, and
	/// Value, Metadata and ErrorMessage may be null.
	/// </summary>
	[System.Serializable()]
	public class Config
	{
		public string Name
		{
			get;
			set;
		}

		public ConfigMetadata Metadata
		{
			get;
			set;
		}

		public string Value
		{
			get;
			set;
		}

		public ConfigErrorCode ErrorCode
		{
			get;
			set;
		}

		public string ErrorMessage
		{
			get;
			set;
		}

		public Config()
		{
		}
	}
}

namespace UnifiedSDK.Core.Model.Configuration
{
	[System.Serializable()]
	public class ConfigMetadata
	{
		public string Version
		{
			get;
			set;
		}

		/// <summary>
		/// IDs is null until it is set. No empty list is created.
		/// </summary>
		public System.Collections.Generic.List<string> IDs
		{
			get;
			set;
		}

		public ConfigMetadata()
		{
		}
	}
}

namespace UnifiedSDK.Core.Model.Configuration
{
	/// <summary>
	/// The request parameter used to get a config from the engine/service.
	/// </summary>
	[Serializable]
	public class ConfigRequestParameter:IComparable<ConfigRequestParameter>,IEquatable<ConfigRequestParameter>
	{
		/// <summary>
		/// Key and Value stay null until they are set.
		/// </summary>
		public ConfigRequestParameter()
		{
		}

		public ConfigRequestParameter(string key,string value)
		{
			this.Key=key;
			this.Value=value;
		}

		public string Key
		{
			get;
			set;
		}

		public string Value
		{
			get;
			set;
		}

		public static bool operator ==(ConfigRequestParameter left,ConfigRequestParameter right)
		{
			// The cast to object compares references. Using == here would call this operator again
			// and recurse without end.
			if((object)left==null)
			{
				return (object)right==null;
			}

			return left.Equals(right);
		}

		public static bool operator !=(ConfigRequestParameter left,ConfigRequestParameter right)
		{
			return !(left==right);
		}

		public static bool operator <(ConfigRequestParameter left,ConfigRequestParameter right)
		{
			// This == is the overloaded operator, so a null left is handled without a null
			// dereference. Null sorts before any instance, so null < null is false.
			if(left==null)
			{
				return right!=null;
			}

			return left.CompareTo(right)<0;
		}

		public static bool operator <=(ConfigRequestParameter left,ConfigRequestParameter right)
		{
			if(left==null)
			{
				// Null is the lowest value, so null <= x is always true.
				return true;
			}

			return left.CompareTo(right)<=0;
		}

		public static bool operator >(ConfigRequestParameter left,ConfigRequestParameter right)
		{
			if(left==null)
			{
				// Null is never greater than anything, null included.
				return false;
			}

			return left.CompareTo(right)>0;
		}

		public static bool operator >=(ConfigRequestParameter left,ConfigRequestParameter right)
		{
			if(left==null)
			{
				// A null left is >= only another null.
				return right==null;
			}

			return left.CompareTo(right)>=0;
		}

		public int CompareTo(ConfigRequestParameter other)
		{
			// Any instance compares greater than null. This matches the null handling in the
			// operators above.
			if(other == null)
			{
				return 1;
			}

			// Ordinal compares character codes and ignores culture, so the order is the same on
			// every machine. A null Key sorts before any non-null Key. Key decides the order and
			// Value only breaks ties.
			int result=String.Compare(this.Key,other.Key,StringComparison.Ordinal);
			if(result != 0)
			{
				return result;
			}

			return String.Compare(this.Value,other.Value,StringComparison.Ordinal);
		}

		public bool Equals(ConfigRequestParameter other)
		{
			if(other == null)
			{
				return false;
			}

			// Equality is ordinal like CompareTo, so Equals is true exactly when CompareTo returns
			// 0.
			return String.Equals(this.Key,other.Key,StringComparison.Ordinal) && String.Equals(this.Value,other.Value,StringComparison.Ordinal);
		}

		/// <summary>
		/// Key and Value are settable, so the hash changes when they do. Do not change an instance
		/// while it is a key in a dictionary or in a hash set.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				// For example, with a Key hash of 1 and a Value hash of 2: 17 * 23 + 1 = 392, then
				// 392 * 23 + 2 = 9018. Overflow wraps because of unchecked.
				int hash=17;
				hash=hash * 23 + (this.Key==null ? 0 : this.Key.GetHashCode());
				hash=hash * 23 + (this.Value==null ? 0 : this.Value.GetHashCode());

				return hash;
			}
		}

		public override bool Equals(object obj)
		{
			// Any argument that is not a ConfigRequestParameter becomes null, so the result is
			// false.
			return this.Equals(obj as ConfigRequestParameter);
		}

		public override string ToString()
		{
			// Null parts print as nothing, so Key "a" with a null Value gives "a=".
			return this.Key + "=" + this.Value;
		}
	}
}

namespace UnifiedSDK.Core.Model.Attributes
{
	/// <summary>
	/// This attribute has to be used on class properties to exclude it from this classes ToString implementation.
	/// Example:
	/// public class MyClass
	/// {
	///		[StringifyExcluded]
	///		public string IngnoreThisProperty { get; set; }
	/// }
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
    sealed class StringifyExcludedAttribute : Attribute
    {
        /// <summary>
        /// The internal constructor means the attribute can only be applied inside this assembly.
        /// </summary>
        internal StringifyExcludedAttribute()
        {
        }
    }
}

namespace UnifiedSDK.Core
{
	/// <summary>
	/// Provide access to our environment settings.
	/// </summary>
	public static class SDKEnvironment
	{
		/// <summary>
		/// The default command pipe name.
		/// </summary>
		public const string DefaultFixedCommandPipeName="UnifiedSDKVPNCommandPipe";
		/// <summary>
		/// The default event pipe name.
		/// </summary>
		public const string DefaultFixedEventPipeName="UnifiedSDKVPNEventPipe";
		/// <summary>
		/// The command pipe registry value name.
		/// </summary>
		public const string DynamicCommandPipeResitryValueName="CommandPipeName";
		/// <summary>
		/// The event pipe registry value name.
		/// </summary>
		public const string DynamicEventPipeResitryValueName="EventPipeName";
	}
}

namespace UnifiedSDK.Core.Model
{
	internal static class NativeMethods
	{
		[DllImport("kernel32.dll")]
		internal static extern bool CancelIo(SafePipeHandle handle);
	}
}

namespace UnifiedSDK.Core.Model.Configuration
{
	/// <summary>
	/// Error code to indicate error causes.
	/// </summary>
	public enum ConfigErrorCode
	{
		/// <summary>
		/// No error.
		/// </summary>
		None,
		/// <summary>
		/// Can not fine the config with the specified request parameters,
		/// </summary>
		NotFound,
		/// <summary>
		/// Config specific internal error. Please check the error message returned with the config for the actual cause.
		/// </summary>
		InternalError,
		/// <summary>
		/// No result returned from the service. Please check the error logs for the actual cause and attach the error log if you are filing a bug report.
		/// </summary>
		Unknown
	}
}

namespace UnifiedSDK.Core.Model.Enums
{
	/// <summary>
	/// Authentication methods that can be used for login by users
	/// </summary>
	public enum AuthenticationMethod
	{
		/// <summary>
		/// API based authentication, uses password and user name
		/// </summary>
		OAuth,
		/// <summary>
		/// Live
		/// </summary>
		Live,
		/// <summary>
		/// Google
		/// </summary>
		Google,
		/// <summary>
		/// Twitter
		/// </summary>
		Twitter,
		/// <summary>
		/// Facebook
		/// </summary>
		Facebook,
		/// <summary>
		/// Anonsym authentication method
		/// No credentials needed
		/// </summary>
		Anonymous,
		/// <summary>
		/// Firebase
		/// </summary>
		Firebase,
		/// <summary>
		/// GitHub
		/// </summary>
		GitHub,
		/// <summary>
		/// Aura
		/// </summary>
		Aura,
		/// <summary>
		/// Pango
		/// </summary>
		Pango
	}

	/// <summary>
	/// Error returned by the service through the event pipe as a protocol message. 
	/// </summary>
	public enum FireshieldErrorCode
	{
		/// <summary>
		/// Unknown error submitted from Fireshield. This error should stil allow the VPN to connect (i.e. fireshield is unable to work correctly)
		/// </summary>
		Unknown,
		/// <summary>
		/// The provided config file for fireshield was malformed, and cannot be used. This should still allow VPN to connect.
		/// </summary>
		MalformedConfig,
		/// <summary>
		/// Could not find the config file for the given protocol, should still allow VPN to connect
		/// </summary>
		NotFound,
		/// <summary>
		/// Fireshield is disabled on the backend, this should still allow VPN to connect.
		/// </summary>
		DisabledOnBackend
	}

	/// <summary>
	/// Specifies logger levels.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Logs that contain the most detailed messages. These messages may contain sensitive application data.
		/// </summary>
		Trace,
		/// <summary>
		/// Logs that are used for interactive investigation during development.
		/// </summary>
		Debug,
		/// <summary>
		/// Logs that track the general flow of the application.
		/// </summary>
		Information,
		/// <summary>
		/// Logs that highlight an abnormal or unexpected event in the application flow, but do not otherwise cause the application execution to stop.
		/// </summary>
		Warning,
		/// <summary>
		/// Logs that highlight when the current flow of execution is stopped due to a failure.
		/// </summary>
		Error,
		/// <summary>
		/// Logs that describe an unrecoverable application or system crash, or a catastrophic failure that requires immediate attention.
		/// </summary>
		Critical,
		/// <summary>
		/// None has the highest value, 6. A numeric level comparison that passes only levels at or
		/// above a threshold therefore lets nothing through when set to None.
		/// </summary>
		None
	}

	/// <summary>
	/// Message formats.
	/// </summary>
	public enum MessageFormat
	{
		/// <summary>
		/// XML Message format
		/// </summary>
		XML,
		/// <summary>
		/// JSON Message format
		/// </summary>
		JSON
	}

	/// <summary>
	/// The error type of the operational error event.
	/// </summary>
	public enum OperationalError
	{
		/// <summary>
		/// There is no error.
		/// </summary>
		None,
		/// <summary>
		/// Configuration error.
		/// </summary>
		Config=180,
		/// <summary>
		/// State error.
		/// </summary>
		Broken,
		/// <summary>
		/// Connection error.
		/// </summary>
		Connect,
		/// <summary>
		/// Internal party error.
		/// </summary>
		Internal,
		/// <summary>
		/// Unnumbered members count up from Config = 180, so ServerAuth is 184 and ErrorTunDevice
		/// is 187. Inserting a member above here shifts every later value.
		/// </summary>
		ServerAuth,
		CannotSend,
		TimeSkew,
		ErrorTunDevice,
		/// <summary>
		/// 188 and 189 are left unassigned. The Dcn values run from 190 to 197.
		/// </summary>
		DcnSrvSwitch=190,
		DcnBlockedBw,
		DcnBlockedAbuse,
		DcnBlockedMalware,
		DcnBlockedMisc,
		DcnReqByCliapp,
		DcnBlockedAuth,
		DcnSrvFull,
		/// <summary>
		/// State transition was invalid.
		/// </summary>
		InvalidState=4097,
		/// <summary>
		/// AccessDenied is 4098, and the two COM errors take 4099 and 4100.
		/// </summary>
		AccessDenied,
		/// <summary>
		/// Low level COM exception.
		/// </summary>
		ComException,
		/// <summary>
		/// Low level COM invalid cast exception.
		/// </summary>
		ComInvalidCastException,
		/// <summary>
		/// Could not start the VPN tunnel.
		/// </summary>
		StartVpnFailed=8192,
		/// <summary>
		/// Connection closed down before it was up.
		/// </summary>
		DisconnectedBeforeConnected,
		/// <summary>
		/// Connection timed out.
		/// </summary>
		ConnectionTimeout,
		/// <summary>
		/// Tunnel stopped after it was started.
		/// </summary>
		StoppedAfterStart = 8196,
		/// <summary>
		/// Tunnel exited normally without manager stopping it first.
		/// </summary>
		TunnelExited,
		/// <summary>
		/// The network interface configuration changed.
		/// </summary>
		PrimaryNetworkInterfaceChanged,
		/// <summary>
		/// Traffic leak.
		/// </summary>
		TrafficLeak,
		/// <summary>
		/// Tunnel broken.
		/// </summary>
		TunnelBroken,
		/// <summary>
		/// Tunnel process could not be started.
		/// </summary>
		TunnelProcessStartFailed,
		/// <summary>
		/// Counting from StoppedAfterStart = 8196, this is 8202, and
		/// ReconnectionCredentialsNotCached ends at 8210. Members added before 9000 must stay below
		/// it, or they would collide with the explicit PersonalBridge values.
		/// </summary>
		InvalidConfiguration,
		InvalidTunnelNetworkIndefaceIndex,
		StopVpnFailed,
		WfpSessionCreationFailed,
		ConnectionCanceled,
		InvalidFireshieldConfiguration,
		NoInternetConnection,
		PlatformNotSupported,
		ReconnectionCredentialsNotCached,
		/// <summary>
		/// Explicit numbers keep these values fixed whatever changes above them.
		/// </summary>
		PersonalBridgeUnknownError=9000,
		PersonalBridgeBadRequest=9001,
		PersonalBridgeForbidden=9002,
		PersonalBridgeInternalServerError=9003,
		PersonalBridgeNextHopUnavailable=9004,
		PersonalBridgeNotAnExitNode=9005,
		PersonalBridgeTooManyHops=9006,
		PersonalBridgeHopNotAllowed=9007,
		PersonalBridgeSessionNotFound=9008
	}

	/// <summary>
	/// Possible states of the VPN connection. Normally the VPN module can be in TunnelConnecting and TunnelIdle state only from outside. 
	/// </summary>
	public enum OperationalState
	{
		/// <summary>
		/// The VPN connection is idle, i.e. no external connection process is either in progress nor the internal process is running at the moment. This state is activated once any of the
		/// operation fails, or when the disconnect method is being called with the success result.
		/// </summary>
		TunnelIdle,
		/// <summary>
		/// The VPN connection is in connecting state. Either the external connection process has been requested or the tunnel is being activated from within the VPN module.
		/// </summary>
		TunnelConnecting,
		/// <summary>
		/// The VPN connection is in connected state. Either the tunnel is active from within the internal VPN module or the connection has been requested from a client.
		/// </summary>
		TunnelConnected,
		/// <summary>
		/// The VPN connection is in disconnecting state. Neither the internal execution process nor the external one are running at the moment. The client can connect to the VPN
		/// service again. From service point of view, this state is overriden all the time when the disconnect method is being executed.
		/// </summary>
		TunnelDisconnected
	}

	/// <summary>
	/// Lists the different protocols used when connecting to VPN
	/// </summary>
	public enum Protocol
	{
		/// <summary>
		/// If the value is not set
		/// </summary>
		Unknown,
		/// <summary>
		/// Hydra over TCP protocol
		/// </summary>
		HydraTcp,
		/// <summary>
		/// Hydra over UDP protocol
		/// </summary>
		Hydra,
		/// <summary>
		/// Default OpenVPN, as TCP or UDP
		/// </summary>
		OpenVpn,
		/// <summary>
		/// Use TCP as transport for OpenVPN
		/// </summary>
		OpenVpnTcp,
		/// <summary>
		/// Use UDP as transport for OpenVPN
		/// </summary>
		OpenVpnUdp,
		/// <summary>
		/// IPsec.
		/// </summary>
		IPsec,
		/// <summary>
		/// Wireguard.
		/// </summary>
		Wireguard
	}

	/// <summary>
	/// The result of the previous command. 
	/// </summary>
	public enum ResponseResult
	{
		/// <summary>
		/// Initial state.
		/// </summary>
		None,
		/// <summary>
		/// Normal return value.
		/// </summary>
		Ok,
		/// <summary>
		/// No credential supplied.
		/// </summary>
		NotAuthorized,
		/// <summary>
		/// Too many devices.
		/// </summary>
		DevicesExceed,
		/// <summary>
		/// Server did not respond.
		/// </summary>
		NotResponding,
		/// <summary>
		/// Some other error.
		/// </summary>
		Error,
		/// <summary>
		/// The value follows Error = 5, so NotFound is 6. Every member below depends on its
		/// position, so add new ones at the end.
		/// </summary>
		NotFound,
		Invalid,
		Forbidden,
		ServerUnavailable,
		SessionsExceed,
		TrafficExceed,
		UnAuthorized,
		InternalServerError,
		Unlimited,
		InvalidPurchase,
		UserSuspended,
		BadRequest,
		OauthError,
		InvalidResponse,
		Timeout,
		ConnectionTimeout,
		RequestTimeout,
		TransportError,
		NoInternetConnection,
		TransportNotAuthorized,
		InvalidUri,
		ServiceNotInitialized,
		RequestLimitExceed,
		CarrierDisabled,
		AuthFailed,
		InvalidDeviceId,
		FeatureNotFound,
		UnsupportedVersion,
		SessionTrafficExceed,
		SessionNotFound,
		ServerNotAnswering,
		TooManyRequests
	}

	/// <summary>
	/// Fireshield rule action.
	/// </summary>
	public enum RuleAction
	{
		/// <summary>
		/// Do nothing.
		/// </summary>
		Nothing,
		/// <summary>
		/// Block the traffic.
		/// </summary>
		Block,
		/// <summary>
		/// Allow the traffic.
		/// </summary>
		Permit
	}

	/// <summary>
	/// The type of the error.
	/// </summary>
	public enum ServiceError
	{
		/// <summary>
		/// There is no error.
		/// </summary>
		None,
		/// <summary>
		/// There is some error the developers don't know how we deal with.
		/// </summary>
		UnknownProblem,
		/// <summary>
		/// The client could not connect to the service.
		/// </summary>
		ServiceCannotBeStarted,
		/// <summary>
		/// Internal error between client and service.
		/// </summary>
		ServiceTcpClientNotConnected,
		/// <summary>
		/// The client received an internal error from the gui application trough the service layer.
		/// </summary>
		GuiApplicationError,
		/// <summary>
		/// The client received an internal error from the backend application trough the service layer.
		/// </summary>
		BackendApiException,
		/// <summary>
		/// The client is not logged in.
		/// </summary>
		NotAuthorized,
		/// <summary>
		/// OptimalLocationDisabled is 7. Reordering would change the values of the members after
		/// it.
		/// </summary>
		OptimalLocationDisabled,
		/// <summary>
		/// The client tried to connect when the previous connection is not finished yet.
		/// </summary>
		PreviousConnectionNotFinished,
		/// <summary>
		/// The client tried to connect when it is already connected.
		/// </summary>
		AlreadyConnected,
		/// <summary>
		/// The client requested a command that is not implemented. 
		/// </summary>
		NotSupported,
		/// <summary>
		/// This error never came through the pipe, originated by the cliapplib.
		/// </summary>
		ServiceNotInitialized,
		/// <summary>
		/// The resource the client wants to send a command to are not accepting commands, either busy or not initiailized. 
		/// </summary>
		Timeout,
		/// <summary>
		/// The service did not manage to pass the request to the engine.
		/// </summary>
		BadRequest
	}

	/// <summary>
	/// Events that may appear on the VPN event pipe.
	/// </summary>
	[Flags]
	public enum ServiceEvents
	{
		/// <summary>
		/// A new single flag needs the next free power of two, currently 0x200. A value that is not
		/// a power of two would overlap existing flags.
		/// </summary>
		None=0,
		/// <summary>
		/// Default is 0x0F: StateChanged, ErrorOccurred, TrafficChanged and ProcessExited. A member
		/// may name members declared below it, so this order compiles.
		/// </summary>
		Default=StateChanged|ErrorOccurred|TrafficChanged|ProcessExited,
		/// <summary>
		/// HydraEvents is 0x1FF, which is Default plus the five flags from 0x10 to 0x100. Add any
		/// new Hydra flag here as well, or Hydra subscribers will not receive it.
		/// </summary>
		HydraEvents=Default|HydraProcessExiting|FireshieldErrorOccurred|FireshieldActionReceived|HydraSocketCreated|HydraSocketClosed,
		/// <summary>
		/// OpenVpnEvents has the same value as Default, so once stored the two cannot be told
		/// apart. Formatting the value may print either name.
		/// </summary>
		OpenVpnEvents=Default,
		StateChanged=0x01,
		ErrorOccurred=0x02,
		TrafficChanged=0x04,
		ProcessExited=0x08,
		HydraProcessExiting=0x10,
		FireshieldErrorOccurred=0x20,
		FireshieldActionReceived=0x40,
		HydraSocketCreated=0x80,
		HydraSocketClosed=0x100
	}

	/// <summary>
	/// Reason of connecting VPN.
	/// </summary>
	public enum VpnConnectionReason
	{
		/// <summary>
		/// The values run from 0 to 9 in the listed order. The Manual reasons take 0 to 3 and the
		/// Automatic reasons take 4 to 9.
		/// </summary>
		ManualUI,
		ManualSystem,
		ManualTray,
		ManualOther,
		AutomaticApplicationRun,
		AutomaticReconnect,
		AutomaticError,
		AutomaticSleep,
		AutomaticNetwork,
		AutomaticOther
	}
}

namespace UnifiedSDK.Core.RPC
{
	/// <summary>
	/// Marker interface for all message events, commands and results.
	/// </summary>
    public interface IItem
    {
		/// <summary>
		/// Assign a specific property value
		/// </summary>
		void Assign(string name, object value);
    }

	/// <summary>
	/// Returns the pipe name to use. This allows the name to be chosen when it is needed instead of
	/// being fixed.
	/// </summary>
	internal delegate string PipeNameProvider();

	/// <summary>
	/// Provides information about how the client and the service should look for the pipe names.
	/// </summary>
	public enum PipeNamingMode
	{
		/// <summary>
		/// The default pipe naming mode, uses fixed pipe names stored as constants in the <code>UnifiedSDK.Core.SDKEnvironment.cs</code> class.
		/// </summary>
		Fixed,
		/// <summary>
		/// If you plan to run multiple services on a given machine, this mode helps to use separate pipe names. 
		/// </summary>
		Dynamic
	}
}
