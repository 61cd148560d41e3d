/*
 * Extension methods on XmlElement that find direct child elements by name and read attributes, so
 * calls can chain, as when reading a child's value attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SWRS_BGM.Compatibility
{
    /// <summary>
    ///  Adds additional methods to XmlElement that emulate the XLinq
    ///  library functionality.
    /// </summary>
    public static class XLinq
    {
        /// <summary>
        /// Throws if no child has this name or the child lacks a value attribute.
        /// </summary>
        public static string ElementValueAttribute(this XmlElement parent, string name)
        {
            return parent.Element(name).AttributeValue("value");
        }
        public static XmlElement Element(this XmlElement parent, string name)
        {
            // First throws InvalidOperationException when nothing matches; among duplicates, only
            // the first is returned.
            return parent.Elements(name).First();
        }
        public static IEnumerable<XmlElement> Elements(this XmlElement parent)
        {
            return parent.ChildNodes.OfType<XmlElement>();
        }
        public static IEnumerable<XmlElement> Elements(this XmlElement parent, string name)
        {
            // Compares the qualified Name, so prefixed elements need their prefix; only direct
            // children are searched, lazily.
            return parent.ChildNodes.OfType<XmlElement>().Where(a => a.Name == name);
        }
        public static XmlAttribute Attribute(this XmlElement parent, string name)
        {
            return parent.GetAttributeNode(name);
        }
        public static string AttributeValue(this XmlElement parent, string name)
        {
            // A missing attribute gives a null node, so this throws NullReferenceException.
            return parent.Attribute(name).Value;
        }
    }
}
