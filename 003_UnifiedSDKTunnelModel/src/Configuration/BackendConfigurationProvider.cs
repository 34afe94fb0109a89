/*
 * Keeps the backend configuration cache in an EncryptedStorage of BackendConfigStorage, which is
 * loaded once in the constructor with a fixed key. The lookups read the hydra provide
 * configuration or the remote config for a backend server and carrier id straight from the loaded
 * Data. Each update changes that Data and then saves the whole storage. Disposing releases the
 * storage, so any later Find or Update call would use a disposed storage.
 */
using System;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Common.Config;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config;

namespace UnifiedSDK.Tunnel.Model.Configuration;

public sealed class BackendConfigurationProvider : IDisposable
{
    /// <summary>
    /// Key passed to Load in the constructor; Save takes no key of its own.
    /// </summary>
    private const string EncryptionKey = "{ENCRYPTION-KEY-PLACEHOLDER}";

    private readonly EncryptedStorage<BackendConfigStorage> storage;
    private bool disposedValue;

    public BackendConfigurationProvider(SdkConfiguration sdkConfiguration, ILogger logger)
    {
        // Only when the backend config storage file is absent is config.xml under the config root
        // passed to FileStorage.TryRemoveFile, before the new storage is created; an existing
        // storage file leaves config.xml alone.
        if (!System.IO.File.Exists(sdkConfiguration.BackendConfigStorageFilePath))
        {
            FileStorage.TryRemoveFile(System.IO.Path.Combine(sdkConfiguration.ConfigRootDataPath, "config.xml"), logger);
        }

        this.storage = new EncryptedStorage<BackendConfigStorage>(sdkConfiguration.BackendConfigStorageFilePath, logger);
        // Loading here means Data is ready for the Find and Update methods as soon as the
        // constructor returns.
        this.storage.Load(EncryptionKey);
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    internal HydraProvideConfiguration FindHydraProvideConfiguration(Uri backendServer, string carrierId)
    {
        return this.storage.Data.ProvideConfigStorage.FindHydraProvideConfiguration(backendServer, carrierId);
    }

    [Obsolete("This method is obsolete and will be removed in one of the future releases along with GetRemoteConfig/GetRemoteConfigAsync.")]
    internal RemoteConfigData FindRemoteConfig(Uri backendServer, string carrierId)
    {
        return this.storage.Data.ConfigStorage.FindRemoteConfig(backendServer, carrierId);
    }

    internal HydraProvideConfiguration UpdateHydraProvideConfiguration(string backendServer, string carrierId, Backend.UserApi.Model.Provide.ProvideConfig provideHydraConfig)
    {
        var cacheItem = this.storage.Data.ProvideConfigStorage.UpdateHydraProvideConfiguration(backendServer, carrierId, provideHydraConfig);
        // Save follows every update, so the change is written before the item is returned; if Save
        // throws, the in-memory Data already holds the change.
        this.storage.Save();
        return cacheItem;
    }

    [Obsolete("This method is obsolete and will be removed in one of the future releases along with GetRemoteConfig/GetRemoteConfigAsync.")]
    internal RemoteConfigData UpdateRemoteConfig(string backendServer, string carrierId, string patchData)
    {
        var cacheItem = this.storage.Data.ConfigStorage.UpdateConfig(backendServer, carrierId, patchData);
        this.storage.Save();
        return cacheItem;
    }

    private void Dispose(bool disposing)
    {
        // The flag makes every Dispose call after the first do nothing.
        if (!this.disposedValue)
        {
            if (disposing)
            {
                this.storage?.Dispose();
            }

            this.disposedValue = true;
        }
    }
}
