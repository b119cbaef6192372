/*
 * Converts objects to and from XML strings with XmlSerializer. Any two-parameter generic
 * Dictionary is routed through a flat format instead: a Properties root with one element per key,
 * named after the key, that holds the value in a Value attribute. The dictionary path handles only
 * Dictionary<string, string>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Linq;

namespace Utilities
{
    public static class XmlUtilities
    {
        public static object GetObjectFromXml(Type type, string xmlString)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // Null or empty XML yields null rather than an exception.
            if (string.IsNullOrEmpty(xmlString))
                return null;
            // The name check matches every Dictionary with two type arguments, and the result is
            // always a Dictionary<string, string>.
            if (type.Name == "Dictionary`2")
                return DeserializeDictionaryFromXmlString(xmlString);
            TextReader tr = new StringReader(xmlString);
            XmlSerializer xs = new XmlSerializer(type);
            return xs.Deserialize(tr);
        }

        public static string ObjectToXml(Type type, object obj)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (type.Name == "Dictionary`2")
                return SerializeDictionaryToXmlString(obj as Dictionary<string, string>);
            XmlSerializer xs = new XmlSerializer(type);
            StringBuilder sb = new StringBuilder();
            TextWriter tw = new StringWriter(sb, CultureInfo.InvariantCulture);
            xs.Serialize(tw, obj);
            tw.Close();
            return sb.ToString();
        }

        public static string ObjectToXmlWithRoot(Type type, object obj, string root)
        {
            StringBuilder sb = new StringBuilder();
            TextWriter tw = new StringWriter(sb, CultureInfo.InvariantCulture);
            XmlRootAttribute rootOfList = new XmlRootAttribute(root);
            // The supplied root name replaces the serializer's default root element name, for
            // example to wrap a list under a chosen tag.
            XmlSerializer xs = new XmlSerializer(type, rootOfList);
            XmlTextWriter writer = new XmlTextWriter(tw);
            xs.Serialize(writer, obj);
            return sb.ToString();
        }

        #region Serialize/Deserialize Dictionaries

        /// <summary>
        /// Serialise propertiesDictionary to xml text
        /// </summary>
        public static string SerializeDictionaryToXmlString(Dictionary<string, string> propertiesDictionary)
        {
            var xml = SerializeDictionaryToXml(propertiesDictionary) as XmlNode;
            // For a dictionary with key Speed and value 10, the result is <Properties><Speed
            // Value="10" /></Properties>, with no XML declaration.
            return xml == null ? string.Empty : xml.InnerXml;
        }

        /// <summary>
        /// Serialize propertiesDictionary to xml document
        /// </summary>
        static IXPathNavigable SerializeDictionaryToXml(Dictionary<string, string> propertiesDictionary)
        {
            var xmlDoc = new XmlDocument();
            var rootNode = xmlDoc.CreateElement("Properties");

            foreach(var property in propertiesDictionary)
            {
                // Keys become element names, so a key that is not a valid XML name makes
                // CreateElement throw.
                var node       = xmlDoc.CreateElement(property.Key);
                var attribute  = xmlDoc.CreateAttribute("Value");
                attribute.Value = property.Value;
                node.Attributes.Append(attribute);
                rootNode.AppendChild(node);
            }
            xmlDoc.AppendChild(rootNode);

            return xmlDoc;
        }

        /// <summary>
        /// Deserialize properties to Dictionary from string (XML format)
        /// </summary>
        public static Dictionary<string, string> DeserializeDictionaryFromXmlString(string xmlPropertiesString)
        {
            var xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the input are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlPropertiesString);
            return DeserializeDictionaryFromXml(xmlDoc);
        }

        /// <summary>
        /// Deserialize properties to Dictionary from XML document
        /// </summary>
        static Dictionary<string, string> DeserializeDictionaryFromXml(IXPathNavigable xml)
        {
            if (xml == null)
                throw new ArgumentNullException("xml");

            // FirstChild is taken as the Properties element, so a leading XML declaration or
            // comment would be read as the root instead. Each child's name becomes a key, so
            // duplicate element names throw ArgumentException. Non-element children such as text
            // have null Attributes and map to null, and an element lacking a Value attribute
            // throws NullReferenceException.
            return ((XmlNode)xml).FirstChild.ChildNodes.Cast<XmlNode>().ToDictionary(node => node.Name, 
            node => node.Attributes != null
            ? node.Attributes["Value"].Value
            : null);
        }


        #endregion
    }
}
