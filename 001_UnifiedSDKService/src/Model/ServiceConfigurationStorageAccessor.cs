/*
 * Reads and writes a ServiceConfiguration through EncryptedStorage at a given path.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;

namespace UnifiedSDK.Service.Model;

internal static class ServiceConfigurationStorageAccessor
{
    public static ServiceConfiguration Load(string configFilePath)
    {
        var storage = new EncryptedStorage<ServiceConfiguration>(configFilePath);
        // Only these two exception types are wrapped; other failures, such as a missing file,
        // propagate unchanged.
        try
        {
            storage.Load();
        }
        catch (Exception e) when (e is JsonSerializationException || e is CryptographicException)
        {
            throw new InvalidOperationException($"The service configuration is corrupted. Please reinstall the service.");
        }

        return storage.Data;
    }

    public static ServiceConfiguration TryLoad(string configFilePath)
    {
        // Returns null for a corrupt or undecryptable file, but still throws when the file is
        // missing.
        try
        {
            return Load(configFilePath);
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    public static void Save(string configFilePath, ServiceConfiguration configuration)
    {
        var storage = new EncryptedStorage<ServiceConfiguration>(configFilePath).New(configuration);
        storage.Save();
    }
}
