/*
 * Defines the common fields of tracking events and flattens an event into a name-to-value
 * dictionary. The BaseEvent constructor stamps the current Unix time in milliseconds and copies
 * device details cached by SystemInfoProvider; callers set the remaining fields. The dictionary
 * helpers read every public property through TypeDescriptor and key each one by its DataMember
 * name where one is given. They turn values whose declared type is a data contract into JSON
 * strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace UnifiedSDK.Tunnel.Model.Reporting.Model
{
    /// <summary>
    /// KnownType lets data contract serialization accept the listed subclasses where a BaseEvent is
    /// declared.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Configuration.Tracking.ConfigurationEvent))]
    [KnownType(typeof(Tunnel.Tracking.ConnectionEvent))]
    public class BaseEvent
    {
        public BaseEvent()
        {
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Platform = SystemInfoProvider.DevicePlatform;
            DeviceLanguage = SystemInfoProvider.DeviceLanguage;
            Manufacturer = SystemInfoProvider.DeviceManufacturer;
            Os = SystemInfoProvider.DeviceOs;
            OsVersion = SystemInfoProvider.OsVersion;
        }

        [DataMember(Name = "sdk_version")]
        public string SdkVersion { get; set; }

        [DataMember(Name = "app_version")]
        public string AppVersion { get; set; }

        /// <summary>
        /// Serialized under the key "project", not under the property name.
        /// </summary>
        [DataMember(Name = "project")]
        public string CarrierId { get; set; }

        [DataMember(Name = "device_id")]
        public string DeviceId { get; set; }

        [DataMember(Name = "platform")]
        public string Platform { get; set; }

        [DataMember(Name = "time")]
        public long Time { get; set; }

        [DataMember(Name = "device_language")]
        public string DeviceLanguage { get; set; }

        [DataMember(Name = "device_manufacturer")]
        public string Manufacturer { get; set; }

        [DataMember(Name = "os")]
        public string Os { get; set; }

        [DataMember(Name = "os_version")]
        public string OsVersion { get; set; }
    }

    public static class BaseEventToDictionaryHelper
    {
        public static IReadOnlyDictionary<string, object> ToReadOnlyDictionary(this BaseEvent source)
        {
            return new ReadOnlyDictionary<string, object>(ToDictionary(source));
        }

        public static IDictionary<string, object> ToDictionary(this BaseEvent source)
        {
            return ToDictionary<object>(source);
        }

        /// <summary>
        /// Only values that are already of type T are kept, so null values are always skipped and,
        /// for example, ToDictionary&lt;string&gt; drops Time because it is a long. Two properties
        /// that map to the same key make Dictionary.Add throw ArgumentException.
        /// </summary>
        public static IDictionary<string, T> ToDictionary<T>(this BaseEvent source)
        {
            if (source == null)
            {
                // The helper always throws, so the loop below never runs with a null source.
                ThrowExceptionWhenSourceArgumentIsNull();
            }

            var dictionary = new Dictionary<string, T>();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(source))
            {
                AddPropertyToDictionary(property, source!, dictionary);
            }

            return dictionary;
        }

        private static void AddPropertyToDictionary<T>(PropertyDescriptor property, object source, Dictionary<string, T> dictionary)
        {
            object value = property.GetValue(source);
            if (IsOfType<T>(value))
            {
                // The check looks at the property's declared type, so a nested data contract
                // object becomes one JSON string value rather than a nested dictionary.
                var dataContractAttribute = TypeDescriptor.GetAttributes(property.PropertyType).OfType<DataContractAttribute>().FirstOrDefault();
                if (dataContractAttribute != null)
                {
                    value = JsonConvert.SerializeObject(value);
                }

                var dataMemberAttribute = property.Attributes.OfType<DataMemberAttribute>().FirstOrDefault();
                if (dataMemberAttribute != null && !string.IsNullOrEmpty(dataMemberAttribute.Name))
                {
                    dictionary.Add(dataMemberAttribute.Name, (T)value);
                }
                else
                {
                    // The ignore attribute is consulted only when no named DataMember is present;
                    // a property with a named DataMember is added even if it is also marked
                    // ignored.
                    var ignoreDataMemberAttribute = property.Attributes.OfType<IgnoreDataMemberAttribute>().FirstOrDefault();
                    if (ignoreDataMemberAttribute != null)
                    {
                        return;
                    }

                    dictionary.Add(property.Name, (T)value);
                }
            }
        }

        private static bool IsOfType<T>(object value)
        {
            return value is T;
        }

        private static void ThrowExceptionWhenSourceArgumentIsNull()
        {
            throw new ArgumentNullException("source", "Unable to convert object to a dictionary. The source object is null.");
        }
    }
}
