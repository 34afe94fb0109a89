using System;
using System.Text;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    /// <summary>
    /// Allow to set parameters for dealing with DeviceIdentifier
    /// </summary>
    public sealed class DeviceIdParameters
    {
        /// <param name="deviceId">The device id</param>
        /// <param name="prependDeviceIdWithCarrierId">
        /// DeviceId is made unique by prepending it with the Carrier ID:
        /// for example, if the device ID = aaa, and the Carrier ID is = bbb, FlowProtocol will pass bbb_aaa to backend server.
        /// </param>
        /// <param name="preventDeviceIdEncode">
        /// Device ID  is base 64 encoded first,
        /// Before establishing a flow, Client will base64-encode(<see cref="Convert.ToBase64String(byte[])"/>) X.device.mydeviceid for example, and encode it for a legal name value pair for the http request
        /// if this property is set to <see langword="true"/>, the correspondent string will be sent whitout be encoded
        /// </param>
        public DeviceIdParameters(string deviceId, bool prependDeviceIdWithCarrierId = true, bool preventDeviceIdEncode=false)
        {
            // An empty id would leave the backend value as only the carrier prefix or nothing.
            if (string.IsNullOrEmpty(deviceId))
                throw new ArgumentException("'deviceId' cannot be null or empty.", nameof(deviceId));

            DeviceId = deviceId;
            PrependDeviceIdWithCarrierId = prependDeviceIdWithCarrierId;
            PreventDeviceIdEncode = preventDeviceIdEncode;
        }

        /// <summary>
        /// See <seealso cref="DeviceIdParameters(string, bool, bool)"/>
        /// </summary>
        public string DeviceId { get; }
        /// <summary>
        /// See <seealso cref="DeviceIdParameters(string, bool, bool)"/>
        /// </summary>
        public bool PrependDeviceIdWithCarrierId { get; }
        /// <summary>
        ///  See <seealso cref="DeviceIdParameters(string, bool, bool)"/>
        /// </summary>
        public bool PreventDeviceIdEncode { get; }

        /// <summary>
        /// Get the correct string for backend
        /// </summary>
        /// <seealso cref="DeviceIdParameters(string, bool, bool)"/>
        internal string GetDeviceIdForBackend(string carrierId)
        {
            // Prefixing happens before encoding, so the carrier id ends up inside the encoded
            // text.
            string deviceIdForBackend = DeviceId;
            if (PrependDeviceIdWithCarrierId)
                deviceIdForBackend = carrierId + "_" + deviceIdForBackend;
            if (!PreventDeviceIdEncode)
            {
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(deviceIdForBackend);
                // "bbb_aaa" encodes as "YmJiX2FhYQ=="; the result can contain '+', '/' and '=', so
                // a caller must escape it for a URL.
                deviceIdForBackend = Convert.ToBase64String(plainTextBytes);
            }
            return deviceIdForBackend;
        }

    }
}
