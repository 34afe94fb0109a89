using System;

using Backend.UserApi;

namespace UnifiedSDK.Tunnel.Model.Common
{
    /// <summary>
    /// Serializer for MAJOR.MINOR.BUILD version numbers of the form 17.12.1031 to
    /// and from an integer form.
    /// <para>
    /// <code>
    /// Major * 1,000,000 + Minor * 1000 + Build
    /// </code>
    /// </para>
    /// </summary>
    public static class Int32VersionSerializer
    {
        /// <summary>
        /// To the packed <see cref="int"/> representation.
        /// </summary>
        public static int ToInt32(Version version)
        {
            Check.NotNull(version, nameof(version));

            ValidateForInt32Representation(version);

            // An unset Build is -1 and counts as 0. Example: 17.12.31 packs to 17,012,031. Major
            // below 100 keeps the result under 100,000,000, within int range.
            return (Math.Max(version.Major, 0) * 1000000) + (Math.Max(version.Minor, 0) * 1000) + Math.Max(version.Build, 0);
        }

        /// <summary>
        /// Validates that a given version has reasonable major, minor, and build numbers for
        /// the packed integer scheme.
        /// </summary>
        /// <param name="version">The version to check.</param>
        public static void ValidateForInt32Representation(Version version)
        {
            Check.NotNull(version, nameof(version));

            if (version.Major is < 0 or >= 100)
            {
                throw new ArgumentException("Major version component must be >= 0 and < 100");
            }

            if (version.Minor is < 0 or >= 1000)
            {
                throw new ArgumentException("Minor version component must be >= 0 and < 1000");
            }

            // -1 is allowed because Version reports an unspecified Build as -1.
            if (version.Build is < -1 or >= 1000)
            {
                throw new ArgumentException("Build version component must be >= -1 and < 1000");
            }
        }
    }
}
