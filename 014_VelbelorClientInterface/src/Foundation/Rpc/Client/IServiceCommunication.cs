// Written for the callers in 014 (no file held it): the connection to the VPN service; Establish is
// raised each time it is (re)established.
using System;

namespace Foundation.Rpc.Client
{
    public interface IServiceCommunication
    {
        event EventHandler Establish;
    }
}
