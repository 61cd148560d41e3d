/*
 * Runs the tray-icon side of a background-music player: it keeps the music list in the shared
 * settings, opens dialogs to add, edit and delete entries, and finds tracks that fit the current
 * game state. Run wires the tray menu, tries to start OpenAL and a background thread, then
 * installs a Windows Forms synchronization context and enters the message loop, which blocks until
 * exit. That context is how CurrentMusic pushes its menu label and change event onto the UI
 * thread. Every list change goes through OnMusicListChanged, so settings are saved before
 * listeners hear of it. For playback, EnsureScene folds scene variants together, GetSuitable ranks
 * candidate entries into tiers, and CreatePlayer builds a streaming player for an entry based on
 * its file extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security;
using OpenTK.Audio;
using SWRSLib;
using SWRS_BGM.Forms;
using SWRS_BGM.Properties;
using SWRS_BGM.Audio;

namespace SWRS_BGM
{
    using LinqBridge;

    public sealed partial class PlayerComponent : Component
    {
        /// <summary>
        /// Win32 lookup of a top-level window by class name and/or title; returns a zero handle
        /// when none matches.
        /// </summary>
        [DllImport("user32")]
        [SuppressUnmanagedCodeSecurity()]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Win32 call that returns the id of the thread that created the window and writes the
        /// owning process id to the out parameter.
        /// </summary>
        [DllImport("user32")]
        [SuppressUnmanagedCodeSecurity()]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        public PlayerComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adding to the container first means disposing that container also disposes this
        /// component.
        /// </summary>
        public PlayerComponent(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        public event EventHandler MusicListChanged;

        /// <summary>
        /// Saves settings before notifying, so a list change is persisted even when no one is
        /// subscribed; the handler is copied to a local so an unsubscribe between the null check
        /// and the call cannot null it out.
        /// </summary>
        private void OnMusicListChanged(EventArgs e)
        {
            Settings.Instance.Save();
            EventHandler handler = this.MusicListChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler CurrentMusicChanged;

        private void OnCurrentMusicChanged(EventArgs e)
        {
            EventHandler handler = this.CurrentMusicChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public bool IsActive
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by Run: true only when OpenAL initialisation and the background thread start both
        /// succeed.
        /// </summary>
        public bool IsOpenALInstalled { get; private set; }

        Random random = new Random();

        /// <summary>
        /// Shows a multi-select file picker and passes every chosen path to the array overload;
        /// cancelling does nothing.
        /// </summary>
        public void AddMusicEntry()
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "使用可能な音声ファイル (*.wav;*.ogg;*.mp3;*.dat)|*.wav;*.ogg;*.mp3;*.dat|" +
                    "WAVE ファイル (*.wav)|*.wav|" +
                    "Ogg Vorbis ファイル (*.ogg)|*.ogg|" +
                    "MPEG Audio Layer-3 ファイル (*.mp3)|*.mp3|" +
                    "DAT ファイル (*.dat)|*.dat|" +
                    "すべてのファイル (*.*)|*";
                ofd.Multiselect = true;

                if (ofd.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    this.AddMusicEntry(ofd.FileNames);
                }
            }
        }

        public void AddMusicEntry(string filename)
        {
            AddMusicEntry(new string[] { filename });
        }

        /// <summary>
        /// If any path ends in ".dat", the whole selection goes through the import dialog using
        /// only the first .dat and the first .txt (null if none), and other files are ignored; for
        /// example {a.ogg, b.dat, c.txt} imports b.dat with list c.txt and drops a.ogg. The
        /// extension comparison is case-sensitive, so "B.DAT" takes the plain-file path.
        /// </summary>
        public void AddMusicEntry(string[] filenames)
        {
            if (filenames.Any(a => Path.GetExtension(a) == ".dat"))
            {
                string DatFilename = filenames.First(a => Path.GetExtension(a) == ".dat"),
                    ListFilename = filenames.FirstOrDefault(a => Path.GetExtension(a) == ".txt");

                using (var form = new ImportForm() { FileName = DatFilename, ListFileName = ListFilename })
                {
                    if (form.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                    {
                        Settings.Instance.MusicList.AddRange(form.Entries);
                        this.OnMusicListChanged(EventArgs.Empty);
                    }
                }
            }
            else
            {
                // Each file becomes an entry named after its file name without extension, e.g.
                // "C:\\m\\theme.ogg" becomes "theme".
                var data = filenames.Select(i => new MusicEntry(Settings.Instance.Document.Document)
                { Name = Path.GetFileNameWithoutExtension(i), FileName = i });

                using (var form = new EditMusicForm() { TargetEntries = data })
                {
                    if (form.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                    {
                        Settings.Instance.MusicList.AddRange(form.TargetEntries);
                        this.OnMusicListChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The list itself is not touched here; OK raises the change event, which saves settings,
        /// while cancel saves nothing.
        /// </summary>
        public void EditMusicEntry(IEnumerable<MusicEntry> entries)
        {
            using (var form = new EditMusicForm())
            {
                form.TargetEntries = entries;
                if (form.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    this.OnMusicListChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Removes each entry from both the settings list and the buffer cache, then raises the
        /// change event once, so one save covers the whole batch.
        /// </summary>
        public void DeleteMusicEntry(IEnumerable<MusicEntry> entries)
        {
            foreach (var entry in entries)
            {
                Settings.Instance.MusicList.Remove(entry);
                this.bufferRefs.Remove(entry);
            }

            this.OnMusicListChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Assigned in Run just before the message loop starts; CurrentMusic posts its UI work
        /// through it.
        /// </summary>
        SynchronizationContext context;
        /// <summary>
        /// Marked as a background thread so it does not keep the process alive after
        /// Application.Exit.
        /// </summary>
        Thread backgroundThread;


        /// <summary>
        /// Per-entry weak references, so cached data can be collected under memory pressure;
        /// entries are dropped here when deleted from the list.
        /// </summary>
        Dictionary<MusicEntry, WeakReference> bufferRefs = new Dictionary<MusicEntry, WeakReference>();

        MusicEntry currentMusic;

        public MusicEntry CurrentMusic
        {
            get { return this.currentMusic; }
            // Assigning the same value is a no-op. The field changes at once, but the label and
            // event run later on the UI thread and read the field at that point, so two quick
            // assignments A then B both show B.
            set
            {
                if (this.currentMusic == value)
                {
                    return;
                }

                this.currentMusic = value;
                this.context.Post(_ =>
                {
                    if (this.currentMusic == null)
                    {
                        this.currentMenuItem.Text = "(なし)";
                    }
                    else
                    {
                        this.currentMenuItem.Text = this.currentMusic.Name;
                    }
                    this.OnCurrentMusicChanged(EventArgs.Empty);
                }, null);
            }
        }

        StreamingPlayer currentPlayer;


        /// <summary>
        /// The order matters: handlers are attached after the saved volume is shown, OpenAL and the
        /// thread start next, and only then is the context installed and the loop entered, which
        /// blocks until Application.Exit.
        /// </summary>
        public void Run()
        {
            ToolStripManager.Renderer = new NativeToolStripRenderer();

            // Master volume is stored as 0 to 1 and shown as a percentage; 0.7 becomes 70 and
            // selects "70%". This runs before the handler below is attached, so it does not write
            // back to settings.
            this.volumeComboBox.SelectedItem = Math.Round(Settings.Instance.Volume * 100) + "%";

            this.mainNotifyIcon.DoubleClick += (sender, e) =>
            { this.showListMenuItem.PerformClick(); };
            this.showListMenuItem.Click += (sender, e) =>
            { new MainForm().Show(); };
            this.addMenuItem.Click += (sender, e) =>
            { this.AddMusicEntry(); };
            // Parses "70%" to 70 and then 0.7. A playing track gets its own volume times the
            // master, e.g. 0.8 × 0.5 = 0.4.
            this.volumeComboBox.SelectedIndexChanged += (sender, e) =>
            {
                Settings.Instance.Volume =
                    int.Parse(this.volumeComboBox.SelectedItem.ToString().Replace("%", String.Empty)) / 100d;
                if (this.CurrentMusic != null && this.currentPlayer != null)
                {
                    this.currentPlayer.Volume = this.CurrentMusic.Volume * Settings.Instance.Volume;
                }
            };
            this.aboutMenuItem.Click += (sender, e) =>
            { new AboutForm().Show(); };
            // Hides the tray icon first so it does not linger in the tray after exit, then
            // disposes the components and ends the message loop.
            this.exitMenuItem.Click += (sender, e) =>
            {
                this.mainNotifyIcon.Visible = false;
                this.Dispose();
                Application.Exit();
            };

            // Any exception from Alut.Init or the thread start is treated as OpenAL being absent:
            // the icon switches to the error image and a five-second warning balloon appears,
            // while list editing stays available.
            try
            {
                Alut.Init();
                this.backgroundThread = new Thread(this.BackgroundTask)
                {
                    IsBackground = true
                };
                this.backgroundThread.Start();
                this.IsOpenALInstalled = true;
            }
            catch
            {
                this.IsOpenALInstalled = false;
                this.mainNotifyIcon.Icon = Resources.NotifyIconError;
                this.mainNotifyIcon.ShowBalloonTip(5000, "OpenAL が見つかりませんでした", "曲一覧の編集はできますが、再生ができません。\r\nOpenAL をインストール後 SWRS_BGM を再起動してください。", ToolTipIcon.Warning);
            }

            // Turning off auto-install keeps Windows Forms from installing its own context when
            // controls are created; the explicit instance is kept in the field so Post runs
            // callbacks on this thread's message loop.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(
                this.context = new WindowsFormsSynchronizationContext());
            Application.Run();
        }

        /// <summary>
        /// True only when both sides have exactly one win, the phase is AfterMessageSelect, and
        /// either side is Reimu in motion 669.
        /// </summary>
        bool IsFantasyHeaven(BattleParameters bp)
        {
            // A null SelfCharacter returns false before any other member is read.
            return bp.SelfCharacter != null && bp.SelfCharacter.WinCount == 1 &&
                bp.EnemyCharacter.WinCount == 1 && bp.BattlePhase == BattlePhase.AfterMessageSelect &&
                ((bp.SelfCharacter.Character == Character.Reimu && bp.SelfCharacter.Motion == 669) ||
                (bp.EnemyCharacter.Character == Character.Reimu && bp.EnemyCharacter.Motion == 669));
        }

        /// <summary>
        /// Returns null when the file is missing, so callers must check. The stream opened here is
        /// handed to the player and is not closed in this method.
        /// </summary>
        StreamingPlayer CreatePlayer(MusicEntry entry)
        {
            var f = entry.FileName;
            var ext = Path.GetExtension(f).ToLower();

            if (!File.Exists(f))
            {
                return null;
            }

            switch (ext)
            {
                case ".dat":
                    // Raw .dat positions are offsets from StartPoint, and looping is always on
                    // regardless of UseLoop; for example StartPoint 1000, LoopPoint 200 and Length
                    // 5000 give start 1000, loop 1200 and end 6000. The cast truncates a
                    // fractional loop point.
                    return new RawStreamingPlayer(new FileStream(f, FileMode.Open, FileAccess.Read))
                    {
                        StartPosition = entry.StartPoint,
                        LoopPosition = (long)entry.LoopPoint + entry.StartPoint,
                        EndPosition = entry.StartPoint + entry.Length,
                        HasLoopPosition = true,
                        HasEndPosition = true
                    };
            }

            // Any extension other than .dat, including unknown ones, goes to the wave player; .mp3
            // is flagged as MPEG audio before Initialize, and the loop point is set after
            // Initialize.
            var player = new WaveStreamingPlayer(new FileStream(f, FileMode.Open, FileAccess.Read));
            if (ext == ".mp3")
            {
                player.FileFormat = FileFormat.MpegAudio;
            }
            player.Initialize();
            if (entry.LoopUnits == LoopUnits.Samples)
            {
                player.SetLoopPositionBySamples((long)entry.LoopPoint);
            }
            else
            {
                player.SetLoopPositionBySeconds(entry.LoopPoint);
            }

            // The loop point is stored even when UseLoop is false; only this flag turns looping
            // on.
            player.HasLoopPosition = entry.UseLoop;

            return player;
        }

        /// <summary>
        /// A looser test than GetSuitable: in battle the Fantasy Heaven flag alone qualifies, a
        /// character entry matches if either slot of any pair equals the player's character, stages
        /// are checked outside battle too, and file existence is not checked.
        /// </summary>
        bool IsSuitable(MusicEntry music, BattleParameters bp)
        {
            Scene scene = EnsureScene(bp);

            if (music.UseFantasyHeaven && scene == Scene.Battle)
            {
                return true;
            }
            else if (music.UseCharacters && scene == Scene.Battle && music.Characters.Any(a =>
                a.First == bp.SelfCharacter.Character || a.Second == bp.SelfCharacter.Character))
            {
                return true;
            }
            else if (music.UseStages && music.Stages.Contains(bp.Stage))
            {
                return true;
            }
            else if (music.UseScene && music.Scene.Contains(scene))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tracks whose file is missing are dropped first. Then the first non-empty tier wins:
        /// Fantasy Heaven, then characters, then stage, then scene. The first three tiers apply
        /// only in battle.
        /// </summary>
        IEnumerable<MusicEntry> GetSuitable(IEnumerable<MusicEntry> musicList, BattleParameters bp)
        {
            // The filter over existing files is lazy, so File.Exists runs again for each tier's
            // Any() and for the final ToList; ToList returns a snapshot, which is empty when every
            // tier is empty.
            var scene = EnsureScene(bp);
            var isBattle = scene == Scene.Battle;

            var existing = musicList.Where(i => File.Exists(i.FileName));

            // The character tier accepts pairs (self, enemy), (enemy, self), (Random, enemy) and
            // (self, Random); Reimu against Marisa matches (Random, Marisa) but not (Random,
            // Reimu). Tuple equality compares values, so newly built tuples match the stored ones.
            var candidates = new IEnumerable<MusicEntry>[]
            {
                (isBattle && this.IsFantasyHeaven(bp)) ? existing.Where(i => i.UseFantasyHeaven) : null,
                isBattle ? existing.Where(i => i.UseCharacters).Where(i => i.Characters.Contains(new Tuple<Character, Character>(bp.SelfCharacter.Character, bp.EnemyCharacter.Character)) || i.Characters.Contains(new Tuple<Character, Character>(bp.EnemyCharacter.Character, bp.SelfCharacter.Character)) || i.Characters.Contains(new Tuple<Character, Character>(Character.Random, bp.EnemyCharacter.Character)) || i.Characters.Contains(new Tuple<Character, Character>(bp.SelfCharacter.Character, Character.Random))) : null,
                isBattle ? existing.Where(i => i.UseStages).Where(i => i.Stages.Contains(bp.Stage)) : null,
                existing.Where(i => i.UseScene).Where(i => i.Scene.Contains(scene))
            };

            return (candidates.FirstOrDefault(i => i != null && i.Any()) ?? Enumerable.Empty<MusicEntry>()).ToList();
        }

        /// <summary>
        /// Folds the server, client and watch variants into Select, Loading or Battle, e.g.
        /// BattleWatch becomes Battle and LoadingWatch becomes Loading; any other scene is returned
        /// unchanged.
        /// </summary>
        private static Scene EnsureScene(BattleParameters bp)
        {
            var scene = bp.Scene;

            switch (scene)
            {
                case Scene.SelectServer:
                case Scene.SelectClient:
                    scene = Scene.Select;
                    break;

                case Scene.LoadingServer:
                case Scene.LoadingClient:
                    scene = Scene.Loading;
                    break;

                case Scene.BattleServer:
                case Scene.BattleClient:
                case Scene.BattleWatch:
                    scene = Scene.Battle;
                    break;

                case Scene.LoadingWatch:
                    scene = Scene.Loading;
                    break;
            }

            return scene;
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlayerComponent));
            this.notifyContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.currentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.addMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.volumeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.volumeComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyContextMenuStrip.SuspendLayout();
            // 
            // notifyContextMenuStrip
            // 
            this.notifyContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentMenuItem,
            this.showListMenuItem,
            this.toolStripSeparator1,
            this.addMenuItem,
            this.volumeMenuItem,
            this.toolStripSeparator2,
            this.aboutMenuItem,
            this.exitMenuItem});
            this.notifyContextMenuStrip.Name = "notifyContextMenuStrip";
            this.notifyContextMenuStrip.Size = new System.Drawing.Size(216, 148);
            // 
            // currentMenuItem
            // 
            this.currentMenuItem.Enabled = false;
            this.currentMenuItem.Name = "currentMenuItem";
            this.currentMenuItem.Size = new System.Drawing.Size(215, 22);
            this.currentMenuItem.Text = "(なし)";
            // 
            // showListMenuItem
            // 
            this.showListMenuItem.Name = "showListMenuItem";
            this.showListMenuItem.Size = new System.Drawing.Size(215, 22);
            this.showListMenuItem.Text = "曲一覧を表示する(&L)";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(212, 6);
            // 
            // addMenuItem
            // 
            this.addMenuItem.Name = "addMenuItem";
            this.addMenuItem.Size = new System.Drawing.Size(215, 22);
            this.addMenuItem.Text = "ファイルを追加する(&D)...";
            // 
            // volumeMenuItem
            // 
            this.volumeMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.volumeComboBox});
            this.volumeMenuItem.Name = "volumeMenuItem";
            this.volumeMenuItem.Size = new System.Drawing.Size(215, 22);
            this.volumeMenuItem.Text = "マスター音量";
            // 
            // volumeComboBox
            // 
            this.volumeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.volumeComboBox.DropDownWidth = 75;
            this.volumeComboBox.Items.AddRange(new object[] {
            "100%",
            "90%",
            "80%",
            "70%",
            "60%",
            "50%",
            "40%",
            "30%",
            "20%",
            "10%",
            "0%"});
            this.volumeComboBox.MaxDropDownItems = 11;
            this.volumeComboBox.Name = "volumeComboBox";
            this.volumeComboBox.Size = new System.Drawing.Size(75, 26);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(212, 6);
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Size = new System.Drawing.Size(215, 22);
            this.aboutMenuItem.Text = "バージョン情報(&A)";
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(215, 22);
            this.exitMenuItem.Text = "終了(&X)";
            // 
            // mainNotifyIcon
            // 
            this.mainNotifyIcon.ContextMenuStrip = this.notifyContextMenuStrip;
            this.mainNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("mainNotifyIcon.Icon")));
            this.mainNotifyIcon.Text = "SWRS_BGM";
            this.mainNotifyIcon.Visible = true;
            this.notifyContextMenuStrip.ResumeLayout(false);

        }

        /// <summary>
        /// Designer-created tray menu parts; the volume items run from 100% down to 0% in steps of
        /// 10, matching the parsing in Run.
        /// </summary>
        System.Windows.Forms.ContextMenuStrip notifyContextMenuStrip;
        NotifyIcon mainNotifyIcon;
        private ToolStripMenuItem addMenuItem;
        private ToolStripMenuItem volumeMenuItem;
        private ToolStripComboBox volumeComboBox;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem currentMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem showListMenuItem;
        private ToolStripMenuItem aboutMenuItem;
        #endregion


        /// <summary>
        /// The components container holds the context menu and the notify icon, so disposing it
        /// removes the tray icon and menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;
    }
}
