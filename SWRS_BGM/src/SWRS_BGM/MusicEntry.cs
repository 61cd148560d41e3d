/*
 * Wraps one OPML outline element as a music entry and keeps every setting in that element instead
 * of in fields. Name and FileName map to the outline's title and text. Each scalar property reads
 * or writes one named attribute, and a default is used when the lookup gives null. Scene, Stages
 * and Characters wrap child outlines, found through Settings.GetOutline, in cached
 * ElementCollections.
 */
namespace SWRS_BGM
{
    using LinqBridge;
    using SWRS_BGM.Opml;
    using System.Linq;
    using System.Xml;

    public sealed class MusicEntry
    {
        /// <summary>
        /// Set only by the constructor; every property reads and writes through this outline's
        /// element, so two entries over one outline see each other's changes.
        /// </summary>
        public OpmlOutline Outline { get; private set; }
        public string Name { get { return this.Outline.Title; } set { this.Outline.Title = value; } }
        public string FileName { get { return this.Outline.Text; } set { this.Outline.Text = value; } }

        /// <summary>
        /// A missing attribute reads as 0; double.Parse and the setter's ToString both use the
        /// current culture, so the stored text follows that number format.
        /// </summary>
        public double LoopPoint { get { return double.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "loopPoint") ?? 0.ToString()); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "loopPoint", value.ToString()); } }
        /// <summary>
        /// A missing loopUnits reads as Seconds; the setter stores the name through
        /// GetFirstLowerCasedName, and Settings.ParseEnum reads it back.
        /// </summary>
        public LoopUnits LoopUnits { get { return Settings.ParseEnum<LoopUnits>(OpmlDocument.GetAttributeValue(this.Outline.Element, "loopUnits") ?? LoopUnits.Seconds.ToString()); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "loopUnits", OpmlDocument.GetFirstLowerCasedName(value.ToString())); } }
        public int StartPoint { get { return int.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "startPoint") ?? 0.ToString()); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "startPoint", value.ToString()); } }
        public int Length { get { return int.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "length") ?? 0.ToString()); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "length", value.ToString()); } }
        /// <summary>
        /// A missing volume reads as 1.
        /// </summary>
        public double Volume { get { return double.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "volume") ?? 1d.ToString()); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "volume", value.ToString()); } }

        /// <summary>
        /// Defaults to true, unlike the Use* flags below, which default to false; bool.Parse
        /// ignores case, so text written through GetFirstLowerCasedName still parses back.
        /// </summary>
        public bool ReselectImmediately { get { return bool.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "reselectImmediately") ?? bool.TrueString); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "reselectImmediately", OpmlDocument.GetFirstLowerCasedName(value.ToString())); } }
        public bool UseScene { get { return bool.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "useScene") ?? bool.FalseString); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "useScene", OpmlDocument.GetFirstLowerCasedName(value.ToString())); } }
        public bool UseCharacters { get { return bool.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "useCharacters") ?? bool.FalseString); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "useCharacters", OpmlDocument.GetFirstLowerCasedName(value.ToString())); } }
        public bool UseStages { get { return bool.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "useStages") ?? bool.FalseString); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "useStages", OpmlDocument.GetFirstLowerCasedName(value.ToString())); } }
        public bool UseLoop { get { return bool.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "useLoop") ?? bool.FalseString); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "useLoop", OpmlDocument.GetFirstLowerCasedName(value.ToString())); } }
        public bool UseFantasyHeaven { get { return bool.Parse(OpmlDocument.GetAttributeValue(this.Outline.Element, "useFantasyHeaven") ?? bool.FalseString); } set { OpmlDocument.SetAttributeValue(this.Outline.Element, "useFantasyHeaven", OpmlDocument.GetFirstLowerCasedName(value.ToString())); } }

        /// <summary>
        /// Null until Scene is first read, then holds the collection for later reads.
        /// </summary>
        private ElementCollection<SWRSLib.Scene> scene;
        public ElementCollection<SWRSLib.Scene> Scene
        {
            get
            {
                // Later reads return the cached instance without rebuilding it from the outline.
                if (this.scene != null)
                    return this.scene;
                var outline = Settings.GetOutline(this.Outline, "scene");
                // The factory creates a child outline in the same owner document with the enum
                // name as its text; Select is deferred, so ParseEnum runs only when
                // ElementCollection enumerates the existing children.
                return this.scene = new ElementCollection<SWRSLib.Scene>(outline, a => new OpmlOutline(outline.Element.OwnerDocument) { Text = OpmlDocument.GetFirstLowerCasedName(a.ToString()) }, outline.Outlines.Select(i => Settings.ParseEnum<SWRSLib.Scene>(i.Text)));
            }
        }

        private ElementCollection<SWRSLib.Stages> stages;
        public ElementCollection<SWRSLib.Stages> Stages
        {
            get
            {
                if (this.stages != null)
                    return this.stages;
                var outline = Settings.GetOutline(this.Outline, "stages");
                // Follows the same pattern as Scene, over the "stages" child outline.
                return this.stages = new ElementCollection<SWRSLib.Stages>(outline, a => new OpmlOutline(outline.Element.OwnerDocument) { Text = OpmlDocument.GetFirstLowerCasedName(a.ToString()) }, outline.Outlines.Select(i => Settings.ParseEnum<SWRSLib.Stages>(i.Text)));
            }
        }

        private ElementCollection<Tuple<SWRSLib.Character, SWRSLib.Character>> characters;
        public ElementCollection<Tuple<SWRSLib.Character, SWRSLib.Character>> Characters
        {
            get
            {
                if (this.characters != null)
                    return this.characters;
                var outline = Settings.GetOutline(this.Outline, "characters");
                // Each pair is stored as one child text joined by '-', so values x and y give
                // "x-y"; reading splits on '-' and takes the first and last pieces, so "x-y"
                // yields (x, y) and text with no dash yields the same value twice.
                return this.characters = new ElementCollection<Tuple<SWRSLib.Character, SWRSLib.Character>>(outline, a => new OpmlOutline(outline.Element.OwnerDocument) { Text = OpmlDocument.GetFirstLowerCasedName(a.First.ToString()) + '-' + OpmlDocument.GetFirstLowerCasedName(a.Second.ToString()) }, outline.Outlines.Select(i => new { outline = i, values = i.Text.Split('-') }).Select(a => new Tuple<SWRSLib.Character, SWRSLib.Character>(Settings.ParseEnum<SWRSLib.Character>(a.values.First()), Settings.ParseEnum<SWRSLib.Character>(a.values.Last()))));
            }
        }

        public MusicEntry(OpmlOutline outline)
        {
            this.Outline = outline;
        }

        /// <summary>
        /// Creates a new outline from the document and wraps it.
        /// </summary>
        public MusicEntry(XmlDocument document) : this(new OpmlOutline(document))
        {
        }
    }
}
