/*
 * Base for XML-backed storages. Load<T> deserializes an instance from a file, or creates a new one
 * when the file is missing or unreadable, and attaches the file path and logger that the instance
 * Save needs. Save then writes the XML from Serialize under a lock. The static helpers save raw
 * text, load any type with a default fallback, and delete files without throwing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Tunnel.Model.Common.Storages
{
    public abstract class FileStorage
    {
        private readonly object lockObject = new();
        private string filePath;

        protected ILogger Logger { get; set; }

        /// <summary>
        /// IO failures and all other failures are logged separately and never rethrown.
        /// </summary>
        public void Save()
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
                    using (FileStream stream = new(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        using (MemoryStream memoryStream = Serialize())
                        {
                            memoryStream.CopyTo(stream);
                        }
                    }
                }
                catch (IOException ex)
                {
                    Logger?.LogError(ex, "File saving failed with IO exception");
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "File saving failed");
                }
            }
        }

        /// <summary>
        /// Writes the text as UTF-8 and replaces any existing file. Unlike the instance Save, this
        /// method lets failures reach the caller.
        /// </summary>
        internal static void Save(string filePath, string content)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using FileStream stream = new(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);

            byte[] bytes = Encoding.UTF8.GetBytes(content);
            stream.Write(bytes, 0, bytes.Length);
        }

        internal static T Load<T>(string filePath, ILogger logger)
            where T : FileStorage, new()
        {
            if (File.Exists(filePath))
            {
                XmlSerializer serializer = new(typeof(T));
                using FileStream stream = File.OpenRead(filePath);
                using XmlReader reader = XmlReader.Create(stream);

                try
                {
                    // Any deserialization error is swallowed, and control falls through to a fresh
                    // instance below.
                    T result = (T)serializer.Deserialize(reader);
                    result.filePath = filePath;
                    result.Logger = logger;
                    return result;
                }
                catch
                {
                }
            }

            return new T()
            {
                filePath = filePath,
                Logger = logger,
            };
        }

        internal static T LoadOrDefault<T>(string filePath)
            where T : new()
        {
            try
            {
                // A missing file or any read or parse failure yields a new T.
                return File.Exists(filePath) ? XmlHelper.DeserializeObject<T>(File.ReadAllText(filePath)) : new T();
            }
            catch
            {
                return new T();
            }
        }

        internal static void TryRemoveFile(string path, ILogger logger)
        {
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    // A failure to delete is logged as a warning and never thrown.
                    logger.LogWarning(ex, $"Cannot remove file '{path}'");
                }
            }
        }

        protected virtual MemoryStream Serialize()
        {
            MemoryStream memoryStream = new();
            // Uses the runtime type so that a derived storage's own properties are written. The
            // stream is rewound so that the copy in Save starts at the beginning.
            XmlSerializer serializer = new(GetType());
            serializer.Serialize(memoryStream, this);
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }
    }
}
