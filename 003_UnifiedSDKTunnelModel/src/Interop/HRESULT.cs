using System;
using System.Runtime.InteropServices;

namespace UnifiedSDK.Tunnel.Model.Interop
{
    /// <summary>
    /// Wraps a COM HRESULT in a 4-byte struct with value equality; converts freely to and from int,
    /// like Win32Error.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct HRESULT : IEquatable<HRESULT>
    {
        internal static readonly HRESULT MK_S_MONIKERALREADYREGISTERED = new HRESULT(0x000401E7);
        internal static readonly HRESULT E_NOINTERFACE = new HRESULT(0x80004002);
        internal static readonly HRESULT E_INVALIDARG = new HRESULT(0x80070057);
        internal static readonly HRESULT RPC_E_DISCONNECTED = new HRESULT(0x80010108);
        internal static readonly HRESULT MK_E_UNAVAILABLE = new HRESULT(0x800401E3);

        [FieldOffset(0)]
        private readonly uint value;

        public HRESULT(uint value)
        {
            this.value = value;
        }

        public HRESULT(int value)
        {
            this.value = unchecked((uint)value);
        }

        /// <summary>
        /// The severity bit (31) marks a failure.
        /// </summary>
        internal bool Failed => (int)value < 0;

        internal bool Succeeded => !Failed;

        /// <summary>
        /// Builds an HRESULT from its parts: severity bit, 11-bit facility and 16-bit code.
        /// </summary>
        internal static HRESULT Make(bool severe, Tunnel.Hydra.Interop.Facility facility, int code)
        {
            return new HRESULT((severe ? 0x80000000u : 0u) | ((uint)facility << 16) | (uint)(code & 0xFFFF));
        }

        internal Exception GetException()
        {
            return Marshal.GetExceptionForHR(unchecked((int)value)) ?? new COMException(null, unchecked((int)value));
        }

        internal void ThrowIfFailed()
        {
            if (Failed)
            {
                throw GetException();
            }
        }

        public static implicit operator int(HRESULT hr) => unchecked((int)hr.value);

        public static implicit operator HRESULT(int value) => new HRESULT(value);

        public static bool operator ==(HRESULT left, HRESULT right) => left.value == right.value;

        public static bool operator !=(HRESULT left, HRESULT right) => !(left == right);

        public override bool Equals(object? obj) => obj is HRESULT other && Equals(other);

        public bool Equals(HRESULT other) => value == other.value;

        public override int GetHashCode() => unchecked((int)value);

        public override string ToString() => "0x" + value.ToString("X8");
    }
}

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Interop
{
    /// <summary>
    /// The facility field of an HRESULT.
    /// </summary>
    internal enum Facility
    {
        Win32 = 7
    }
}
