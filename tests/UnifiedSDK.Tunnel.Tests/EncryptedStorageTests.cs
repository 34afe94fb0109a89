/*
 * Tests EncryptedStorage. Saved data does not appear as plain text in the file, and it loads back
 * only with the key it was saved under. Disposing a storage that was never loaded leaves the saved
 * file readable.
 */
using Microsoft.Extensions.Logging.Abstractions;
using UnifiedSDK.Tunnel.Model.Common.Storages;
using Xunit;

namespace UnifiedSDK.Tunnel.Tests;

public sealed class EncryptedStorageTests
{
    [Theory]
    [InlineData("storage key", "secret value")]
    [InlineData("other key", null)]
    public void SavedDataReadsBackOnlyWithItsKey(string readKey, string? expected)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "store.bin");
        using (var storage = new EncryptedStorage<Dictionary<string, string>>(path, NullLogger.Instance).Load("storage key"))
        {
            storage.Data["token"] = "secret value";
            storage.Save();
        }

        Assert.DoesNotContain("secret value", File.ReadAllText(path));
        // A load with a different key gives empty data, not an exception, so the lookup returns
        // null.
        using var reread = new EncryptedStorage<Dictionary<string, string>>(path, NullLogger.Instance).Load(readKey);
        Assert.Equal(expected, reread.Data.GetValueOrDefault("token"));
    }

    [Fact]
    public void StorageDisposedBeforeLoadLeavesTheSavedDataAlone()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "store.bin");
        // The value is set without calling Save. The later reread still finds it, so disposing the
        // loaded storage is what writes it.
        using (var storage = new EncryptedStorage<Dictionary<string, string>>(path, NullLogger.Instance).Load("storage key"))
        {
            storage.Data["token"] = "secret value";
        }

        // This storage is disposed without Load; the file written above must survive it unchanged.
        new EncryptedStorage<Dictionary<string, string>>(path, NullLogger.Instance).Dispose();

        using var reread = new EncryptedStorage<Dictionary<string, string>>(path, NullLogger.Instance).Load("storage key");
        Assert.Equal("secret value", reread.Data.GetValueOrDefault("token"));
    }
}
