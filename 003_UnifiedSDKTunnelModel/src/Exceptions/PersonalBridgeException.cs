/*
 * TunnelException fixed to Protocol.Wireguard for personal bridge failures. The two-argument
 * constructor passes an empty connection log, so ConnectionLog is not null on that path.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Exceptions
{
    [Serializable]
    public class PersonalBridgeException : TunnelException
    {
        public PersonalBridgeException(OperationalError error, string message, string connectionLog, Exception innerException)
            : base(error, message, Protocol.Wireguard, connectionLog, innerException)
        {
        }

        public PersonalBridgeException(OperationalError error, string message)
            : this(error, message, string.Empty)
        {
        }

        public PersonalBridgeException(OperationalError error, string message, string connectionLog)
            : base(error, message, Protocol.Wireguard, connectionLog)
        {
        }
    }
}
