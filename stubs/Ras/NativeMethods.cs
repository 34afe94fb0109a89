// Stand-in for rasapi32 (the Remote Access Service API) and the IKEv2 dial it runs: keeps the
// phonebook entries per phonebook file and the dialled connections in memory, answers the entry,
// connection, status and statistics queries from them, reports dial progress through the
// RasDialFunc2 callback and signals RasConnectionNotification events when a connection goes down.
// A dialled connection's device is the interface of this machine named after the entry (RAS names
// the adapter it brings up so); its statistics count the bytes that device moved since connecting.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Delegates;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Enums;
using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop;

/// <summary>
/// Keeps phonebook entries and connections only in this process's memory, behind one lock, so
/// nothing set here is written to a phonebook file or outlives the process, unlike rasapi32;
/// RasDial returns at once and a thread-pool task moves the connection through the dial states,
/// reporting each one to the callback.
/// </summary>
internal static class NativeMethods
{
    internal const int SUCCESS = 0;
    internal const int ERROR_INVALID_HANDLE = 6;
    internal const int ERROR_INVALID_PARAMETER = 87;
    internal const int ERROR_BUFFER_TOO_SMALL = 603;
    internal const int ERROR_CANNOT_FIND_PHONEBOOK_ENTRY = 623;
    internal const int ERROR_DEVICE_DOES_NOT_EXIST = 657;
    internal const int ERROR_NO_CONNECTION = 668;
    internal const int ERROR_AUTHENTICATION_FAILURE = 691;
    internal const int ERROR_SERVER_NOT_RESPONDING = 868;

    private static readonly Dictionary<int, string> errorStrings = new()
    {
        [ERROR_INVALID_HANDLE] = "The handle is invalid.",
        [ERROR_BUFFER_TOO_SMALL] = "The buffer is too small.",
        [ERROR_CANNOT_FIND_PHONEBOOK_ENTRY] = "The system could not find the phone book entry for this connection.",
        [ERROR_DEVICE_DOES_NOT_EXIST] = "The device does not exist.",
        [ERROR_NO_CONNECTION] = "The connection was terminated.",
        [ERROR_AUTHENTICATION_FAILURE] = "The remote connection was denied because the user name and password combination you provided is not recognized.",
        [ERROR_SERVER_NOT_RESPONDING] = "The remote connection was not made because the name of the remote access server did not resolve.",
    };

    private sealed class RasConnection
    {
        internal RASCONN Info;
        internal RasDialState State;
        internal IPAddress Local = IPAddress.Any;
        internal IPAddress Remote = IPAddress.Any;
        internal DateTime ConnectedAt;
        internal NetworkInterface? Device;
        internal long ReceivedAtStart;
        internal long SentAtStart;
        internal readonly List<(SafeWaitHandle handle, RASCN flags)> Notifications = new();
    }

    private static readonly object sync = new();
    private static readonly Dictionary<string, Dictionary<string, RASENTRY>> phoneBooks = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<IntPtr, RasConnection> connections = new();
    private static long lastHandle;

    internal static int RasSetEntryProperties(string phoneBook, string entryName, IntPtr entry, int entrySize, IntPtr deviceInfo, int deviceInfoSize)
    {
        if (entrySize < Marshal.SizeOf<RASENTRY>() || string.IsNullOrEmpty(entryName))
            return ERROR_INVALID_PARAMETER;
        var rasEntry = Marshal.PtrToStructure<RASENTRY>(entry);
        lock (sync)
        {
            var book = PhoneBook(phoneBook);
            rasEntry.id = book.TryGetValue(entryName, out var existing) ? existing.id : Guid.NewGuid();
            book[entryName] = rasEntry;
        }
        return SUCCESS;
    }

    internal static int RasGetEntryProperties(string phoneBook, string entryName, IntPtr entry, ref IntPtr entrySize, IntPtr deviceInfo, IntPtr deviceInfoSize)
    {
        RASENTRY rasEntry;
        lock (sync)
        {
            if (!PhoneBook(phoneBook).TryGetValue(entryName, out rasEntry))
                return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
        }
        var size = Marshal.SizeOf<RASENTRY>();
        if (entrySize.ToInt32() < size)
        {
            entrySize = new IntPtr(size);
            return ERROR_BUFFER_TOO_SMALL;
        }
        rasEntry.size = size;
        Marshal.StructureToPtr(rasEntry, entry, true);
        return SUCCESS;
    }

    internal static int RasDeleteEntry(string phoneBook, string entryName)
    {
        lock (sync) return PhoneBook(phoneBook).Remove(entryName) ? SUCCESS : ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
    }

    internal static int RasEnumEntries(IntPtr reserved, string phoneBook, IntPtr entryNames, ref IntPtr bufferSize, ref IntPtr entryCount)
    {
        List<string> names;
        lock (sync) names = PhoneBook(phoneBook).Keys.ToList();
        return WriteArray(names.Select(name => new RASENTRYNAME { size = Marshal.SizeOf<RASENTRYNAME>(), name = name, phoneBookPath = phoneBook }).ToList(), entryNames, ref bufferSize, ref entryCount);
    }

    internal static int RasEnumConnections(IntPtr rasConnections, ref IntPtr bufferSize, ref IntPtr connectionCount)
    {
        List<RASCONN> active;
        lock (sync) active = connections.Values.Where(c => c.State == RasDialState.Connected).Select(c => c.Info).ToList();
        return WriteArray(active, rasConnections, ref bufferSize, ref connectionCount);
    }

    internal static int RasDial(IntPtr extensions, string phoneBook, IntPtr parameters, int notifierType, RasDialFunc2 callback, out RasConnectionHandle handle)
    {
        handle = null!;
        var dialParameters = Marshal.PtrToStructure<RASDIALPARAMS>(parameters);
        RASENTRY entry;
        RasConnection connection;
        lock (sync)
        {
            if (!PhoneBook(phoneBook).TryGetValue(dialParameters.entryName, out entry))
                return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
            connection = new RasConnection
            {
                State = RasDialState.OpenPort,
                Info = new RASCONN
                {
                    size = Marshal.SizeOf<RASCONN>(), handle = new IntPtr(++lastHandle), entryName = dialParameters.entryName,
                    deviceType = entry.deviceType, deviceName = entry.deviceName, phoneBook = phoneBook, entryId = entry.id, correlationId = Guid.NewGuid(),
                },
            };
            connections[connection.Info.handle] = connection;
        }
        handle = new RasConnectionHandle(connection.Info.handle);
        Task.Run(() => Dial(connection, entry, dialParameters, callback));
        return SUCCESS;
    }

    private static void Dial(RasConnection connection, RASENTRY entry, RASDIALPARAMS parameters, RasDialFunc2 callback)
    {
        bool Report(RasDialState state, int error = SUCCESS)
        {
            lock (sync)
            {
                if (!connections.ContainsKey(connection.Info.handle))
                    return false;
                connection.State = state;
            }
            return callback(parameters.callbackId, 0, connection.Info.handle, 0, state, error, 0) && error == SUCCESS;
        }

        if (!Report(RasDialState.OpenPort) || !Report(RasDialState.PortOpened) || !Report(RasDialState.ConnectDevice))
            return;
        try
        {
            var host = Uri.TryCreate(entry.phoneNumber, UriKind.Absolute, out var uri) ? uri.Host : entry.phoneNumber;
            connection.Remote = IPAddress.TryParse(host, out var address) ? address : Dns.GetHostAddresses(host).First();
            using var socket = new Socket(connection.Remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(connection.Remote, 500);
            connection.Local = ((IPEndPoint)socket.LocalEndPoint!).Address;
        }
        catch (Exception)
        {
            Report(RasDialState.ConnectDevice, ERROR_SERVER_NOT_RESPONDING);
            return;
        }
        connection.Device = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.Name == parameters.entryName);
        if (connection.Device == null)
        {
            Report(RasDialState.ConnectDevice, ERROR_DEVICE_DOES_NOT_EXIST);
            return;
        }
        if (!Report(RasDialState.DeviceConnected) || !Report(RasDialState.AllDevicesConnected) || !Report(RasDialState.Authenticate))
            return;
        // Authentication here only checks that a user name and a password were given. rasapi32 has
        // the server check the credentials, so wrong ones still connect in this stub.
        if (string.IsNullOrEmpty(parameters.userName) || string.IsNullOrEmpty(parameters.password))
        {
            Report(RasDialState.Authenticate, ERROR_AUTHENTICATION_FAILURE);
            return;
        }
        connection.ConnectedAt = DateTime.UtcNow;
        var atStart = connection.Device.GetIPStatistics();
        (connection.ReceivedAtStart, connection.SentAtStart) = (atStart.BytesReceived, atStart.BytesSent);
        if (Report(RasDialState.Authenticated))
            Report(RasDialState.Connected);
    }

    internal static int RasHangUp(ConnectionHandle handle)
    {
        RasConnection? connection;
        lock (sync)
        {
            if (!connections.Remove(handle.DangerousGetHandle(), out connection))
                return ERROR_INVALID_HANDLE;
        }
        connection.State = RasDialState.Disconnected;
        // RAS signals the events through the reference it holds, whether or not their owner has
        // closed its own handle since, then lets them go with the connection.
        foreach (var (waitHandle, flags) in connection.Notifications)
        {
            if (flags.HasFlag(RASCN.Disconnection))
                new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = waitHandle }.Set();
            waitHandle.DangerousRelease();
        }
        return SUCCESS;
    }

    internal static int RasGetConnectStatus(ConnectionHandle handle, IntPtr status)
    {
        RasConnection? connection;
        lock (sync)
        {
            if (!connections.TryGetValue(handle.DangerousGetHandle(), out connection))
                return ERROR_INVALID_HANDLE;
        }
        Marshal.StructureToPtr(new RASCONNSTATUS
        {
            size = Marshal.SizeOf<RASCONNSTATUS>(), connectionState = connection.State, deviceType = connection.Info.deviceType,
            deviceName = connection.Info.deviceName, localEndPoint = EndPoint(connection.Local), remoteEndPoint = EndPoint(connection.Remote),
        }, status, true);
        return SUCCESS;
    }

    internal static int RasGetConnectionStatistics(ConnectionHandle handle, IntPtr statistics)
    {
        RasConnection? connection;
        lock (sync)
        {
            if (!connections.TryGetValue(handle.DangerousGetHandle(), out connection) || connection.State != RasDialState.Connected)
                return ERROR_INVALID_HANDLE;
        }
        var traffic = connection.Device!.GetIPStatistics();
        Marshal.StructureToPtr(new RAS_STATS
        {
            size = Marshal.SizeOf<RAS_STATS>(), connectDuration = (uint)(DateTime.UtcNow - connection.ConnectedAt).TotalMilliseconds,
            bytesReceived = (uint)(traffic.BytesReceived - connection.ReceivedAtStart), bytesTransmitted = (uint)(traffic.BytesSent - connection.SentAtStart),
        }, statistics, true);
        return SUCCESS;
    }

    internal static int RasConnectionNotification(ConnectionHandle handle, SafeWaitHandle waitHandle, RASCN flags)
    {
        lock (sync)
        {
            if (!connections.TryGetValue(handle.DangerousGetHandle(), out var connection))
                return ERROR_INVALID_HANDLE;
            // RAS keeps its own reference to the event, as it duplicates the handle on Windows.
            var added = false;
            waitHandle.DangerousAddRef(ref added);
            connection.Notifications.Add((waitHandle, flags));
        }
        return SUCCESS;
    }

    internal static Win32Error RasGetErrorString(uint errorCode, char[] buffer, int bufferSize)
    {
        // Only the codes in errorStrings have text here; any other RAS error code gives
        // ERROR_INVALID_PARAMETER in this stub. rasapi32 gives text for RAS error codes in
        // general.
        if (!errorStrings.TryGetValue((int)errorCode, out var text) || text.Length + 1 > bufferSize)
            return Win32Error.ERROR_INVALID_PARAMETER;
        text.CopyTo(0, buffer, 0, text.Length);
        buffer[text.Length] = '\0';
        return Win32Error.ERROR_SUCCESS;
    }

    private static Dictionary<string, RASENTRY> PhoneBook(string? path)
    {
        // A null or empty path is a book of its own here, kept apart from every named file.
        // rasapi32 uses the default phonebook file for a null path, so naming that file there
        // reaches the same entries, but here it does not.
        path = string.IsNullOrEmpty(path) ? string.Empty : Path.GetFullPath(path);
        if (!phoneBooks.TryGetValue(path, out var book))
            phoneBooks[path] = book = new Dictionary<string, RASENTRY>(StringComparer.OrdinalIgnoreCase);
        return book;
    }

    private static RASTUNNELENDPOINT EndPoint(IPAddress address)
    {
        var bytes = new byte[16];
        address.GetAddressBytes().CopyTo(bytes, 0);
        return new RASTUNNELENDPOINT { type = address.AddressFamily == AddressFamily.InterNetworkV6 ? RASTUNNELENDPOINTTYPE.IPv6 : RASTUNNELENDPOINTTYPE.IPv4, addr = bytes };
    }

    /// <summary>
    /// Writes the structures (their size fields set) back to back; too small a buffer gets the size it needs.
    /// </summary>
    private static int WriteArray<T>(List<T> items, IntPtr buffer, ref IntPtr bufferSize, ref IntPtr count) where T : struct
    {
        var size = Marshal.SizeOf<T>();
        var needed = Math.Max(1, items.Count) * size;
        if (bufferSize.ToInt32() < needed)
        {
            bufferSize = new IntPtr(needed);
            return ERROR_BUFFER_TOO_SMALL;
        }
        for (var i = 0; i < items.Count; i++)
        {
            Marshal.StructureToPtr(items[i], buffer + i * size, false);
        }
        count = new IntPtr(items.Count);
        return SUCCESS;
    }
}
