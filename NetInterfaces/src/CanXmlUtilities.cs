/*
 * Converts arrays of CanIdContent entries, each holding four strings, to an XML string and reads
 * them back into a list. SerializeToXmlString creates an IdSettings root, then calls
 * SerializePropertiesToXml once per entry. That method appends a CanId element whose InId,
 * InCount, OutId and OutCount children each carry their text in a Value attribute built by
 * buildNode. DeserializePropertiesFromXml reads the same shape, so serialized output comes back
 * with the same entries in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace NetInterfaces
{
    public class CanXmlUtilities
    {
        public static void SerializePropertiesToXml(XmlDocument xml, CanIdContent content)
        {
            var canIdNode = xml.CreateElement("CanId");
            canIdNode.AppendChild(buildNode(xml, "InId", content.InId));
            canIdNode.AppendChild(buildNode(xml, "InCount", content.InCount));
            canIdNode.AppendChild(buildNode(xml, "OutId", content.OutId));
            canIdNode.AppendChild(buildNode(xml, "OutCount", content.OutCount));

            // Appends to the document's first child, so the caller must add the root element
            // first; on an empty document FirstChild is null and this line throws.
            xml.FirstChild.AppendChild(canIdNode);
        }

        internal static XmlNode buildNode(XmlDocument xml, string key, string val)
        {
            var node = xml.CreateElement(key);
            var attr = xml.CreateAttribute("Value");
            attr.Value = val;
            node.Attributes.Append(attr);

            return node;
        }

        public static List<CanIdContent> DeserializePropertiesFromXml(string xmlString)
        {
            var rc = new List<CanIdContent>();
            var xml = new XmlDocument();
            xml.LoadXml(xmlString);
            XmlNode root = xml;
            // Every child of the first document node is tried, whatever its element name, and a
            // child lacking any of the four parts is skipped silently. A leading XML declaration
            // would itself be FirstChild and yield an empty list. A missing Value attribute reads
            // as an empty string.
            rc.AddRange(from XmlNode node in root.FirstChild.ChildNodes
                let xmlElement = node["InId"]
                where xmlElement != null
                let element = node["InCount"]
                where element != null
                let xmlElement1 = node["OutId"]
                where xmlElement1 != null
                let element1 = node["OutCount"]
                where element1 != null
                select new CanIdContent
                {
                    InId = xmlElement.GetAttribute("Value"),
                    InCount = element.GetAttribute("Value"),
                    OutId = xmlElement1.GetAttribute("Value"),
                    OutCount = element1.GetAttribute("Value")
                });
            return rc;
        }

        public class CanIdContent
        {
            public string InId { get; set; }
            public string InCount { get; set; }
            public string OutId { get; set; }
            public string OutCount { get; set; }
        }

        public static string SerializeToXmlString(CanIdContent[] canIdContentIds)
        {
            var xml = new XmlDocument();
            var canIdSettings = xml.CreateElement("IdSettings");
            xml.AppendChild(canIdSettings);

            // An empty array gives only the empty IdSettings root, and a null array throws at the
            // foreach.
            foreach (var canIdContentId in canIdContentIds)
            {
                SerializePropertiesToXml(xml, canIdContentId);
            }

            return xml.InnerXml;
        }
    }
}
