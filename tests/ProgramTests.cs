/*
 * Starts the real program once on a background STA thread, pointed at a game memory image the
 * tests write, then drives its tray menu, list window and dialogs from the test thread. All UI
 * work goes through OnUI, which hands a delegate to the program's synchronization context and
 * blocks until it has run on the UI thread. Dialogs are handled by arming WhenShown before the
 * action that opens them: its timer fills in and closes the dialog, then the blocking OnUI call
 * returns and the asserts see the result. The tests share one Player and one Settings list, so
 * each removes the tracks it adds and restores the volume it changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SWRS_BGM;
using SWRS_BGM.Audio;
using SWRS_BGM.Forms;
using SWRSLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The running program: one start per test process, since Mono's Windows Forms runs no second
    /// message loop after Application.Exit. tests/run.sh runs these apart from the other tests.
    /// </summary>
    [Trait("Part", "Program")]
    public class ProgramTests : IClassFixture<ProgramTests.CloseOpenAL>
    {
        /// <summary>
        /// The program leaves OpenAL open, which can crash Mono's exit of the test process.
        /// </summary>
        public sealed class CloseOpenAL : IDisposable
        {
            public void Dispose() { Helpers.alutExit(); }
        }

        /// <summary>
        /// Image file the program is pointed at through SWRS_GAME_IMAGE; tests write game states
        /// into it with Helpers.WriteImage and delete it to end the game.
        /// </summary>
        static readonly string Game = Path.Combine(Helpers.Folder, "game.img");
        /// <summary>
        /// The static initializer runs Start once per test process; ExitTests reaches the same
        /// running program through this field.
        /// </summary>
        internal static readonly PlayerComponent Player = Start();

        /// <summary>
        /// Returns once the program has set its Player and that player's context member, waiting at
        /// most 200 × 50 ms = 10 s, then a further 300 ms; on a timeout it returns whatever
        /// Program.Player holds, possibly null.
        /// </summary>
        static PlayerComponent Start()
        {
            Directory.CreateDirectory(Helpers.Folder);
            // No image at start, so no game state is present until a test writes one.
            File.Delete(Game);
            Environment.SetEnvironmentVariable("SWRS_GAME_IMAGE", Game);
            // A first clean run saves a master volume of 0.6; the second NewRun keeps the files,
            // so the program loads 0.6 as a saved value, which the tray menu test expects to see
            // as 60%.
            SettingsTests.NewRun();
            Settings.Instance.Volume = 0.6;
            SettingsTests.NewRun(keepSettings: true);

            // Windows Forms needs a single-threaded apartment; the background flag keeps this
            // thread from holding the test process open.
            var thread = new Thread(Program.Main) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            for (int i = 0; i < 200 && (Program.Player == null || Helpers.Get(Program.Player, "context") == null); i++)
                Thread.Sleep(50);
            Thread.Sleep(300);
            Running = thread;
            return Program.Player;
        }

        /// <summary>
        /// The program's thread, which ExitTests joins to see the message loop end.
        /// </summary>
        internal static Thread Running;

        /// <summary>
        /// Send runs the delegate on the UI thread and does not return until it has, so the value
        /// written into result is ready when it is read.
        /// </summary>
        static T OnUI<T>(Func<T> action)
        {
            T result = default(T);
            ((SynchronizationContext)Helpers.Get(Player, "context")).Send(_ => result = action(), null);
            return result;
        }

        static void OnUI(Action action)
        {
            OnUI<object>(() => { action(); return null; });
        }

        /// <summary>
        /// Runs the action on the dialog once it shows; call on the UI thread before opening it.
        /// </summary>
        static void WhenShown<T>(Action<T> action) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread's message loop, so it can reach a
            // dialog while the call that opened it, and the OnUI call around it, has not yet
            // returned.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Ticks before the dialog is visible just return and try again 100 ms later.
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(a => a.Visible);
                if (form == null) return;
                // Disposed before the action runs, so it cannot tick again and act on the same or
                // a later dialog.
                timer.Dispose();
                action(form);
            };
            timer.Start();
        }

        static void Click(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true).Single()).PerformClick();
        }

        /// <summary>
        /// Find with true searches nested containers too; Single fails the test when the name
        /// matches no control or several.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Writes a tone of 44100 * seconds samples, e.g. 30 s gives 1,323,000; the tests use
        /// multiples of 441 Hz so the tones can be told apart in the recorded output.
        /// </summary>
        static MusicEntry Track(string name, string file, double frequency, int seconds = 30)
        {
            return new MusicEntry(Settings.Instance.Document.Document)
            {
                Name = name,
                FileName = Helpers.WriteWave(file, Helpers.Tone(frequency, 44100 * seconds)),
                ReselectImmediately = true
            };
        }

        /// <summary>
        /// Polls every 100 ms for up to 10 s, then asserts the condition once more so a timeout
        /// fails the test.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void TrayMenuKeepsTheMasterVolumeAndShowsTheAboutBox()
        {
            Assert.True(Player.IsOpenALInstalled);
            var menu = OnUI(() => ((ContextMenuStrip)Helpers.Get(Player, "notifyContextMenuStrip")).Items.Cast<ToolStripItem>().Select(a => a.Text).ToArray());
            // Empty texts are the separators; the first item shows the current track and reads
            // "(なし)" when nothing plays.
            Assert.Equal(new[] { "(なし)", "曲一覧を表示する(&L)", "", "ファイルを追加する(&D)...", "マスター音量", "", "バージョン情報(&A)", "終了(&X)" }, menu);
            Assert.True(OnUI(() => ((NotifyIcon)Helpers.Get(Player, "mainNotifyIcon")).Visible));

            // The saved volume is selected at start, and a new choice is saved.
            var combo = (ToolStripComboBox)Helpers.Get(Player, "volumeComboBox");
            // The 0.6 saved before Start is shown as 60%.
            Assert.Equal("60%", OnUI(() => combo.SelectedItem));
            OnUI(() => combo.SelectedItem = "30%");
            Assert.Equal(0.3, Settings.Instance.Volume);
            // A fresh Settings built through its non-public constructor reads the file, showing
            // the choice was saved and not only held in memory.
            Assert.Equal(0.3, ((Settings)Activator.CreateInstance(typeof(Settings), true)).Volume);
            // Put back so the shared settings stay as Start left them.
            OnUI(() => combo.SelectedItem = "60%");

            var about = OnUI(() =>
            {
                ((ToolStripMenuItem)Helpers.Get(Player, "aboutMenuItem")).PerformClick();
                // Lets the about box show before it is looked up.
                Application.DoEvents();
                var form = Application.OpenForms.OfType<AboutForm>().Single();
                var text = form.Controls.Find("descriptionLabel", true).Single().Text;
                form.Close();
                return text;
            });
            // No "{$" placeholder may be left unfilled in the description.
            Assert.DoesNotContain("{$", about);
            Assert.Contains("Version " + Application.ProductVersion, about);
        }

        [Fact]
        public void GameStatePicksTheTrackAndTheListMarksIt()
        {
            // Four tones at 441, 882, 1323 and 1764 Hz, one per rule: scene, stage, character pair
            // and Fantasy Heaven.
            var title = Track("title", "title.wav", 441, 3);
            // The title track lasts 3 s and, not reselecting immediately, plays out before another
            // track takes over.
            title.ReselectImmediately = false;
            title.UseScene = true;
            title.Scene.Add(Scene.Title);
            var stage = Track("stage", "stage.wav", 882);
            stage.UseStages = true;
            stage.Stages.Add(Stages.MistyLake);
            var pair = Track("pair", "pair.wav", 1323);
            pair.UseCharacters = true;
            pair.Characters.Add(new LinqBridge.Tuple<Character, Character>(Character.Sakuya, Character.Random));
            var heaven = Track("heaven", "heaven.wav", 1764);
            heaven.UseFantasyHeaven = true;
            OnUI(() => Settings.Instance.MusicList.AddRange(new[] { title, stage, pair, heaven }));
            var list = ShowList();
            // Text of the row shown in bold, the playing track's, or null when no row is bold.
            Func<string> bold = () => OnUI(() => Find<ListView>(list, "musicListView").Items.Cast<ListViewItem>()
                .Where(a => a.Font.Bold).Select(a => a.Text).SingleOrDefault());
            var current = (ToolStripMenuItem)Helpers.Get(Player, "currentMenuItem");

            // The title scene picks the title track, and the list and tray item follow.
            Helpers.WriteImage(Game, (int)Scene.Title);
            WaitFor(() => Player.CurrentMusic == title);
            Assert.True(Player.IsActive);
            WaitFor(() => bold() == "title" && OnUI(() => current.Text) == "title");

            // The title track does not reselect immediately: it plays out before the stage's starts.
            Helpers.WriteImage(Game, (int)Scene.BattleClient, (int)Stages.MistyLake, true, (int)Character.Reimu, (int)Character.Marisa);
            // Half a second in, still inside title's 3 s, so title must still be playing.
            Thread.Sleep(500);
            Assert.Same(title, Player.CurrentMusic);
            WaitFor(() => Player.CurrentMusic == stage);
            WaitFor(() => bold() == "stage");
            // Each track is left playing long enough to be heard in the recorded output.
            Thread.Sleep(600);

            // Sakuya against Reimu at a stage no rule names: only the pair rule with Sakuya and
            // Random fits.
            Helpers.WriteImage(Game, (int)Scene.Battle, (int)Stages.HakureiShrine, true, (int)Character.Sakuya, (int)Character.Reimu);
            WaitFor(() => Player.CurrentMusic == pair);
            Thread.Sleep(600);

            Helpers.WriteImage(Game, (int)Scene.Battle, (int)Stages.HakureiShrine, true, (int)Character.Reimu, (int)Character.Sakuya,
                1, 1, 669, 0, (int)BattlePhase.AfterMessageSelect);
            // Reimu against Sakuya with one win each, motion 669 on Reimu and the phase after the
            // message select meet the Fantasy Heaven rule, which ranks above the pair.
            WaitFor(() => Player.CurrentMusic == heaven);
            Assert.Equal(SoundState.Playing, ((StreamingPlayer)Helpers.Get(Player, "currentPlayer")).State);
            Thread.Sleep(600);
            // Each track was heard in turn.
            var heard = Helpers.Windows(Helpers.ReadWave(Helpers.OutputFile), 4410).Where(w => w.Level > 1000)
                .GroupBy(w => Math.Round(w.Frequency / 441)).Where(g => g.Count() > 3).Select(g => g.Key);
            // The recording is cut into 4410-sample windows; loud ones (level over 1000) are
            // grouped by frequency in units of 441 Hz, e.g. 1323 Hz gives key 3, and a key counts
            // only with more than 3 windows. Keys 1 to 4 mean all four tones were heard.
            Assert.Equal(new double[] { 1, 2, 3, 4 }, heard.OrderBy(f => f).ToArray());

            // Removing the image ends the game: nothing plays, no row is bold and the current item
            // reads "(なし)" again.
            File.Delete(Game);
            WaitFor(() => Player.CurrentMusic == null && !Player.IsActive);
            WaitFor(() => bold() == null && OnUI(() => current.Text) == "(なし)");
            OnUI(() => list.Close());

            // Removes the tracks from the shared settings so later tests start from their own
            // list.
            OnUI(() => Player.DeleteMusicEntry(new[] { title, stage, pair, heaven }));
        }

        /// <summary>
        /// Opens the list window from the tray item; Single fails if more than one list window is
        /// open, so each test closes its own.
        /// </summary>
        static MainForm ShowList()
        {
            return OnUI(() =>
            {
                ((ToolStripMenuItem)Helpers.Get(Player, "showListMenuItem")).PerformClick();
                return Application.OpenForms.OfType<MainForm>().Single();
            });
        }

        static string[] Rows(MainForm list)
        {
            return OnUI(() => Find<ListView>(list, "musicListView").Items.Cast<ListViewItem>().Select(a => a.Text).ToArray());
        }

        /// <summary>
        /// Sets the selection to exactly the named rows, clearing any others.
        /// </summary>
        static void Select(MainForm list, params string[] names)
        {
            OnUI(() =>
            {
                foreach (ListViewItem item in Find<ListView>(list, "musicListView").Items)
                    item.Selected = names.Contains(item.Text);
            });
        }

        [Fact]
        public void AddedFileIsEditedListedAndDeleted()
        {
            var list = ShowList();
            var file = Helpers.WriteWave("added.wav", new short[4]);
            string shownName = null;
            OnUI(() =>
            {
                // Armed before AddMusicEntry, which opens the edit dialog for the new file; the
                // asserts below run only after its OK click has been handled.
                WhenShown<EditMusicForm>(form =>
                {
                    shownName = Find<TextBox>(form, "nameTextBox").Text;
                    Find<TextBox>(form, "nameTextBox").Text = "Added";
                    Find<CheckBox>(form, "useSceneCheckBox").Checked = true;
                    var scenes = Find<CheckedListBox>(form, "sceneCheckedListBox");
                    // The checked item is the one the asserts below expect as Scene.Title.
                    scenes.SetItemChecked(scenes.Items.IndexOf("メニュー"), true);
                    Click(form, "okButton");
                });
                Player.AddMusicEntry(file);
            });
            // The dialog offered the file name without its extension.
            Assert.Equal("added", shownName);
            var added = Settings.Instance.MusicList.Single(a => a.FileName == file);
            Assert.Equal("Added", added.Name);
            Assert.True(added.UseScene);
            Assert.Equal(new[] { Scene.Title }, added.Scene.ToArray());
            Assert.Contains("Added", Rows(list));
            // Read back through a fresh Settings to check the scene reached the file.
            var saved = ((Settings)Activator.CreateInstance(typeof(Settings), true)).MusicList.Single(a => a.FileName == file);
            Assert.Equal(new[] { Scene.Title }, saved.Scene.ToArray());

            // Cancel leaves the entry as it was.
            Select(list, "Added");
            OnUI(() =>
            {
                WhenShown<EditMusicForm>(form =>
                {
                    Find<TextBox>(form, "nameTextBox").Text = "Renamed";
                    Click(form, "cancelButton");
                });
                // Edit opens the dialog for the selected row; cancelling must keep the name typed
                // there from reaching the entry.
                Click(list, "editButton");
            });
            Assert.Equal("Added", added.Name);

            // Two entries: only the changed volume is written to both.
            OnUI(() =>
            {
                WhenShown<EditMusicForm>(form =>
                {
                    Find<TextBox>(form, "nameTextBox").Text = "Other";
                    Find<CheckBox>(form, "useLoopCheckBox").Checked = true;
                    Click(form, "okButton");
                });
                Player.AddMusicEntry(new[] { Helpers.WriteWave("other.wav", new short[4]) });
            });
            // The newest entry is the one just added.
            var other = Settings.Instance.MusicList.Last();
            Select(list, "Added", "Other");
            OnUI(() =>
            {
                WhenShown<EditMusicForm>(form =>
                {
                    Find<NumericUpDown>(form, "volumeNumericUpDown").Value = 80;
                    Click(form, "okButton");
                });
                Click(list, "editButton");
            });
            // Editing both rows at once writes only the field changed in the dialog, volume 80 as
            // 0.8; each entry keeps its own name, loop and scene settings.
            Assert.Equal(new[] { 0.8, 0.8 }, new[] { added.Volume, other.Volume });
            Assert.Equal(new[] { "Added", "Other" }, new[] { added.Name, other.Name });
            Assert.False(added.UseLoop);
            Assert.True(other.UseLoop);
            Assert.True(other.Scene.Count == 0 && added.UseScene);

            Select(list, "Added", "Other");
            // Deletes both selected rows from the settings and from the list view.
            OnUI(() => Click(list, "deleteButton"));
            Assert.DoesNotContain(added, Settings.Instance.MusicList);
            Assert.DoesNotContain(other, Settings.Instance.MusicList);
            Assert.DoesNotContain("Added", Rows(list));
            OnUI(() => list.Close());
        }

        [Fact]
        public void DatFileIsImportedByItsTrackList()
        {
            var dat = Path.Combine(Helpers.Folder, "th.dat");
            File.WriteAllBytes(dat, new byte[10000]);
            var txt = Path.Combine(Helpers.Folder, "th.txt");
            // A 10000-byte dat file and a track list of tab-separated name, start, loop point and
            // length; the blank line is skipped, so the import grid shows 2 rows.
            File.WriteAllText(txt, "a\t0\t100\t1000\n\nb\t1000\t200\t3000\n");
            int rows = 0;
            // Arms the import dialog to record its row count, optionally untick the second track,
            // and confirm.
            Action<bool> import = uncheckSecond => OnUI(() => WhenShown<ImportForm>(form =>
            {
                var grid = Find<DataGridView>(form, "tracksDataGridView");
                rows = grid.Rows.Count;
                if (uncheckSecond) grid.Rows[1].Cells[0].Value = false;
                Click(form, "okButton");
            }));

            import(true);
            // The track list comes in the same call as the dat file; with the second row unticked
            // only track a is added.
            OnUI(() => Player.AddMusicEntry(new[] { txt, dat, Helpers.WriteWave("ignored.wav", new short[4]) }));
            Assert.Equal(2, rows);
            var a = Settings.Instance.MusicList.Single(e => e.FileName == dat);
            Assert.Equal(new[] { "a", "0", "100", "1000" }, new[] { a.Name, a.StartPoint.ToString(), a.LoopPoint.ToString(), a.Length.ToString() });

            // Without a list the whole file is one track.
            import(false);
            // th.txt is still on disk, but only the dat file is passed, so one row covers the
            // whole file: named th after it, start 0, length 10000.
            OnUI(() => Player.AddMusicEntry(dat));
            Assert.Equal(1, rows);
            var whole = Settings.Instance.MusicList.Last();
            Assert.Equal(new[] { "th", "0", "10000" }, new[] { whole.Name, whole.StartPoint.ToString(), whole.Length.ToString() });
            OnUI(() => Player.DeleteMusicEntry(new[] { a, whole }));
        }
    }

    /// <summary>
    /// Exit ends the program's message loop for good, so tests/run.sh runs this in a pass of its own.
    /// </summary>
    [Trait("Part", "Exit")]
    public class ExitTests
    {
        [Fact]
        public void ExitRemovesTheIconAndEndsTheProgram()
        {
            // Reading ProgramTests.Player starts the program if nothing in this process has yet.
            var player = ProgramTests.Player;
            var icon = (NotifyIcon)Helpers.Get(player, "mainNotifyIcon");
            Assert.True(icon.Visible);
            ((SynchronizationContext)Helpers.Get(player, "context")).Post(_ => ((ToolStripMenuItem)Helpers.Get(player, "exitMenuItem")).PerformClick(), null);
            // The exit click is posted without waiting; Join then gives the program thread 10 s to
            // leave its message loop and end.
            Assert.True(ProgramTests.Running.Join(10000));
            // The tray icon is hidden on exit rather than left behind.
            Assert.False(icon.Visible);
            // The program leaves OpenAL open, which can crash Mono's exit of this test process.
            Helpers.alutExit();
        }
    }
}
