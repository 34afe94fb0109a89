using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC;

namespace UnifiedSDK.Core
{
    /// <summary>
    /// Holds the serialization helpers for root requests and responses, and a null-safe emptiness
    /// check for collections.
    /// </summary>
    public static class Extensions
    {
        public static string ToXML(this RootRequest item)
        {
            return ObjToXML(item);
        }

        public static string ToXML(this RootResponse item)
        {
            return ObjToXML(item);
        }

        /// <summary>
        /// Serializes a root request to JSON format. This method requires installing Newtonsoft.Json NuGet.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string ToJSON(this RootRequest item)
        {
            return JsonHelper.SerializeObject(item);
        }

        /// <summary>
        /// Serializes a root response to JSON format. This method requires installing Newtonsoft.Json NuGet.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string ToJSON(this RootResponse item)
        {
            return JsonHelper.SerializeObject(item);
        }

        /// <summary>
        /// Being an extension method, this can be called on a null reference and returns true for
        /// it as well as for a collection with no items.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// Removes the characters a file name may not contain, so the text can name a file.
        /// </summary>
        public static string RemoveIllegalCharacters(this string fileName)
        {
            return IllegalInFileName.Replace(fileName, string.Empty);
        }

        private static readonly System.Text.RegularExpressions.Regex IllegalInFileName = new System.Text.RegularExpressions.Regex(@"[\\/:*?""<>|]");

        /// <summary>
        /// Throws ArgumentNullException for a null item. The stream is rewound and read back whole
        /// so the text can be decoded as UTF-8, which is what XmlSerializer writes to a stream by
        /// default.
        /// </summary>
        private static string ObjToXML(object item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            var serializer = new XmlSerializer(item.GetType());
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, item);
                ms.Seek(0, SeekOrigin.Begin);
                var bytes = new byte[ms.Length];
                ms.Read(bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
