using System.Xml;

namespace SWRS_BGM.Opml
{
    /// <summary>
    /// An OPML node whose element holds child outlines.
    /// </summary>
    public interface IOpmlElement
    {
        XmlElement Element { get; }
    }
}
