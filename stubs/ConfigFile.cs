// Stand-in for Valmebex.Utilities.ConfigFile, the host's configuration file: a real XML file
// beside the database, holding one element per settings section.
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Valmebex.Utilities
{
    public class ConfigFile
    {
        private readonly string m_Path;
        private readonly XmlDocument m_Document = new XmlDocument();

        public ConfigFile(string dataBaseLocation)
        {
            m_Path = dataBaseLocation + ".config";
            if (File.Exists(m_Path))
                m_Document.Load(m_Path);
            else
                m_Document.AppendChild(m_Document.CreateElement("Configuration"));
        }

        public XmlNodeList GetXMLChildNodes(string element)
        {
            XmlElement found = m_Document.DocumentElement[element];
            return found == null ? null : found.ChildNodes;
        }

        public bool GetBoolean(string element, string attribute, bool defaultValue)
        {
            XmlElement found = m_Document.DocumentElement[element];
            bool value;
            return found != null && bool.TryParse(found.GetAttribute(attribute), out value) ? value : defaultValue;
        }

        public void SetBoolean(string element, string attribute, bool value)
        {
            GetXMLElement(element).SetAttribute(attribute, value.ToString());
        }

        public void SetDateTime(string element, string attribute, DateTime value)
        {
            GetXMLElement(element).SetAttribute(attribute, value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        public XmlElement GetXMLElement(string element)
        {
            XmlElement found = m_Document.DocumentElement[element];
            return found ?? (XmlElement)m_Document.DocumentElement.AppendChild(CreateElement(element));
        }

        public XmlElement CreateElement(string name)
        {
            return m_Document.CreateElement(name);
        }

        public XmlAttribute CreateAttribute(string name)
        {
            return m_Document.CreateAttribute(name);
        }

        /// <summary>Stores the element and writes the file; the setters above only change it in memory.</summary>
        public void SetXMLElement(XmlElement element)
        {
            XmlElement old = m_Document.DocumentElement[element.Name];
            if (old == null)
                m_Document.DocumentElement.AppendChild(element);
            else if (old != element)
                m_Document.DocumentElement.ReplaceChild(element, old);
            m_Document.Save(m_Path);
        }
    }
}
