/*
 * Keeps an object of type T in a file as AES-encrypted JSON. Load must run first, because it sets
 * the key that every encrypt and decrypt step needs. Save only restarts a one-shot timer, so a
 * burst of calls ends in a single write by LazySave about half a second later, and a failed write
 * is retried after a second. LazySave and Load share one lock.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Tunnel.Model.Exceptions;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    internal class EncryptedStorage<T> : IDisposable
        where T : class, new()
    {
        private const int SaveDelay = 500;
        private const int SaveFailedDelay = 1000;

        private readonly object lockObject = new();
        private readonly byte[] salt;
        private readonly string filePath;
        private readonly Func<T> dataFactory;
        private readonly Timer saveTimer;
        private byte[] key;
        private bool disposedValue;
        private T data;

        public EncryptedStorage(string filePath, ILogger logger, Func<T> dataFactory = null)
        {
            Logger = logger;
            this.filePath = filePath;
            // A constant seed gives every instance the same salt. The file does not store the
            // salt, so data written by one instance can be read by another.
            Random random = new(808951878);
            salt = new byte[256];
            random.NextBytes(salt);
            // The timer is created without a due time, so nothing is written until Save schedules
            // it.
            saveTimer = new Timer(new TimerCallback(this.LazySave));
            this.dataFactory = dataFactory;
        }

        public T Data
        {
            get
            {
                // Throws until Load or New has set the data.
                return data ?? throw new NotInitializedException("Storage not loaded yet.");
            }
        }

        protected ILogger Logger { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public EncryptedStorage<T> Load(string key)
        {
            this.key = Encoding.UTF8.GetBytes(key);

            lock (lockObject)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        using FileStream stream = File.OpenRead(filePath);

                        try
                        {
                            Deserialize(stream);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, $"Cannot load storage '{filePath}'");
                        }
                    }
                }
                finally
                {
                    // Runs even when reading fails, so after Load the data is never null. A
                    // missing file, a decryption or JSON error, or a null result all end with the
                    // factory's object or a fresh instance.
                    data ??= dataFactory?.Invoke() ?? new T();
                }
            }

            return this;
        }

        public void Save()
        {
            if (key is null)
            {
                throw new NotInitializedException("Storage not loaded yet.");
            }

            // Restarts the one-shot timer, so calls made within 500 ms of each other collapse into
            // a single write.
            saveTimer.Change(SaveDelay, -1);
        }

        internal EncryptedStorage<T> New(T data)
        {
            this.data = data;
            Save();
            return this;
        }

        protected virtual void Serialize(Stream stream)
        {
            if (key is null)
            {
                throw new NotInitializedException("Storage not loaded yet.");
            }

            using Aes aes = Aes.Create();
            // With the default 256-bit key size, this takes 32 key bytes and a 16-byte IV, which
            // matches the AES block size.
            aes.Key = GenerateKey(aes.KeySize / 8);
            aes.IV = GenerateIV(aes.KeySize / 16);

            using var encryptor = aes.CreateEncryptor();
            using CryptoStream cryptoStream = new(stream, encryptor, CryptoStreamMode.Write);
            using StreamWriter writer = new(cryptoStream);

            string content = JsonHelper.SerializeObject(Data);
            writer.Write(content);
        }

        protected virtual byte[] GenerateKey(int length)
        {
            if (key is null)
            {
                throw new NotInitializedException("Storage not loaded yet.");
            }

            // Key bytes come first, padded with salt. For a three-byte key, the result is those
            // three bytes followed by the first 29 salt bytes; a key of 32 or more bytes uses no
            // salt at all.
            return new byte[] { }.Concat(key).Concat(salt).Take(length).ToArray();
        }

        protected virtual byte[] GenerateIV(int length)
        {
            if (key is null)
            {
                throw new NotInitializedException("Storage not loaded yet.");
            }

            // Works like GenerateKey but starts from the reversed key bytes, so the key and the IV
            // differ.
            return new byte[] { }.Concat(key.Reverse()).Concat(salt).Take(length).ToArray();
        }

        protected virtual void Deserialize(Stream stream)
        {
            if (key is null)
            {
                throw new NotInitializedException("Storage not loaded yet.");
            }

            using Aes aes = Aes.Create();
            aes.Key = GenerateKey(aes.KeySize / 8);
            aes.IV = GenerateIV(aes.KeySize / 16);

            using var decryptor = aes.CreateDecryptor();
            using CryptoStream cryptoStream = new(stream, decryptor, CryptoStreamMode.Read);
            using StreamReader reader = new(cryptoStream);

            string content = reader.ReadToEnd();
            data = JsonHelper.DeserializeObject<T>(content);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Writes once more before the timer is stopped. If Load never ran, Serialize
                    // throws and the failure is only logged.
                    LazySave(null);

                    saveTimer.Change(-1, -1);
                    saveTimer.Dispose();
                }

                disposedValue = true;
            }
        }

        private void LazySave(object? arg)
        {
            lock (lockObject)
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                try
                {
                    using MemoryStream buffer = new();
                    // Serializing into memory first means a serialization failure leaves the
                    // existing file untouched. ToArray still works after the CryptoStream has
                    // closed the buffer.
                    Serialize(buffer);
                    byte[] bytes = buffer.ToArray();
                    using FileStream stream = new(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    // Schedules a retry in one second instead of throwing from the timer callback.
                    saveTimer.Change(SaveFailedDelay, -1);
                    Logger.LogError(ex, "Storage save failed");
                }
            }
        }
    }
}
