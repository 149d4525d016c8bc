/*
 * Turns XML text into an XMLNode table: the returned document node holds the root element under
 * its tag, each element holds "_name" (its tag), "_text" (its own text, trimmed), "@attr" for each
 * attribute, and one XMLNodeList per child tag with those children in document order.
 */
using System.Text;
using System.Xml;

namespace Init.Update
{
    static class XMLLoader
    {
        public static XMLNode Parse(string content)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(content);
            XMLNode node = new XMLNode();
            AddChildren(node, doc);
            return node;
        }

        private static XMLNode ParseElement(XmlElement element)
        {
            XMLNode node = new XMLNode();
            node["_name"] = element.Name;
            foreach (XmlAttribute attribute in element.Attributes)
            {
                node["@" + attribute.Name] = attribute.Value;
            }
            node["_text"] = AddChildren(node, element);
            return node;
        }

        /// <summary>
        /// Adds the child elements of parent to node, each in the list of its tag, and gives the
        /// parent's own text.
        /// </summary>
        private static string AddChildren(XMLNode node, XmlNode parent)
        {
            StringBuilder text = new StringBuilder();
            foreach (XmlNode child in parent.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null)
                {
                    XMLNodeList list = node[element.Name] as XMLNodeList;
                    if (list == null)
                    {
                        list = new XMLNodeList();
                        node[element.Name] = list;
                    }
                    list.Push(ParseElement(element));
                }
                else if (child is XmlText || child is XmlCDataSection)
                {
                    text.Append(child.Value);
                }
            }
            return text.ToString().Trim();
        }
    }
}
