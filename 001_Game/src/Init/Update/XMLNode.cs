/*
 * One element of a parsed XML document as a table (see XMLLoader): "_name", "_text", "@attr" and
 * one XMLNodeList per child tag. A missing key reads as null. GetNode walks "tag>index" pairs, and
 * GetXml writes the tree back as XML text that XMLLoader.Parse reads again.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Init.Update
{
    class XMLNode
    {
        private Dictionary<string, object> m_entries = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                object value;
                m_entries.TryGetValue(key, out value);
                return value;
            }
            set
            {
                m_entries[key] = value;
            }
        }

        /// <summary>
        /// "root>0>parent>0" gives the first parent element in the first root element; null when
        /// a tag or an index is missing on the way.
        /// </summary>
        public XMLNode GetNode(string path)
        {
            string[] steps = path.Split('>');
            XMLNode node = this;
            for (int i = 0; i + 1 < steps.Length && node != null; i += 2)
            {
                XMLNodeList list = node[steps[i]] as XMLNodeList;
                int index = int.Parse(steps[i + 1]);
                node = list != null && index < list.Count ? list[index] : null;
            }
            return node;
        }

        public XMLNodeList GetNodeList(string tag)
        {
            return this[tag] as XMLNodeList;
        }

        public string GetValue(string key)
        {
            return this[key] as string;
        }

        public string GetXml()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                // The document node has no tag of its own: only its elements are written.
                if (this["_name"] != null)
                {
                    WriteElement(writer);
                }
                else
                {
                    WriteChildren(writer);
                }
            }
            return sb.ToString();
        }

        private void WriteElement(XmlWriter writer)
        {
            writer.WriteStartElement((string)this["_name"]);
            foreach (KeyValuePair<string, object> entry in m_entries)
            {
                if (entry.Key.StartsWith("@"))
                {
                    writer.WriteAttributeString(entry.Key.Substring(1), entry.Value as string);
                }
            }
            string text = this["_text"] as string;
            if (!string.IsNullOrEmpty(text))
            {
                writer.WriteString(text);
            }
            WriteChildren(writer);
            writer.WriteEndElement();
        }

        private void WriteChildren(XmlWriter writer)
        {
            foreach (object value in m_entries.Values)
            {
                XMLNodeList list = value as XMLNodeList;
                if (list != null)
                {
                    foreach (XMLNode child in list)
                    {
                        child.WriteElement(writer);
                    }
                }
            }
        }
    }
}
