using System;
using System.Runtime.InteropServices;
using System.Security;

namespace UnifiedSDK.Tunnel.Model.Interop
{
    /// <summary>
    /// Wraps a raw Win32 error code in a 4-byte struct with value equality; converts freely to and
    /// from int and explicitly to HRESULT.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct Win32Error : IEquatable<Win32Error>
    {
        internal static readonly Win32Error ERROR_SUCCESS = new Win32Error(0);
        internal static readonly Win32Error ERROR_INVALID_FUNCTION = new Win32Error(1);
        internal static readonly Win32Error ERROR_FILE_NOT_FOUND = new Win32Error(2);
        internal static readonly Win32Error ERROR_PATH_NOT_FOUND = new Win32Error(3);
        internal static readonly Win32Error ERROR_TOO_MANY_OPEN_FILES = new Win32Error(4);
        internal static readonly Win32Error ERROR_NOT_ENOUGH_MEMORY = new Win32Error(8);
        internal static readonly Win32Error ERROR_ACCESS_DENIED = new Win32Error(5);
        internal static readonly Win32Error ERROR_INVALID_HANDLE = new Win32Error(6);
        internal static readonly Win32Error ERROR_OUTOFMEMORY = new Win32Error(14);
        internal static readonly Win32Error ERROR_NO_MORE_FILES = new Win32Error(18);
        internal static readonly Win32Error ERROR_BAD_COMMAND = new Win32Error(22);
        internal static readonly Win32Error ERROR_SHARING_VIOLATION = new Win32Error(32);
        internal static readonly Win32Error ERROR_NOT_SUPPORTED = new Win32Error(50);
        internal static readonly Win32Error ERROR_INVALID_PARAMETER = new Win32Error(87);
        internal static readonly Win32Error ERROR_INSUFFICIENT_BUFFER = new Win32Error(122);
        internal static readonly Win32Error ERROR_NESTING_NOT_ALLOWED = new Win32Error(215);
        internal static readonly Win32Error ERROR_KEY_DELETED = new Win32Error(1018);
        internal static readonly Win32Error ERROR_SHUTDOWN_IN_PROGRESS = new Win32Error(1115);
        internal static readonly Win32Error ERROR_NOT_FOUND = new Win32Error(1168);
        internal static readonly Win32Error ERROR_NO_MATCH = new Win32Error(1169);
        internal static readonly Win32Error ERROR_BAD_DEVICE = new Win32Error(1200);
        internal static readonly Win32Error ERROR_CANCELLED = new Win32Error(1223);
        internal static readonly Win32Error ERROR_INVALID_WINDOW_HANDLE = new Win32Error(1400);
        internal static readonly Win32Error ERROR_TIMEOUT = new Win32Error(1460);
        internal static readonly Win32Error RPC_S_CALL_FAILED = new Win32Error(1726);
        internal static readonly Win32Error ERROR_INVALID_DATATYPE = new Win32Error(1804);
        internal static readonly Win32Error RPC_S_SERVER_UNAVAILABLE = new Win32Error(1722);
        internal static readonly Win32Error ERROR_INVALID_STATE = new Win32Error(5023);

        /// <summary>
        /// These two are written as casts from hex literals and go through the implicit int
        /// conversion; 0x426 is 1062 and 0x1392 is 5010.
        /// </summary>
        internal static readonly Win32Error ERROR_SERVICE_NOT_ACTIVE = (Win32Error)0x426;
        internal static readonly Win32Error ERROR_OBJECT_ALREADY_EXISTS = (Win32Error)0x1392;

        [FieldOffset(0)]
        private readonly int value;

        // Constructor

        public Win32Error(int errorCode)
        {
            this.value = errorCode;
        }

        /// <summary>
        /// The underlying error code.
        /// </summary>
        internal int Value => value;
        
        // Explicit conversions
        
        public static explicit operator HRESULT(Win32Error error)
        {
            //  If the error code is > 0,
            //  use the Win32 --> HRESULT mapping algorithm.  We'll wrap it in
            //  an HRESULT with the FACILITY_WIN32.  WinError.h does this all the time
            if (error.value > 0)
            {
                // Positive codes keep only their low 16 bits under FACILITY_WIN32; for example, 5
                // (access denied) becomes 0x80070005.
                return HRESULT.Make(true, Tunnel.Hydra.Interop.Facility.Win32, unchecked(error.value & (int)0xFFFF));
            }

            // Otherwize its a COM/WMC/OCMM error and we just 
            //  stuff it into an HRESULT.

            return new HRESULT(unchecked((uint)error.value));
        }


        /// <summary>
        /// Unwrap the Win32Error to reveal the integer underneathe. 
        /// </summary>
        public static implicit operator int (Win32Error error)
        {
            return ToInt32(error);
        }

        /// <summary>
        /// Implicitly convert and int to a Win32Error
        /// </summary>
        public static implicit operator Win32Error (int error)
        {
            return ToWin32Error(error);
        }

        // Equality operator
        public static bool operator ==(Win32Error left, Win32Error right)
        {
            return left.value == right.value;
        }

        public static bool operator !=(Win32Error left, Win32Error right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Tracks the last Win32 error on a per-thread basis.  Use this
        ///  to retrieve the value set by the last previous call to SetLastError
        /// </summary>
        [SecurityCritical]
        public static Win32Error GetLastError()
        {
            // Reads the error saved by the marshaller, so it only means something right after a
            // P/Invoke declared with SetLastError = true, and on the same thread.
            return new Win32Error(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Converts the Win32 error into an int
        /// </summary>
        public static int ToInt32(Win32Error error)
        {
            return error.value;
        }

        /// <summary>
        /// Converts an integer to a Win32Error
        /// </summary>
        public static Win32Error ToWin32Error(int error)
        {
            return new Win32Error(error);
        }

        /// <summary>
        /// Converts a Win32 Error to an HRESULT. Win32 Errors are generally in the HRESUlt for ErrorCode
        /// </summary>
        public HRESULT ToHRESULT()
        {
            return (HRESULT)this;
        }

        public override bool Equals(object obj)
        {
            if (obj is Win32Error)
            {
                var error = (Win32Error)obj;

                return Equals(error);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(Win32Error other)
        {
            return value == other.value;
        }

        public override int GetHashCode()
        {
            // The code itself serves as the hash, so it stays consistent with Equals, which also
            // compares only the code.
            return this.value;
        }
    }
}
