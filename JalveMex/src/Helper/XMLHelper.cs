/*
 * Converts objects to and from XML text with XmlSerializer for the type given as T. SerializerXml
 * writes into a memory stream and reads it back as a string. DecodeXML reads text through an
 * XmlReader that rejects DTDs before deserializing. Both let any exception propagate to the
 * caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace JalveMex.Helper
{
    public static class XMLHelper
    {
        /// <summary>
        /// 序列化一个对象为XML并返回
        /// </summary>
        public static string SerializerXml<T>(T obj)
        {
            try
            {
                var serializer = new MemoryStream();
                var xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(serializer, obj);
                // The stream must be rewound after Serialize leaves it at the end; without this
                // ReadToEnd would return an empty string.
                serializer.Position = 0;
                var sr = new StreamReader(serializer);
                var xmlData = sr.ReadToEnd();
                sr.Dispose();
                serializer.Dispose();
                return xmlData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 解析XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static T DecodeXML<T>(string xml)
        {
            try
            {
                using (var sr = new StringReader(xml))
                {
                    // DTD processing is prohibited and no resolver is set, so a document that
                    // declares a DTD makes the reader throw XmlException instead of processing it.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (var reader = XmlReader.Create(sr, settings))
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(T));
                        // Text that does not match the shape of T makes Deserialize throw
                        // InvalidOperationException, which the catch block throws again to the
                        // caller.
                        return (T)xs.Deserialize(reader);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
