/*
 * A per-client inbound and outbound speed limit, plus the id of the control handler it is
 * registered under. Equality and hashing use only ClientId, so two limits for the same client are
 * equal whatever their speeds. Every conversion clamps negative or oversized values to
 * ulong.MaxValue, which IsUnlimited reads as no limit.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules
{
    internal sealed class SpeedLimit(int clientId, ulong inSpeed = 0, ulong outSpeed = 0, uint handlerId = 0) : IEquatable<SpeedLimit>
    {
        /// <summary>
        /// Values out of the ulong range become ulong.MaxValue, so -1 gives MaxValue. The decimal
        /// cast truncates, so 1500.7 gives 1500. The handler id stays 0.
        /// </summary>
        public SpeedLimit(int clientId, decimal inSpeed = 0, decimal outSpeed = 0) : this(clientId, inSpeed < 0 || inSpeed > ulong.MaxValue ? ulong.MaxValue : (ulong)inSpeed,
            outSpeed < 0 || outSpeed > ulong.MaxValue ? ulong.MaxValue : (ulong)outSpeed)
        {
        }

        public SpeedLimit(Core.Model.SpeedLimit other) : this(other.ClientId, other.In < 0 || other.In > ulong.MaxValue ? ulong.MaxValue : (ulong)other.In,
            other.Out < 0 || other.Out > ulong.MaxValue ? ulong.MaxValue : (ulong)other.Out)
        {
        }

        /// <summary>
        /// Created on first use with ClientId -2 and both speeds at MaxValue. Every caller gets the
        /// same instance, so setting In or Out on it affects them all.
        /// </summary>
        public static SpeedLimit Unlimited => unlimited ??= new SpeedLimit(-2, ulong.MaxValue, ulong.MaxValue);

        public ulong In { get; set; } = inSpeed;
        public ulong Out { get; set; } = outSpeed;
        public uint ControlHandlerId { get; set; } = handlerId;
        public int ClientId { get; private set; } = clientId;

        /// <summary>
        /// The handler id is 0 until something assigns one.
        /// </summary>
        public bool IsRegistered => ControlHandlerId != 0u;

        public bool IsUnlimited => In == ulong.MaxValue && Out == ulong.MaxValue;

        /// <summary>
        /// Throws InvalidCastException when ClientId differs. Speeds are clamped as in the
        /// constructors, and ControlHandlerId is left unchanged.
        /// </summary>
        public void Update(Core.Model.SpeedLimit other)
        {
            if (other.ClientId != ClientId)
                throw new InvalidCastException("Other speed limit has different ClientID");
            In = other.In < 0 || other.In > ulong.MaxValue ? ulong.MaxValue : (ulong)other.In;
            Out = other.Out < 0 || other.Out > ulong.MaxValue ? ulong.MaxValue : (ulong)other.Out;
        }

        /// <summary>
        /// Copies speeds only. The client id must match and the handler id is kept.
        /// </summary>
        public void Update(SpeedLimit other)
        {
            if (other.ClientId != ClientId)
                throw new InvalidCastException("Other speed limit has different ClientID");
            In = other.In;
            Out = other.Out;
        }

        /// <summary>
        /// Hashes ClientId alone, consistent with both Equals overloads.
        /// </summary>
        public override int GetHashCode() => ClientId.GetHashCode();

        public override bool Equals(object? obj)
        {
            var retVal = false;

            var item = obj as SpeedLimit;

            if (item is not null)
                retVal = ClientId == item.ClientId;

            return retVal;
        }

        /// <summary>
        /// A null argument makes the comparison against a null int?, which is false.
        /// </summary>
        public bool Equals(SpeedLimit? other) => ClientId == other?.ClientId;

        private static SpeedLimit? unlimited;
    }
}
