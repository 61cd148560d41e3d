/*
 * Reads a settings.dat XML file from the application's startup folder into an existing Settings
 * object, returning false without changes if the file is absent. Each child of the root is handled
 * by name: MasterVolume sets the volume, and each entry under Musics becomes a MusicEntry added to
 * MusicList. Other element names are ignored.
 */
using System;
using System.IO;
using System.Xml;
using SWRS_BGM.Compatibility;
using SounDecoder;
using System.Collections.Generic;
using SWRSLib;
using System.Linq;
namespace SWRS_BGM
{
	public static class LegacySettingsLoader
	{
		public static bool Load(Settings settings) {
			var filename = Path.Combine(System.Windows.Forms.Application.StartupPath, "settings.dat");
			if(!File.Exists(filename)) {
				return false;
			}
			var document = new XmlDocument();
			// A null resolver keeps the loader from fetching external DTDs or entities.
			document.XmlResolver = null;
			document.Load(filename);
			foreach(var element in document.DocumentElement.ChildNodes.OfType<System.Xml.XmlElement>())
			switch(element.Name) {
				case "MasterVolume":
					settings.Volume = double.Parse(element.ElementValueAttribute("double"));
					break;
				case "Musics":
					foreach(var music_element in element.Element("array").ChildNodes.OfType<System.Xml.XmlElement>()) {
						MusicEntry entry = null;
						switch(music_element.Name) {
							case "ThBgmMusic":
								// Here Name comes from the FileName element and FileName from
								// DatFile; Length adds loop point and wave length, e.g. 1000 plus
								// 5000 gives 6000.
								entry = new MusicEntry(settings.Document.Document) {
									Name = music_element.Element("FileName").ElementValueAttribute("string"),
									FileName = music_element.Element("DatFile").ElementValueAttribute("string"),

									Volume = double.Parse(music_element.Element("Volume").ElementValueAttribute("double")),
									StartPoint = int.Parse(music_element.Element("WaveStart").ElementValueAttribute("int")),
									Length = int.Parse(music_element.Element("LoopPointInBytes").ElementValueAttribute("int")) +
									int.Parse(music_element.Element("WaveLength").ElementValueAttribute("int")),
									LoopPoint = int.Parse(music_element.Element("LoopPointInBytes").ElementValueAttribute("int")),
								};
								break;
							// Name is the file name without extension, e.g. "bgm/a.ogg" gives "a".
							case "Music":
								entry = new MusicEntry(settings.Document.Document) {
									Name = Path.GetFileNameWithoutExtension(music_element.Element("FileName").ElementValueAttribute("string")),
									FileName = music_element.Element("FileName").ElementValueAttribute("string"), Volume = double.Parse(music_element.Element("Volume").ElementValueAttribute("double")),
									LoopPoint = double.Parse(music_element.Element("LoopPoint").ElementValueAttribute("double")),
								};
								break;
						}
						// Elements with any other name yield no entry and are skipped.
						if(entry != null) {
							// TitleVocal scenes are dropped. These queries are lazy, so Any and
							// AddRange each parse again, and an unknown value makes Enum.Parse
							// throw.
							var scene = music_element.Element("Scene").Element("array").Elements("Scene").Select(k => (Scene)Enum.Parse(typeof(Scene), k.AttributeValue("value"))).Where(l=> l != Scene.TitleVocal);
							var stages = music_element.Element("Stages").Element("array").Elements("Stages").Select(k => (Stages)Enum.Parse(typeof(Stages), k.AttributeValue("value")));
							// A filter is switched on only when its array holds at least one
							// value.
							if((entry.UseScene = scene.Any())) {
								entry.Scene.AddRange(scene);
							}
							if((entry.UseStages = stages.Any())) {
								entry.Stages.AddRange(stages);
							}
							// A loop point of -1 means no loop; it becomes 0 once UseLoop has
							// recorded that.
							entry.UseLoop = entry.LoopPoint != -1;
							if(entry.LoopPoint == -1) {
								entry.LoopPoint = 0;
							}
							settings.MusicList.Add(entry);
						}
					}
					break;
			}
			return true;
		}
	}
}
