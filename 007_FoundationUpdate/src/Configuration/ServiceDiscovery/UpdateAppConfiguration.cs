/*
 * Holds the update settings read from a service discovery section and supplies defaults when keys
 * are absent. Data-contract members map hyphenated keys onto properties, and internal seconds and
 * array properties convert to and from the public TimeSpan and read-only collection views.
 * UpdateAppConfigurationDiscoverer ties the type to the UpdateAppConfig section and hands out a
 * fresh default instance each time one is asked for.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using Foundation.Common.Extensions;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Configuration;

namespace Foundation.Update.Configuration.ServiceDiscovery
{
    [DataContract]
    internal sealed class UpdateAppConfiguration
    {
        /// <summary>
        /// The later assignments win, so the thumbprints start as an empty immutable hash set
        /// rather than an empty array.
        /// </summary>
        public UpdateAppConfiguration()
        {
            UpdateFilename = "app_launcher.exe";
            CertificateThumbprints = Array.Empty<String>();
            MaxDownloadUpdateTries = 2;
            MaxInstallUpdateTries = 3;

            UpdateFilename = "app_launcher.exe";
            UpdateCheckInterval = TimeSpan.FromSeconds(30);
            OutOfTunnelUpdateCheckInterval = TimeSpan.FromHours(4);
            CertificateThumbprints = ImmutableHashSet<string>.Empty;
        }

        [DataMember(Name = "max-download-update-tries", IsRequired = false)]
        public Int32 MaxDownloadUpdateTries { get; internal set; }

        [DataMember(Name = "max-install-update-tries", IsRequired = false)]
        public Int32 MaxInstallUpdateTries { get; internal set; }

        [DataMember(Name = "update-filename", IsRequired = false)]
        public String UpdateFilename { get; internal set; }

        [IgnoreDataMember]
        public TimeSpan UpdateCheckInterval { get; private set; }

        [IgnoreDataMember]
        public TimeSpan OutOfTunnelUpdateCheckInterval { get; private set; }

        [IgnoreDataMember]
        public IReadOnlyCollection<String> CertificateThumbprints { get; private set; }

        /// <summary>
        /// Carried as whole seconds: the getter truncates, so 30.9 seconds reads back as 30, and
        /// the defaults read back as 30 and 14400 (four hours).
        /// </summary>
        [DataMember(Name = "update-check-interval", IsRequired = false)]
        internal Int64 UpdateCheckIntervalSeconds
        {
            get => (long)UpdateCheckInterval.TotalSeconds;
            set => UpdateCheckInterval = TimeSpan.FromSeconds(value);
        }

        [DataMember(Name = "out-of-tunnel-check-interval", IsRequired = false)]
        internal Int64 OutOfTunnelUpdateCheckIntervalSeconds
        {
            get => (long)OutOfTunnelUpdateCheckInterval.TotalSeconds;
            set => OutOfTunnelUpdateCheckInterval = TimeSpan.FromSeconds(value);
        }

        /// <summary>
        /// A null array becomes an empty set, and repeated thumbprints collapse to one because a
        /// hash set is built, so writing two equal strings reads back as a single entry.
        /// </summary>
        [DataMember(Name = "thumbprints", IsRequired = false)]
        internal String[] Thumbprints
        {
            get => CertificateThumbprints?.ToArray() ?? Array.Empty<String>();
            set => CertificateThumbprints = value != null
                ? ImmutableHashSet.CreateRange(value)
                : ImmutableHashSet<String>.Empty;
        }

        /// <summary>
        /// Renders the settings inside braces as comma-separated name: value pairs, showing the
        /// intervals in their seconds form.
        /// </summary>
        public override String ToString()
        {
            String[] items =
            {
                $"{nameof(UpdateCheckIntervalSeconds)}: {UpdateCheckIntervalSeconds}",
                $"{nameof(OutOfTunnelUpdateCheckIntervalSeconds)}: {OutOfTunnelUpdateCheckIntervalSeconds}",
                $"{nameof(MaxDownloadUpdateTries)}: {MaxDownloadUpdateTries}",
                $"{nameof(UpdateFilename)}: {UpdateFilename}",
                $"{nameof(Thumbprints)}: {Thumbprints.Format()}",
            };
            return $"{{{String.Join(", ", items)}}}";
        }
    }

    internal sealed class UpdateAppConfigurationDiscoverer :
        ServiceConfigurationDiscoverer<UpdateAppConfiguration>
    {
        public UpdateAppConfigurationDiscoverer(IConfigurationDiscoverer configurationDiscoverer) :
            base(configurationDiscoverer)
        {
        }

        /// <summary>
        /// Builds a new instance on every access, so callers never share one default object.
        /// </summary>
        public override UpdateAppConfiguration DefaultConfiguration => new UpdateAppConfiguration();

        protected override SectionKey SectionKey => SectionKeys.UpdateAppConfig;
    }
}
