// Written for the callers in 014 (no file held it).
using System;

namespace Vpn.Client.Services.Support
{
    public class SupportChatConfig
    {
        public Uri AccountChatURL { get; init; }
    }
}
