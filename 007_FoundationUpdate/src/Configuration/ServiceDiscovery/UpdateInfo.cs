/*
 * Describes one available update (version, size, hash, download URLs, two flags and two waiting
 * periods) as read from service discovery data. The version and the two periods travel as a string
 * and as whole seconds through internal members, while the public properties expose Version and
 * TimeSpan values. Equality and hashing both go through one private comparer that works on the
 * IUpdateInfo interface, so the operators, Equals and GetHashCode agree. UpdateInfoDiscoverer
 * binds the type to the UpdateInfo section and falls back to the shared Default instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Foundation.Annotations;
using Foundation.Common.Extensions;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.Configuration;

namespace Foundation.Update.Configuration.ServiceDiscovery
{
    [DataContract]
    internal sealed class UpdateInfo : IUpdateInfo, IEquatable<IUpdateInfo>
    {
        /// <summary>
        /// Shared fallback built in the static constructor: version 0.0, size 0, empty hash, no
        /// URLs and zero waiting periods.
        /// </summary>
        public static readonly UpdateInfo Default;
        private static readonly IEqualityComparer<IUpdateInfo> Comparer;

        public UpdateInfo()
        {
            Version = new Version();
            Hash = String.Empty;
            Urls = Array.Empty<Uri>();
        }

        [DataMember(Name = "critical")]
        public Boolean IsCritical { get; private set; }

        [DataMember(Name = "force")]
        public Boolean IsForce { get; private set; }

        [IgnoreDataMember]
        public Version Version { get; private set; }

        [DataMember(Name = "size", IsRequired = true)]
        public Int32 Size { get; internal set; }

        [DataMember(Name = "hash", IsRequired = true)]
        public String Hash { get; internal set; }

        [DataMember(Name = "urls", IsRequired = true)]
        public IReadOnlyCollection<Uri> Urls { get; internal set; }

        /// <summary>
        /// Not serialized directly; it is filled through InstallTimeAbstinenceSeconds, and Create
        /// leaves it and UpdateTimeAbstinence at zero.
        /// </summary>
        public TimeSpan InstallTimeAbstinence { get; private set; }

        public TimeSpan UpdateTimeAbstinence { get; private set; }

        [DataMember(Name = "version", IsRequired = true)]
        internal String VersionInternal
        {
            get => Version.ToString();
            // A string that Version.TryParse rejects, such as "abc", or a null, yields version 0.0
            // instead of throwing; "1.2.3" yields 1.2.3.
            set => Version = Version.TryParse(value, out Version result) ? result : new Version();
        }

        [DataMember(Name = "install_time_abstinence")]
        internal Int64 InstallTimeAbstinenceSeconds
        {
            get => (long)InstallTimeAbstinence.TotalSeconds;
            set => InstallTimeAbstinence = TimeSpan.FromSeconds(value);
        }

        [DataMember(Name = "update_time_abstinence")]
        internal Int64 UpdateTimeAbstinenceSeconds
        {
            get => (long)UpdateTimeAbstinence.TotalSeconds;
            set => UpdateTimeAbstinence = TimeSpan.FromSeconds(value);
        }

        /// <summary>
        /// Object.Equals returns true for two nulls, false when only one side is null, and
        /// otherwise calls the overridden Equals.
        /// </summary>
        public static Boolean operator ==(UpdateInfo left, UpdateInfo right)
        {
            return Object.Equals(left, right);
        }

        public static Boolean operator !=(UpdateInfo left, UpdateInfo right)
        {
            return !Object.Equals(left, right);
        }

        internal static UpdateInfo Create(
            Boolean isCritical,
            Boolean isForce,
            Version version,
            Int32 size,
            String hash,
            IReadOnlyCollection<Uri> urls)
        {
            return new UpdateInfo
            {
                IsCritical = isCritical,
                IsForce = isForce,
                Version = version,
                Size = size,
                Hash = hash,
                Urls = urls,
            };
        }

        /// <summary>
        /// Only UpdateInfo instances can match here, while Equals(IUpdateInfo) accepts any
        /// implementation of the interface.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            return obj is UpdateInfo typed && Equals(typed);
        }

        public override Int32 GetHashCode()
        {
            return Comparer.GetHashCode(this);
        }

        public override String ToString()
        {
            String[] items =
            {
                $"{nameof(IsCritical)}: {IsCritical}",
                $"{nameof(IsForce)}: {IsForce}",
                $"{nameof(Version)}: {Version}",
                $"{nameof(Size)}: {Size}",
                $"{nameof(Hash)}: {Hash}",
                $"{nameof(Urls)}: {{{String.Join(", ", Urls)}}}",
                $"{nameof(InstallTimeAbstinenceSeconds)}: {InstallTimeAbstinenceSeconds}",
                $"{nameof(UpdateTimeAbstinenceSeconds)}: {UpdateTimeAbstinenceSeconds}",
            };
            return $"{{{String.Join(", ", items)}}}";
        }

        public Boolean Equals(IUpdateInfo other)
        {
            return Comparer.Equals(this, other);
        }

        /// <summary>
        /// Default is created before Comparer is assigned; Create does not use the comparer, so
        /// building Default first does not depend on it.
        /// </summary>
        static UpdateInfo()
        {
            Default = Create(
                false,
                false,
                new Version(),
                0,
                String.Empty,
                Array.Empty<Uri>());
            Comparer = new UpdateInfoComparer();
        }

        private sealed class UpdateInfoComparer : IEqualityComparer<IUpdateInfo>
        {
            public Boolean Equals(IUpdateInfo e, IUpdateInfo o)
            {
                if (ReferenceEquals(e, o))
                {
                    return true;
                }

                if (e is null || o is null)
                {
                    return false;
                }

                // Hashes compare case-insensitively, so "AB12" equals "ab12"; URLs must match
                // element by element in the same order, so a reordered list makes two objects
                // unequal.
                return
                    e.IsCritical == o.IsCritical
                    && e.IsForce == o.IsForce
                    && e.Version == o.Version
                    && e.Size == o.Size
                    && String.Compare(e.Hash, o.Hash, StringComparison.OrdinalIgnoreCase) == 0
                    && e.Urls.SequenceEqual(o.Urls)
                    && e.InstallTimeAbstinence == o.InstallTimeAbstinence
                    && e.UpdateTimeAbstinence == o.UpdateTimeAbstinence;
            }

            public Int32 GetHashCode(IUpdateInfo e)
            {
                Check.NotNull(e, nameof(e));
                // Folds the URLs in order by multiplying by 397 and XORing each URL's hash,
                // counting a null URL as 0; two URLs with hashes h1 and h2 give (0*397^h1)*397^h2,
                // which is h1*397^h2, so swapping them changes the result.
                Int32 urlsHash = e.Urls.Aggregate(0, (hash, url) => hash * 397 ^ (url != null ? url.GetHashCode() : 0));
                // Mixes the same fields that Equals compares, using the case-insensitive string
                // hash for Hash, so objects that compare equal get the same code.
                return ((((((e.IsCritical.GetHashCode() * 397 ^ e.IsForce.GetHashCode()) * 397
                    ^ (e.Version != null ? e.Version.GetHashCode() : 0)) * 397 ^ e.Size.GetHashCode()) * 397
                        ^ StringComparer.OrdinalIgnoreCase.GetHashCode(e.Hash)) * 397 ^ urlsHash) * 397
                    ^ e.InstallTimeAbstinence.GetHashCode()) * 397 ^ e.UpdateTimeAbstinence.GetHashCode();
            }
        }
    }

    internal sealed class UpdateInfoDiscoverer : ServiceConfigurationDiscoverer<UpdateInfo>
    {
        public UpdateInfoDiscoverer(IConfigurationDiscoverer configurationDiscoverer) :
            base(configurationDiscoverer)
        {
        }

        /// <summary>
        /// Returns the one shared Default object rather than building a new one on each access.
        /// </summary>
        public override UpdateInfo DefaultConfiguration => UpdateInfo.Default;

        protected override SectionKey SectionKey => SectionKeys.UpdateInfo;
    }
}
