// Written for the callers in 014 (no file held it): compares the version of the last run (kept in the
// settings file) with this one when the application starts, then records this one.
using System;
using Foundation.Common.Settings;

namespace Vpn.Client.Services.FirstRun
{
    public sealed class FirstRunService : IFirstRunService
    {
        public FirstRunService(JsonSettingsStore store, Version currentVersion)
        {
            var lastRunVersion = store.Setting<string>("LastRunVersion");
            FirstRun = string.IsNullOrEmpty(lastRunVersion.Value);
            FirstRunAfterUpdate = !FirstRun && lastRunVersion.Value != currentVersion.ToString();
            lastRunVersion.Value = currentVersion.ToString();
        }

        public bool FirstRun { get; }

        public bool FirstRunAfterUpdate { get; }
    }
}
