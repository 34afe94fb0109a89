using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Class used to help in dealing with xml.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// The target XML namespace.
        /// </summary>
        public const string XMLTargetNamespace = @"http://rpschema.example/RPSchema.xsd";

        /// <summary>
        /// Validates XML against a XSD.
        /// </summary>
        /// <param name="doc">The document to test.</param>
        /// <param name="scheme">The scheme to validate against.</param>
        /// <returns>A collection of validation errors.</returns>
        public static XmlSchemaValidationException[] ValidateXml(XmlDocument doc, Stream scheme)
        {
            // Without a schema stream, validation uses whatever schemas doc already holds; a
            // supplied schema is registered under XMLTargetNamespace.
            if (scheme != null)
                using (XmlReader schemaReader = XmlReader.Create(scheme))
                {
                    doc.Schemas.Add(XmlHelper.XMLTargetNamespace, schemaReader);
                }

            string targetNamespace = string.Format(XmlHelper.XMLTargetNamespace);
            // A document without a root element formats to an empty namespace and so fails the
            // check below.
            string loadedNamespace = string.Format("{0}", doc.DocumentElement?.NamespaceURI);

            // Exact, case-sensitive comparison; a root in any other namespace yields the single
            // not-defined error instead of validation.
            if (loadedNamespace.Equals(targetNamespace))
            {
                var errors = new System.Collections.Generic.List<XmlSchemaValidationException>();
                doc.Validate((obj, vea) =>
                {
                    // Messages naming both GetCredentials and HydraRoutes are dropped whatever
                    // their severity; GetSerializerWithOverrides writes HydraRoutes for
                    // GetCredentialsRequest.
                    if (vea.Message.Contains("GetCredentials") && vea.Message.Contains("HydraRoutes"))
                        return;
                    
                    // Warnings are discarded; only errors are collected, and an empty array means
                    // the document passed.
                    if (vea.Severity == XmlSeverityType.Error) errors.Add(new XmlSchemaValidationException(vea.Message));
                });
                return errors.ToArray();
            }
            return new XmlSchemaValidationException[] { new XmlSchemaValidationException(
                string.Format("XML namespace '{0}' is not defined.", XmlHelper.XMLTargetNamespace))};
        }

        /// <summary>
        /// Deserialize object of a given type from the supplied string.
        /// </summary>
        /// <typeparam name="T">The type to deserialize to.</typeparam>
        /// <param name="value">The value to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        public static T DeserializeObject<T>(string value)
        {
            // The string is encoded as UTF-8; a null value throws ArgumentNullException from
            // GetBytes.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
            {
                return DeserializeObject<T>(stream);
            }
        }

        /// <summary>
        /// Deserialize object of a given type from the supplied stream.
        /// </summary>
        /// <typeparam name="T">The type to deserialize to.</typeparam>
        /// <param name="stream">The stream to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        public static T DeserializeObject<T>(MemoryStream stream)
        {
            var xml = new XmlSerializer(typeof(T));
            using (var reader = XmlReader.Create(stream))
            {
                return (T)xml.Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <param name="value">The value to serialize.</param>
        /// <returns>The serialized object.</returns>
        public static string SerializeObject<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                SerializeObject(stream, value);
                // Serialize leaves the position at the end; without rewinding, ReadToEnd returns
                // an empty string.
                stream.Seek(0, SeekOrigin.Begin);
                using (var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <typeparam name="T">The type of object to serialize.</typeparam>
        /// <param name="stream">The stream to serialize the object to.</param>
        /// <param name="value">The value to serialize.</param>
        public static void SerializeObject<T>(Stream stream, T value)
        {
            var xml = new XmlSerializer(typeof(T));
            xml.Serialize(stream, value);
        }

        /// <summary>
        /// Some classes need special serializers - for now, only GCR needs a serializer with overrides.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static XmlSerializer GetSerializerWithOverrides(Type type)
        {
            var attrOverrides = new XmlAttributeOverrides();
            var attrs = new XmlAttributes();
            // The override replaces the member's XML attributes, so HydraRoutes is serialized even
            // where GetCredentialsRequest marks it ignored.
            attrs.XmlIgnore = false;
            attrOverrides.Add(typeof(RPC.Vpn.GetCredentialsRequest), "HydraRoutes", attrs);

            // The override matters only when type is or contains GetCredentialsRequest; other
            // types serialize as usual.
            return new XmlSerializer(type, attrOverrides);
        }
    }
}
