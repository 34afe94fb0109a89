/*
 * Builds the device identifier to send for a carrier. The identifier can be prefixed with the
 * carrier id and then Base64-encoded, and each step can be switched off.
 */
using System;
using System.Text;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    public sealed class DeviceIdParameters
    {
        private readonly string _deviceId;

        private readonly bool _prependDeviceIdWithCarrierId;
        
        private readonly bool _preventDeviceIdEncode;

        public DeviceIdParameters(string deviceId, bool prependDeviceIdWithCarrierId = true,
            bool preventDeviceIdEncode = false)
        {
            // Rejecting null or empty here means DeviceId is never empty after construction.
            if (string.IsNullOrEmpty(deviceId))
                throw new ArgumentException("Argument deviceId cannot be null or empty.", nameof(deviceId));

            _deviceId = deviceId;
            _prependDeviceIdWithCarrierId = prependDeviceIdWithCarrierId;
            _preventDeviceIdEncode = preventDeviceIdEncode;
        }

        public string DeviceId => _deviceId;

        public bool PrependDeviceIdWithCarrierId => _prependDeviceIdWithCarrierId;
        
        public bool PreventDeviceIdEncode => _preventDeviceIdEncode;

        /// <summary>
        /// With both defaults, carrierId "x" and deviceId "abc" give "x.com.dorlaren-abc", which is
        /// then Base64-encoded from its UTF-8 bytes.
        /// </summary>
        internal string GetTransformedDeviceId(string carrierId)
        {
            string deviceId = DeviceId;

            if (PrependDeviceIdWithCarrierId)
            {
                // A null or empty carrierId still leaves the ".com.dorlaren-" part in the result.
                deviceId = $"{carrierId}.com.dorlaren-{deviceId}";
            }

            if (!PreventDeviceIdEncode)
            {
                // The prefix is added before encoding, so it ends up inside the encoded value and
                // is not readable in the result.
                deviceId = Convert.ToBase64String(Encoding.UTF8.GetBytes(deviceId));
            }

            return deviceId;
        }
    }
}
