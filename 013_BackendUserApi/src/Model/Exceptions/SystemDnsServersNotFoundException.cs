using System;

namespace Backend.UserApi.Model.Exceptions
{
    /// <summary>
    /// No network interface names a DNS server, so no name can be resolved.
    /// </summary>
    [Serializable]
    public class SystemDnsServersNotFoundException : Exception
    {
        public SystemDnsServersNotFoundException()
            : base("No system DNS servers found.")
        {
        }
    }
}
