/*
 * Keeps one object of type T as AES-encrypted JSON in a file. New assigns the object and writes
 * it, Load decrypts the file into it, Save writes the current object back, and Data hands it out.
 * Key and IV come from a salt filled by a fixed-seed Random, so every instance derives the same
 * bytes and can read what any other wrote. Load and Save each take one lock around file access.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Tunnel.Model.Exceptions;

namespace UnifiedSDK.Service.Model;

internal class EncryptedStorage<T> where T : class, new()
{
    private readonly byte[] salt;
    private readonly string filePath;

    private T data;

    private readonly object lockObject = new object();

    public EncryptedStorage(string filePath)
    {
        this.filePath = filePath;

        // A seeded Random returns the same sequence on each run, so these 256 bytes, and the key
        // and IV cut from them, are identical for every instance.
        var saltRandom = new Random(1160246227);
        salt = new byte[256];
        saltRandom.NextBytes(salt);
    }

    public T Data
    {
        get
        {
            // Null until New or Load sets it; Save also reads through here, so saving before
            // either of them throws.
            return data ?? throw new NotInitializedException("Storage not loaded yet.");
        }
    }

    public EncryptedStorage<T> New()
    {
        data = new T();
        Save();
        return this;
    }

    public EncryptedStorage<T> New(T data)
    {
        this.data = data;
        Save();
        return this;
    }

    public EncryptedStorage<T> Load()
    {
        lock (lockObject)
        {
            using (var fs = File.OpenRead(filePath))
            {
                Deserialize(fs);
            }
        }

        return this;
    }

    public void Save()
    {
        lock (lockObject)
        {
            var directoryPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // FileMode.Create truncates an existing file, so each Save rewrites the whole object
            // rather than appending.
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                Serialize(fs);
            }
        }
    }

    private void Serialize(Stream stream)
    {
        using (var aes = Aes.Create())
        {
            // With the default 256-bit key size the key is the first 32 salt bytes, and the IV
            // takes 256/16 = 16 bytes, the last 16 salt bytes in reverse order, which matches the
            // 16-byte AES block.
            aes.Key = GenerateKey(aes.KeySize / 8);
            aes.IV = GenerateIV(aes.KeySize / 16);

            // Create encryptor
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                using (CryptoStream cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer flushes the JSON into the CryptoStream, whose own
                    // disposal then writes the final padded block, so the nesting order matters.
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                    {
                        var json = JsonHelper.SerializeObject(Data);
                        streamWriter.Write(json);
                    }
                }
            }
        }
    }

    private byte[] GenerateKey(int length) => salt.Take(length).ToArray();
    private byte[] GenerateIV(int length) => salt.Reverse().Take(length).ToArray();

    private void Deserialize(Stream stream)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = GenerateKey(aesAlg.KeySize / 8);
            // Must derive exactly the key and IV that Serialize used; bytes written with any other
            // key normally fail here with a CryptographicException about padding.
            aesAlg.IV = GenerateIV(aesAlg.KeySize / 16);

            // Create decryptor
            using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
            {
                using (CryptoStream cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader streamReader = new StreamReader(cryptoStream))
                    {
                        var json = streamReader.ReadToEnd();
                        data = JsonHelper.DeserializeObject<T>(json);
                    }
                }
            }
        }
    }
}
