/*
 * Keeps an OPML 2.0 outline in an XmlDocument, either built new with empty head and body or loaded
 * from a file, and exposes head fields as properties backed by child elements. Static helpers read
 * a missing or empty value as null and write null by removing the node; dates use
 * DateTime.MinValue the same way. Outlines builds an ElementCollection over the body's outline
 * elements, and that collection mirrors each insert, replace, remove and clear onto the XML
 * children of its parent element. Save writes the document as tab-indented UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.Globalization;
using SWRS_BGM.Compatibility;

namespace SWRS_BGM.Opml
{
    public sealed class OpmlDocument : IOpmlElement
    {
        /// <summary>
        /// Builds the smallest OPML skeleton, so Head and Body exist on a new document.
        /// </summary>
        public OpmlDocument()
        {
            Document = new XmlDocument();
            Document.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
                             "<opml version=\"2.0\">\r\n" +
                             "</opml>");
            Root = Document.DocumentElement;
            Root.AppendChild(Head = Document.CreateElement("head"));
            Root.AppendChild(Body = Document.CreateElement("body"));
        }
        
        public OpmlDocument(string file)
        {
            Document = new XmlDocument();
            Document.Load(file);
            Root = Document.DocumentElement;
            Head = Root.Element("head");
            Body = Root.Element("body");
        }
        
        /// <summary>
        /// Written with the invariant culture; zz gives the hour offset with its sign and the
        /// literal 00 follows, so an offset of +09:00 is written as +0900.
        /// </summary>
        const string dateTimeFormat = "ddd, dd MMM yyyy HH':'mm':'ss zz'00'";
        
        public static string GetFirstLowerCasedName(string name)
        {
            // Only the first character is lowered, so "OwnerName" becomes "ownerName"; an empty
            // string comes back unchanged.
            if (name.Length == 0)
                return name;
            else if (name.Length == 1)
                return name.ToLower();
            else
                return name.Substring(0, 1).ToLower() + name.Substring(1);
        }
        
        public static string GetElementValue(XmlElement parent, string name)
        {
            // Only the first matching child is read; empty text and a missing element both give
            // null.
            var e = parent.Elements(name).FirstOrDefault();
            return e != null && !string.IsNullOrEmpty(e.InnerText) ? e.InnerText : null;
        }
        
        public static void SetElementValue(XmlElement parent, string name, string value)
        {
            var e = parent.Elements(name).FirstOrDefault();
            // A null value removes the element, and leaves an absent one absent.
            if (value == null && e == null)
                return;
            if (value == null && e != null)
            {
                e.ParentNode.RemoveChild(e);
            }
            else if (e == null)
            {
                e = parent.OwnerDocument.CreateElement(name);
                e.InnerText = value;
                parent.AppendChild(e);
            }
            else
                e.InnerText = value;
        }
        
        public static void SetElementValue(XmlElement parent, string name, DateTime value)
        {
            // DateTime.MinValue means no date and removes the element.
            SetElementValue(parent, name, value == DateTime.MinValue ? null : value.ToString(dateTimeFormat, CultureInfo.InvariantCulture));
        }
        
        public static string GetAttributeValue(XmlElement parent, string name)
        {
            var a = parent.Attribute(name);
            return a != null && !string.IsNullOrEmpty(a.Value) ? a.Value : null;
        }
        
        public static void SetAttributeValue(XmlElement parent, string name, string value, bool allowEmpty)
        {
            var a = parent.Attribute(name);
            // With allowEmpty, null is stored as an empty attribute. Without it, null removes the
            // attribute or leaves it absent.
            if (!allowEmpty && value == null && a == null)
                return;
            if (!allowEmpty && value == null && a != null)
                parent.Attributes.Remove(a);
            else if (a == null)
            {
                a = parent.OwnerDocument.CreateAttribute(name);
                a.Value = value ?? string.Empty;
                parent.Attributes.Append(a);
            }
            else
                a.Value = value ?? string.Empty;
        }
        
        public static void SetAttributeValue(XmlElement parent, string name, DateTime value)
        {
            // Goes through the three-argument overload, so allowEmpty is false and MinValue
            // removes the attribute.
            SetAttributeValue(parent, name, value == DateTime.MinValue ? null : value.ToString(dateTimeFormat, CultureInfo.InvariantCulture));
        }
        
        public static void SetAttributeValue(XmlElement parent, string name, string value)
        {
            SetAttributeValue(parent, name, value, false);
        }
        
        public void Save(string fileName)
        {
            // The using block closes the file even when Document.Save throws.
            using (var writer = new XmlTextWriter(fileName, Encoding.UTF8))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                // One tab for each level of nesting.
                writer.Indentation = 1;
                writer.IndentChar = '\t';
                Document.Save(writer);
            }
        }
        
        public XmlDocument Document { get; private set; }
        
        public XmlElement Root { get; private set; }

        public XmlElement Head { get; private set; }
        
        public XmlElement Body { get; private set; }
        
        public string Title
        {
            get { return GetElementValue(Head, "title"); }
            set { SetElementValue(Head, "title", value); }
        }
        
        public string OwnerName
        {
            get { return GetElementValue(Head, "ownerName"); }
            set { SetElementValue(Head, "ownerName", value); }
        }
        
        public string OwnerEmail
        {
            get { return GetElementValue(Head, "ownerEmail"); }
            set { SetElementValue(Head, "ownerEmail", value); }
        }
        
        public DateTime DateModified
        {
            // A missing date parses MinValue's text, giving DateTime.MinValue. Both are parsed
            // with InvariantCulture, the culture the dates are written in.
            get { return DateTime.Parse(GetElementValue(Head, "dateModified") ?? DateTime.MinValue.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
            set { SetElementValue(Head, "dateModified", value); }
        }
        
        public DateTime DateCreated
        {
            get { return DateTime.Parse(GetElementValue(Head, "dateCreated") ?? DateTime.MinValue.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
            set { SetElementValue(Head, "dateCreated", value); }
        }
        
        /// <summary>
        /// For the document the container of outlines is Body, so top-level outlines are added
        /// there.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                return Body;
            }
        }

        public ElementCollection<OpmlOutline> Outlines
        {
            get
            {
                // Each read builds a new collection and new OpmlOutline wrappers; T is already
                // OpmlOutline, so the converter passes items through unchanged.
                return new ElementCollection<OpmlOutline>(this, a => a, Element.Elements("outline").Select(i => new OpmlOutline(i)));
            }
        }
    }
    
    /// <summary>
    /// Pairs list index i with the i-th element of parent.Element.Elements(), and creator gives the
    /// OpmlOutline whose Element is written to the XML.
    /// </summary>
    public sealed class ElementCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        public ElementCollection(IOpmlElement parent, Func<T, OpmlOutline> creator)
        {
            this.parent = parent;
            this.creator = creator;
        }
        
        public ElementCollection(IOpmlElement parent, Func<T, OpmlOutline> creator, IEnumerable<T> collection)
            : base(collection.ToList())
        {
            this.parent = parent;
            this.creator = creator;
        }
        
        private Func<T, OpmlOutline> creator;
        private IOpmlElement parent;
        
        protected override void InsertItem(int index, T item)
        {
            // The base list changes first. An index at or past the current element count appends;
            // otherwise the new element goes before the one now at index, so it lands at that same
            // index.
            base.InsertItem(index, item);
            if (index >= parent.Element.Elements().Count())
                parent.Element.AppendChild(creator(item).Element);
            else
                parent.Element.InsertBefore(creator(item).Element, parent.Element.Elements().ElementAt(index));
        }
        
        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            // The element at the same index is swapped for the new item's element.
            var element = parent.Element.Elements().ElementAt(index);
            element.ParentNode.ReplaceChild(creator(item).Element, element);
        }
        
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            // The element at the same index is removed, so list and XML stay the same length.
            var element = parent.Element.Elements().ElementAt(index);
            element.ParentNode.RemoveChild(element);
        }
        
        protected override void ClearItems()
        {
            base.ClearItems();
            // XmlElement.RemoveAll also drops attributes, so they are saved first and re-appended;
            // only child nodes go.
            List<XmlAttribute> attr = parent.Element.Attributes.Cast<XmlAttribute>().ToList();
            parent.Element.RemoveAll();
            foreach (var a in attr)
                parent.Element.Attributes.Append(a);
        }
        
        public void AddRange(IEnumerable<T> items)
        {
            // Each item goes through Add and therefore InsertItem, so every one also reaches the
            // XML.
            foreach (var item in items)
                Add(item);
        }
    }
}
