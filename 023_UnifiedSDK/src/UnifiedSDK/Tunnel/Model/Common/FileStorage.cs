/*
 * Base class for objects kept as XML files. LoadFromFile builds a subclass instance and binds it
 * to a path, and SaveToFile writes that instance back to the same path. A missing file, or one
 * that fails to deserialize, yields a fresh default instance bound to that path, so a later save
 * creates or overwrites the file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace UnifiedSDK.Tunnel.Model.Common
{
    public abstract class FileStorage
    {
        private readonly object _lockObject;
        private string _fileName;

        protected FileStorage()
        {
            _lockObject = new object();
        }

        internal static T LoadFromFile<T>(string filePath) where T : FileStorage, new()
        {
            if (File.Exists(filePath))
            {
                var serializer = new XmlSerializer(typeof(T));

                using (var fileStream = File.OpenRead(filePath))
                {
                    using (var reader = XmlReader.Create(fileStream))
                    {
                        try
                        {
                            var instance = (T)serializer.Deserialize(reader);
                            // The path is stored on the instance here, because SaveToFile has no
                            // other way to know where to write.
                            instance._fileName = filePath;

                            return instance;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            var instance2 = new T
            {
                _fileName = filePath
            };

            return instance2;
        }

        internal void SaveToFile()
        {
            // The lock is per instance, so two saves of the same object cannot write at once.
            // Loading takes no lock.
            lock (_lockObject)
            {
                var directory = Path.GetDirectoryName(_fileName);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // File.Create truncates an existing file, so the XML is replaced rather than
                // appended.
                using (var fileStream = File.Create(_fileName))
                {
                    // The serializer uses the runtime type, so fields declared in the subclass,
                    // such as the address list, are written.
                    var serializer = new XmlSerializer(GetType());
                    serializer.Serialize(fileStream, this);
                }
            }
        }
    }
}
