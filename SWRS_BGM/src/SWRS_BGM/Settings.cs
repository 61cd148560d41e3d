using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SWRS_BGM.Opml;

namespace SWRS_BGM
{
    /// <summary>
    /// The program's settings: the track list as outlines of an OPML document's body and the
    /// master volume as an attribute of its head, saved beside the program.
    /// </summary>
    public sealed class Settings
    {
        private static readonly object instanceLock = new object();
        private static Settings instance;

        public static Settings Instance
        {
            get
            {
                lock (instanceLock)
                {
                    return instance ?? (instance = new Settings());
                }
            }
        }

        public static string FileName
        {
            get { return Path.Combine(Application.StartupPath, "settings.opml"); }
        }

        private Settings()
        {
            bool exists = File.Exists(FileName);
            this.Document = exists ? new OpmlDocument(FileName) : new OpmlDocument();
            this.MusicList = new ElementCollection<MusicEntry>(this.Document, a => a.Outline,
                this.Document.Outlines.Select(i => new MusicEntry(i)));

            // The old settings.dat is imported once, on the first start without a settings file.
            if (!exists && LegacySettingsLoader.Load(this))
                this.Save();
        }

        public OpmlDocument Document { get; private set; }

        public ElementCollection<MusicEntry> MusicList { get; private set; }

        /// <summary>
        /// The master volume, 0 to 1; 1 when never set. Saved when set, so the next start reads it.
        /// </summary>
        public double Volume
        {
            get { return double.Parse(OpmlDocument.GetAttributeValue(this.Document.Head, "volume") ?? 1d.ToString()); }
            set
            {
                OpmlDocument.SetAttributeValue(this.Document.Head, "volume", value.ToString());
                this.Save();
            }
        }

        public void Save()
        {
            this.Document.Save(FileName);
        }

        /// <summary>
        /// Parses an enum name regardless of case, so the lower-cased first letters written to
        /// the outlines read back.
        /// </summary>
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Returns the child outline of parent whose text is name, adding it when there is none.
        /// </summary>
        public static OpmlOutline GetOutline(OpmlOutline parent, string name)
        {
            var outline = parent.Outlines.FirstOrDefault(i => i.Text == name);
            if (outline == null)
                parent.Outlines.Add(outline = new OpmlOutline(parent.Element.OwnerDocument) { Text = name });
            return outline;
        }
    }
}
