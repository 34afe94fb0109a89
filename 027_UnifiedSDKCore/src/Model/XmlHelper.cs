/*
 * Checks XML documents against the SDK schema namespace and converts objects to and from XML with
 * XmlSerializer. ValidateXml returns the errors it collects instead of throwing, so an empty array
 * means the document passed. GetSerializerWithOverrides builds a serializer that includes the Body
 * and ClientId members whose validation messages ValidateXml skips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnifiedSDK.Core.RPC.Vpn;

namespace UnifiedSDK.Core.Model;

public static class XmlHelper
{
    public const string XMLTargetNamespace = "http://schemas.vendor.example/RPSchema.xsd";

     public static XmlSchemaValidationException[] ValidateXml(XmlDocument doc, Stream scheme)
    {
        var returnList = new List<XmlSchemaValidationException>();
        // With a null stream no schema is added, and validation uses whatever schemas the document
        // already holds.
        if (scheme != null)
        {
            using (var reader = XmlReader.Create(scheme))
            {
                doc.Schemas.Add(XMLTargetNamespace, reader);
            }
        }

        // A missing root, or a root outside the target namespace, short-circuits with a single
        // exception that has no message, before any schema validation runs.
        if (doc.DocumentElement?.NamespaceURI != XMLTargetNamespace)
        {
            return [new XmlSchemaValidationException()];
        }

       
        doc.Validate((obj, vea) =>
        {
            // Messages that mention both "element" and Body or ClientId are dropped whatever their
            // severity, so problems with those elements never reach the result.
            if (vea.Message.Contains("element") &&
                vea.Message.Contains("Body"))
            {
                return;
            }
            if (vea.Message.Contains("element") &&
                vea.Message.Contains("ClientId"))
            {
                return;
            }
            // Warnings are discarded; only Error severity is collected.
            if (vea.Severity == XmlSeverityType.Error)
            {
                returnList.Add(new XmlSchemaValidationException(vea.Message));
            }
        });

        return returnList.ToArray();
    }
    public static T DeserializeObject<T>(string value)
    {
        using (MemoryStream stream = new(Encoding.UTF8.GetBytes(value)))
            return DeserializeObject<T>(stream);
    }

    public static T DeserializeObject<T>(MemoryStream stream)
    {
        var serializer = new XmlSerializer(typeof(T));
        using (XmlReader reader = XmlReader.Create(stream))
            return (T)serializer.Deserialize(reader);
    }

    public static string SerializeObject<T>(T value)
    {
        using (var ms = new MemoryStream())
        {
            SerializeObject(ms, value);
            // Serialize leaves the position at the end, so the stream must be rewound or ReadToEnd
            // would return an empty string.
            ms.Seek(0, SeekOrigin.Begin);
            using (var sr = new StreamReader(ms))
            {
                return sr.ReadToEnd();
            }
        }
    }

    public static void SerializeObject<T>(Stream stream, T value)
    {
        var serializer = new XmlSerializer(typeof(T));
        serializer.Serialize(stream, value);
    }

    public static XmlSerializer GetSerializerWithOverrides(Type type)
    {
        XmlAttributeOverrides xmlOverrides = new XmlAttributeOverrides();
        XmlAttributes attrs = new XmlAttributes
        {
            XmlIgnore = false
        };

        // overriding XmlIgnore attribute
        xmlOverrides.Add(typeof(GetCredentialsRequest), "Body", attrs);
        xmlOverrides.Add(typeof(StartVpnBaseRequest), "ClientId", attrs);

        return new XmlSerializer(type, xmlOverrides);
    }
}
