/*
 * Checks the player's private choice rules, GetSuitable and IsSuitable, called by name on a
 * PlayerComponent that is never started. Each state is written as a memory image and read back
 * through BattleParametersTests.Read before a rule sees it. Five entries, one per rule plus a
 * scene entry whose file is missing, are built once in the static constructor and always passed in
 * the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LinqBridge;
using SWRS_BGM;
using SWRSLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules by which the player picks and keeps a track, on game states read from memory images.
    /// </summary>
    public class SelectionTests
    {
        static readonly PlayerComponent Player = new PlayerComponent();
        static readonly string Image = Path.Combine(Helpers.Folder, "rules.img");

        static MusicEntry Entry(string name, bool exists = true)
        {
            return new MusicEntry(Settings.Instance.Document.Document)
            {
                Name = name,
                FileName = exists ? Helpers.WriteWave(name + ".wav", new short[4]) : Path.Combine(Helpers.Folder, "missing.wav")
            };
        }

        /// <summary>
        /// The defaults meet the Fantasy Heaven rule: one win each, motion 669, after the message
        /// select. The motion goes to whichever side is Reimu, 0 to the other.
        /// </summary>
        static BattleParameters State(Scene scene, Stages stage = Stages.None, Character self = Character.Reimu, Character enemy = Character.Marisa,
            int enemyWins = 1, int motion = 669, BattlePhase phase = BattlePhase.AfterMessageSelect)
        {
            Helpers.WriteImage(Image, (int)scene, (int)stage, true, (int)self, (int)enemy, 1, enemyWins,
                self == Character.Reimu ? motion : 0, enemy == Character.Reimu ? motion : 0, (int)phase);
            return BattleParametersTests.Read(Image);
        }

        /// <summary>
        /// Missing points at a file never written, to check a missing file is skipped.
        /// </summary>
        static readonly MusicEntry Scenes = Entry("scene"), Stage = Entry("stage"), Pair = Entry("pair"), Heaven = Entry("heaven"), Missing = Entry("missing", false);
        static readonly MusicEntry[] List = { Scenes, Stage, Pair, Heaven, Missing };

        static SelectionTests()
        {
            Scenes.UseScene = Missing.UseScene = true;
            Scenes.Scene.AddRange(new[] { Scene.Title, Scene.Battle });
            Missing.Scene.Add(Scene.Title);
            Stage.UseStages = true;
            Stage.Stages.Add(Stages.MistyLake);
            Pair.UseCharacters = true;
            Pair.Characters.Add(new Tuple<Character, Character>(Character.Sakuya, Character.Random));
            Heaven.UseFantasyHeaven = true;
        }

        static string[] Suitable(BattleParameters bp)
        {
            return ((IEnumerable<MusicEntry>)Helpers.Call(Player, "GetSuitable", List, bp)).Select(a => a.Name).ToArray();
        }

        [Fact]
        public void FirstMatchingTierWinsAndOnlyBattlesUseTheFirstThree()
        {
            // Outside a battle the stage does not count; a missing file is never picked.
            Assert.Equal(new[] { "scene" }, Suitable(State(Scene.Title, Stages.MistyLake)));
            Assert.Empty(Suitable(State(Scene.SelectServer, Stages.MistyLake)));

            // With the default state, heaven wins over the MistyLake stage rule here and over the
            // Sakuya pair on the next line.
            Assert.Equal(new[] { "heaven" }, Suitable(State(Scene.BattleWatch, Stages.MistyLake)));
            Assert.Equal(new[] { "heaven" }, Suitable(State(Scene.Battle, self: Character.Sakuya, enemy: Character.Reimu)));
            // Fantasy Heaven needs both sides at one win, after the message.
            Assert.Equal(new[] { "stage" }, Suitable(State(Scene.Battle, Stages.MistyLake, enemyWins: 0)));
            Assert.Equal(new[] { "stage" }, Suitable(State(Scene.BattleServer, Stages.MistyLake, phase: 0)));
            // A pair with Random matches any opponent, on either side of the pair.
            Assert.Equal(new[] { "pair" }, Suitable(State(Scene.Battle, Stages.MistyLake, Character.Sakuya, Character.Cirno, 0)));
            // Cirno against Sakuya at an unlisted stage fits none of the first three, so the scene
            // entry, which lists Battle, is picked.
            Assert.Equal(new[] { "scene" }, Suitable(State(Scene.Battle, Stages.HakureiShrine, Character.Cirno, Character.Sakuya, 0)));
        }

        [Fact]
        public void PlayingTrackIsKeptWhileItsFirstMatchingRuleHolds()
        {
            // A battle that meets none of the heaven conditions: no wins, motion 0, phase 0.
            var battle = State(Scene.Battle, Stages.HakureiShrine, Character.Cirno, Character.Sakuya, 0, 0, 0);
            System.Func<MusicEntry, BattleParameters, bool> suits = (music, bp) => (bool)Helpers.Call(Player, "IsSuitable", music, bp);
            // IsSuitable is looser than picking: heaven stays suitable here, and stage suits the
            // title scene at MistyLake, though neither would be picked in those states.
            Assert.True(suits(Heaven, battle));
            Assert.False(suits(Pair, battle));
            Assert.True(suits(Pair, State(Scene.BattleWatch, self: Character.Sakuya)));
            Assert.False(suits(Stage, battle));
            Assert.True(suits(Stage, State(Scene.Title, Stages.MistyLake)));
            Assert.True(suits(Scenes, battle));
            Assert.False(suits(Heaven, State(Scene.Title)));
        }
    }
}
