/*
 * Data contract for the scanned-connections statistics block nested in the categorization
 * settings.
 */
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    [DataContract]
    internal sealed class ScannedConnsStats
    {
        [DataMember(Name = "enabled")]
        internal int Enabled { get; set; }

        [DataMember(Name = "slide-wnd-length")]
        internal int SlideWndLength { get; set; }

        [DataMember(Name = "slide-wnd-precision")]
        internal int SlideWndPrecision { get; set; }

        [DataMember(Name = "slide-wnd-file")]
        internal string? SlideWndFile { get; set; }

        /// <summary>
        /// Runs before each serialization and overwrites all four members with fixed values, so
        /// whatever a caller assigned is never written out.
        /// </summary>
        [OnSerializing]
        internal void Initialize(StreamingContext ctx)
        {
            Enabled = 1;
            SlideWndLength = 88200;
            SlideWndPrecision = 1800;
            SlideWndFile = "scanned_connections";
        }
    }
}
