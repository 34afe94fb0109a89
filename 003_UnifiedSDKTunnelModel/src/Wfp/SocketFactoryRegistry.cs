/*
 * Creates sockets from the registered override factory if there is one, otherwise from the
 * default. It records which factory made each socket. Destroying a socket looks up that record, so
 * the socket goes back to its creator even after the override is removed.
 */
using UnifiedSDK.Tunnel.Model.Common;
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace UnifiedSDK.Tunnel.Model.Wfp;

/// <summary>
/// Registry of socket factories responsible for maintaining the current override of socket factory as well as keeping track
/// of which socket was created by which factory.
/// </summary>
internal sealed class SocketFactoryRegistry : ISocketFactory
{
    private readonly ISocketFactory defaultSocketFactory;
    private readonly ConcurrentDictionary<Socket, ISocketFactory> createdSockets;

    private ISocketFactory? overridenSocketFactory;

    internal SocketFactoryRegistry()
    {
        defaultSocketFactory = new DefaultSocketFactory();
        createdSockets = new();
    }

    public IDisposable RegisterSocketFactoryOverride(ISocketFactory socketFactory)
    {
        if (overridenSocketFactory is not null)
        {
            // Registering a second override while one is set throws, so the first handle must be
            // disposed before registering another.
            throw new InvalidOperationException();
        }

        overridenSocketFactory = socketFactory;

        return Disposable.Create(() => overridenSocketFactory = null);
    }

    Socket ISocketFactory.CreateSocket()
    {
        var factoryToUseForCreation = overridenSocketFactory ?? defaultSocketFactory;
        var socket = factoryToUseForCreation.CreateSocket();

        // TryAdd leaves an existing entry untouched, so a socket keeps the first factory recorded
        // for it.
        createdSockets.TryAdd(socket, factoryToUseForCreation);
        return socket;
    }

    void ISocketFactory.DestroySocket(Socket socket)
    {
        // A socket that was never recorded, or was already destroyed, is not found, and nothing
        // happens.
        if (createdSockets.TryRemove(socket, out var socketFactory))
        {
            socketFactory.DestroySocket(socket);
        }
    }
}
