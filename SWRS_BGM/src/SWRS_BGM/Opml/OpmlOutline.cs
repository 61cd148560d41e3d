/*
 * Wraps one OPML outline XmlElement and exposes its attributes as typed properties. Each property
 * reads and writes straight through to the element via OpmlDocument.GetAttributeValue and
 * SetAttributeValue, so the XML is the only store of state. Child outlines are wrapped into an
 * ElementCollection on first access and then cached. Equals, GetHashCode and the == and !=
 * operators all compare the wrapped XmlElement by reference. Two wrappers of the same node are
 * therefore equal, while separate elements with identical attributes are not.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using SWRS_BGM.Compatibility;

namespace SWRS_BGM.Opml {
    /// <summary>
    /// Outlineデータクラス。
    /// </summary>
    public sealed class OpmlOutline : IOpmlElement, IEquatable<OpmlOutline> {
        #region フィールド
        /// <summary>
        /// Outineを格納するコレクション。
        /// </summary>
        private ElementCollection<OpmlOutline> outlines;
        #endregion
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="document"><c>XmlDocument</c>。</param>
        public OpmlOutline(XmlDocument document) : this(document.CreateElement("outline")) {
            // A new outline gets a "text" attribute from the start, so the element carries it even
            // before Text is assigned.
            this.Element.Attributes.Append(document.CreateAttribute("text"));
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="element"><c>XmlElement</c>。</param>
        public OpmlOutline(XmlElement element) {
            // Every property reads or writes this element, so it must be non-null before any
            // property is used.
            this.Element = element;
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// この要素を表すXMLデータを取得します。
        /// </summary>
        public XmlElement Element { get; private set; }

        /// <summary>
        /// 子要素となる<c>OpmlOutline</c>を格納するコレクションを取得します。
        /// </summary>
        public ElementCollection<OpmlOutline> Outlines {
            get {
                // The collection is built once from the child "outline" elements present at the
                // first call and then reused; children added to the XML afterwards by other code
                // are not re-scanned here.
                if(this.outlines != null)
                    return this.outlines;
                // This outline is passed as the owner, together with an identity selector, and
                // each child element gets its own new OpmlOutline wrapper.
                return this.outlines = new ElementCollection<OpmlOutline>(this, (a) => a, from i in this.Element.Elements("outline")
                                                                                          select new OpmlOutline(i));
            }
        }

        /// <summary>
        /// この<c>OpmlOutline</c>で定義されるOPMLドキュメントのデータを取得または設定します。
        /// </summary>
        public string Value {
            get { return OpmlDocument.GetAttributeValue(this.Element, "value"); }
            // Value and Text pass an extra true argument to SetAttributeValue that Title,
            // Description and Type do not; its effect is defined in OpmlDocument.
            set { OpmlDocument.SetAttributeValue(this.Element, "value", value, true); }
        }

        /// <summary>
        /// この<c>OpmlOutline</c>の内容を表示するときのテキストを取得または設定します。
        /// </summary>
        public string Text {
            get { return OpmlDocument.GetAttributeValue(this.Element, "text"); }
            set { OpmlDocument.SetAttributeValue(this.Element, "text", value, true); }
        }

        /// <summary>
        /// この<c>OpmlOutline</c>のタイトルを取得または設定します。
        /// </summary>
        public string Title {
            get { return OpmlDocument.GetAttributeValue(this.Element, "title"); }
            set { OpmlDocument.SetAttributeValue(this.Element, "title", value); }
        }

        /// <summary>
        /// この<c>OpmlOutline</c>の説明を取得または設定します。
        /// </summary>
        public string Description {
            get { return OpmlDocument.GetAttributeValue(this.Element, "description"); }
            set { OpmlDocument.SetAttributeValue(this.Element, "description", value); }
        }

        /// <summary>
        /// この<c>OpmlOutline</c>の種類を取得または設定します。
        /// </summary>
        public string Type {
            get { return OpmlDocument.GetAttributeValue(this.Element, "type"); }
            set { OpmlDocument.SetAttributeValue(this.Element, "type", value); }
        }

        /// <summary>
        /// この<c>OpmlOutline</c>で定義されるWebページのURL。
        /// 省略可能。
        /// </summary>
        public Uri HtmlUrl { get { string val = OpmlDocument.GetAttributeValue(this.Element, "htmlUrl"); return val != null ? new Uri(val) : null; } set { OpmlDocument.SetAttributeValue(this.Element, "htmlUrl", value == null ? null : value.AbsoluteUri); } }
        /// <summary>
        /// この<c>OpmlOutline</c>で定義されるXMLファイルのURL。
        /// 省略可能。
        /// </summary>
        public Uri XmlUrl { get { string val = OpmlDocument.GetAttributeValue(this.Element, "xmlUrl"); return val != null ? new Uri(val) : null; } set { OpmlDocument.SetAttributeValue(this.Element, "xmlUrl", value == null ? null : value.AbsoluteUri); } }
        /// <summary>
        /// この<c>OpmlOutline</c>のURL。
        /// 省略可能。
        /// </summary>
        public Uri Url { get { string val = OpmlDocument.GetAttributeValue(this.Element, "url"); return val != null ? new Uri(val) : null; } set { OpmlDocument.SetAttributeValue(this.Element, "url", value == null ? null : value.AbsoluteUri); } }

        /// <summary>
        /// この<c>OpmlOutline</c>が作成された日付を取得または設定します。
        /// </summary>
        public DateTime Created { get { return DateTime.Parse(OpmlDocument.GetAttributeValue(this.Element, "created") ?? DateTime.MinValue.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); } set { OpmlDocument.SetAttributeValue(this.Element, "created", value); } }
        #endregion
        #region 演算子オーバーロード
        /// <summary>
        /// 値の等価性を比較します。
        /// </summary>
        /// <param name="other">比較対象。</param>
        /// <returns>等価の場合は<b>true</b>。</returns>
        public bool Equals(OpmlOutline other) {
            // A null argument is never equal to an existing instance.
            if(object.Equals(other, null))
                return false;
            // XmlElement does not overload ==, so this is a reference comparison of the wrapped
            // nodes.
            return other.Element == this.Element;
        }

        /// <summary>
        /// ハッシュ値を取得します。
        /// </summary>
        /// <returns>ハッシュ値。</returns>
        public override int GetHashCode() {
            // Hashing the wrapped element keeps the hash consistent with Equals: wrappers of the
            // same node give the same hash.
            return this.Element.GetHashCode();
        }

        /// <summary>
        /// 値の等価性を比較します。
        /// </summary>
        /// <param name="obj">比較対象。</param>
        /// <returns>等価の場合は<b>true</b>。</returns>
        public override bool Equals(object obj) {
            // An obj that is not an OpmlOutline falls through to Object.Equals. That is reference
            // equality, so it returns false for any other type and for null.
            if(obj is OpmlOutline)
                return this.Element == ((OpmlOutline)obj).Element;
            return base.Equals(obj);
        }

        /// <summary>
        /// a と b が等しいかを調べます。
        /// </summary>
        /// <param name="a">比較対象 a。</param>
        /// <param name="b">比較対象 b。</param>
        /// <returns>a と b が等しいならば<b>true</b>。</returns>
        public static bool operator ==(OpmlOutline a, OpmlOutline b) {
            // object.Equals is used instead of == to avoid recursing into this operator. For
            // example, null == null gives true, and null == outline gives false.
            if(object.Equals(a, null))
                return object.Equals(b, null);
            else if(object.Equals(b, null))
                return object.Equals(a, null);
            // Both operands are non-null here, so the element comparison in Equals decides the
            // result.
            return a.Equals(b);
        }
        /// <summary>
        /// a と b が異なるかを調べます。
        /// </summary>
        /// <param name="a">比較対象 a。</param>
        /// <param name="b">比較対象 b。</param>
        /// <returns>a と b が異なるならば<b>true</b>。</returns>
        public static bool operator !=(OpmlOutline a, OpmlOutline b) {
            // Mirrors operator ==: with exactly one side null the result is true, and with both
            // sides null it is false.
            if(object.Equals(a, null))
                return !object.Equals(b, null);
            else if(object.Equals(b, null))
                return !object.Equals(a, null);
            return !a.Equals(b);
        }
        #endregion
    }
}
