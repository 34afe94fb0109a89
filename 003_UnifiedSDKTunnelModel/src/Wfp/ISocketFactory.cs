/*
 * Abstracts socket creation and destruction behind one pair of calls.
 */
using System.Net.Sockets;

namespace UnifiedSDK.Tunnel.Model.Wfp
{
    internal interface ISocketFactory
    {
        Socket CreateSocket();

        void DestroySocket(Socket socket);
    }
}
