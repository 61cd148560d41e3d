/*
 * Covers how Settings loads and saves: a one-time import of an older settings.dat, enum names
 * written and read back in camel case, and OPML head values read back. NewRun clears the cached
 * instance so the next Settings.Instance reads from disk, and unless told to keep them deletes
 * both files first. Tests call it between a save and a read to see what actually reached the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SWRS_BGM;
using SWRS_BGM.Opml;
using SWRSLib;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Older settings file beside the program, read only when no new settings file exists.
        /// </summary>
        static readonly string Dat = Path.Combine(Application.StartupPath, "settings.dat");

        /// <summary>
        /// Starts over as a new run of the program would: the next Settings.Instance reads the files.
        /// </summary>
        internal static void NewRun(bool keepSettings = false)
        {
            // Without clearing the private static instance, Settings.Instance would keep returning
            // the object already in memory.
            typeof(Settings).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            if (!keepSettings)
            {
                File.Delete(Settings.FileName);
                File.Delete(Dat);
            }
        }

        /// <summary>
        /// Builds one typed value of the older format, e.g. Value("int", 1000) gives &lt;int
        /// value="1000" /&gt;.
        /// </summary>
        static string Value(string type, object value)
        {
            return string.Format("<{0} value=\"{1}\" />", type, value);
        }

        [Fact]
        public void OldSettingsAreImportedOnce()
        {
            NewRun();
            // An older file with a dat track, a plain music track and an Other element; the import
            // keeps the two tracks only.
            File.WriteAllText(Dat, "<root><MasterVolume>" + Value("double", 0.6) + "</MasterVolume><Musics><array>" +
                "<ThBgmMusic><FileName>" + Value("string", "Stage 1") + "</FileName><DatFile>" + Value("string", "th.dat") + "</DatFile>" +
                "<Volume>" + Value("double", 0.8) + "</Volume><WaveStart>" + Value("int", 1000) + "</WaveStart>" +
                "<LoopPointInBytes>" + Value("int", 200) + "</LoopPointInBytes><WaveLength>" + Value("int", 5000) + "</WaveLength>" +
                "<Scene><array>" + Value("Scene", "TitleVocal") + "</array></Scene><Stages><array>" + Value("Stages", "MistyLake") + "</array></Stages></ThBgmMusic>" +
                "<Music><FileName>" + Value("string", "/music/title.ogg") + "</FileName><Volume>" + Value("double", 1) + "</Volume>" +
                "<LoopPoint>" + Value("double", -1) + "</LoopPoint><Scene><array>" + Value("Scene", "Title") + Value("Scene", "TitleVocal") + "</array></Scene>" +
                "<Stages><array /></Stages></Music><Other /></array></Musics></root>");

            var settings = Settings.Instance;
            Assert.Equal(0.6, settings.Volume);
            // Importing writes the new settings file at once.
            Assert.True(File.Exists(Settings.FileName));

            // A second run reads the saved settings, not the old file.
            File.WriteAllText(Dat, "<root><MasterVolume>" + Value("double", 0.1) + "</MasterVolume></root>");
            // The older file now holds 0.1, yet the volume stays 0.6: the saved settings are read
            // instead, so the import ran only once.
            NewRun(keepSettings: true);
            settings = Settings.Instance;
            Assert.Equal(0.6, settings.Volume);
            Assert.Equal(2, settings.MusicList.Count);

            var dat = settings.MusicList[0];
            Assert.Equal("Stage 1", dat.Name);
            Assert.Equal("th.dat", dat.FileName);
            Assert.Equal(0.8, dat.Volume);
            Assert.Equal(1000, dat.StartPoint);
            Assert.Equal(200, dat.LoopPoint);
            // 5200 differs from WaveLength 5000 by the 200 of LoopPointInBytes.
            Assert.Equal(5200, dat.Length);
            Assert.True(dat.UseLoop);
            // TitleVocal is dropped, leaving the dat entry no scenes, so its scene rule is off.
            Assert.False(dat.UseScene);
            Assert.True(dat.UseStages);
            Assert.Equal(new[] { Stages.MistyLake }, dat.Stages.ToArray());

            var music = settings.MusicList[1];
            // The name comes from the file name without folder or extension.
            Assert.Equal("title", music.Name);
            // A LoopPoint of -1 turns the loop off and is kept as 0.
            Assert.False(music.UseLoop);
            Assert.Equal(0, music.LoopPoint);
            Assert.True(music.UseScene);
            Assert.Equal(new[] { Scene.Title }, music.Scene.ToArray());
            Assert.False(music.UseStages);
        }

        [Fact]
        public void EnumsReadBackFromTheirWrittenNames()
        {
            // Names are matched in camel case; "clearStage" matches no Scene, so ParseEnum throws.
            Assert.Equal(Scene.SelectSenario, Settings.ParseEnum<Scene>("selectSenario"));
            Assert.Equal(Character.Random, Settings.ParseEnum<Character>("random"));
            Assert.Equal(LoopUnits.Samples, Settings.ParseEnum<LoopUnits>("samples"));
            Assert.Throws<ArgumentException>(() => Settings.ParseEnum<Scene>("clearStage"));

            NewRun();
            var entry = new MusicEntry(Settings.Instance.Document.Document) { Name = "a", FileName = "a.wav", LoopUnits = LoopUnits.Samples };
            entry.Characters.Add(new LinqBridge.Tuple<Character, Character>(Character.Random, Character.Utsuho));
            entry.Scene.Add(Scene.Select);
            Settings.Instance.MusicList.Add(entry);
            Settings.Instance.Save();

            NewRun(keepSettings: true);
            var read = Settings.Instance.MusicList.Single();
            Assert.Equal(LoopUnits.Samples, read.LoopUnits);
            Assert.Equal(new[] { Scene.Select }, read.Scene.ToArray());
            Assert.Equal(Character.Random, read.Characters.Single().First);
            Assert.Equal(Character.Utsuho, read.Characters.Single().Second);
            // Contains finds a newly built tuple, so tuples compare by their two characters, not
            // by reference.
            Assert.Contains(new LinqBridge.Tuple<Character, Character>(Character.Random, Character.Utsuho), read.Characters);
        }

        [Fact]
        public void HeadValuesAndDatesReadBack()
        {
            var document = new OpmlDocument();
            var modified = new DateTime(2026, 12, 25, 10, 30, 0);
            document.Title = "BGM";
            document.DateModified = modified;
            var outline = new OpmlOutline(document.Document);
            document.Outlines.Add(outline);
            // An outline never given a creation date reads as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, outline.Created);

            Directory.CreateDirectory(Helpers.Folder);
            string file = Path.Combine(Helpers.Folder, "head.opml");
            document.Save(file);
            var read = new OpmlDocument(file);
            Assert.Equal("BGM", read.Title);
            // Title and modified date survive a save and load unchanged.
            Assert.Equal(modified, read.DateModified);
        }
    }
}
