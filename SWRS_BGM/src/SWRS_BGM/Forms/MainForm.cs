/*
 * Shows the track list from Settings.Instance.MusicList in a details list view, sets the track the
 * player reports as current in bold, and shows whether OpenAL is available and the game is being
 * watched. On load it subscribes to the player's list and current-track events and fills the list;
 * on close it unsubscribes again. Each item's Tag holds its MusicEntry, so selection and bold
 * marking map back to entries. The add, edit and delete buttons pass the work to the player, and a
 * one-second timer refreshes the status text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SWRS_BGM.Forms {
    /// <summary>
    /// 曲一覧ウィンドウ クラス。
    /// </summary>
    public sealed class MainForm : Form {
        #region フィールド
        /// <summary>
        /// Owns statusTimer, so disposing it in Dispose also stops the timer.
        /// </summary>
        private IContainer components = null;
        private ListView musicListView;
        private ColumnHeader nameColumnHeader;
        private ColumnHeader fileColumnHeader;
        private ColumnHeader conditionColumnHeader;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button addButton;
        private Button editButton;
        private Button deleteButton;
        private Label statusLabel;
        private Timer statusTimer;
        #endregion
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MainForm() {
            InitializeComponent();
        }
        #endregion
        #region 破棄
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            if(disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
        #region コンポーネント初期化
        /// <summary>
        /// コントロールを初期化します。
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            this.musicListView = new ListView();
            this.nameColumnHeader = new ColumnHeader();
            this.fileColumnHeader = new ColumnHeader();
            this.conditionColumnHeader = new ColumnHeader();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.addButton = new Button();
            this.editButton = new Button();
            this.deleteButton = new Button();
            this.statusLabel = new Label();
            this.statusTimer = new Timer(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // musicListView
            // 
            this.musicListView.Columns.AddRange(new ColumnHeader[] {
            this.nameColumnHeader,
            this.fileColumnHeader,
            this.conditionColumnHeader});
            this.musicListView.Dock = DockStyle.Fill;
            this.musicListView.FullRowSelect = true;
            this.musicListView.HideSelection = false;
            this.musicListView.Name = "musicListView";
            this.musicListView.TabIndex = 0;
            this.musicListView.View = View.Details;
            this.musicListView.DoubleClick += new EventHandler(this.editButton_Click);
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "名前";
            this.nameColumnHeader.Width = 160;
            // 
            // fileColumnHeader
            // 
            this.fileColumnHeader.Text = "ファイル";
            this.fileColumnHeader.Width = 240;
            // 
            // conditionColumnHeader
            // 
            this.conditionColumnHeader.Text = "条件";
            this.conditionColumnHeader.Width = 180;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.deleteButton);
            this.flowLayoutPanel1.Controls.Add(this.editButton);
            this.flowLayoutPanel1.Controls.Add(this.addButton);
            this.flowLayoutPanel1.Dock = DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // addButton
            // 
            this.addButton.Name = "addButton";
            this.addButton.Size = new Size(75, 23);
            this.addButton.TabIndex = 0;
            this.addButton.Text = "追加(&A)...";
            this.addButton.Click += new EventHandler(this.addButton_Click);
            // 
            // editButton
            // 
            this.editButton.Name = "editButton";
            this.editButton.Size = new Size(75, 23);
            this.editButton.TabIndex = 1;
            this.editButton.Text = "編集(&E)...";
            this.editButton.Click += new EventHandler(this.editButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new Size(75, 23);
            this.deleteButton.TabIndex = 2;
            this.deleteButton.Text = "削除(&D)";
            this.deleteButton.Click += new EventHandler(this.deleteButton_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Dock = DockStyle.Bottom;
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Padding = new Padding(3);
            this.statusLabel.TabIndex = 2;
            // 
            // statusTimer
            // 
            this.statusTimer.Enabled = true;
            this.statusTimer.Interval = 1000;
            this.statusTimer.Tick += new EventHandler(this.statusTimer_Tick);
            // 
            // MainForm
            // 
            this.ClientSize = new Size(600, 360);
            this.Controls.Add(this.musicListView);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.statusLabel);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "曲一覧 - SWRS_BGM";
            this.Load += new EventHandler(this.MainForm_Load);
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #region メソッド
        /// <summary>
        /// 曲一覧を読み直します。
        /// </summary>
        private void RefreshList() {
            // Suspends redraw while every item is removed and re-added.
            this.musicListView.BeginUpdate();
            this.musicListView.Items.Clear();
            foreach(var entry in Settings.Instance.MusicList) {
                // Unused conditions become null and are filtered out before joining, so scene plus
                // characters reads "シーン, キャラクター" and an entry with none shows an empty column.
                var conditions = new[] {
                    entry.UseScene ? "シーン" : null,
                    entry.UseStages ? "ステージ" : null,
                    entry.UseCharacters ? "キャラクター" : null,
                    entry.UseFantasyHeaven ? "夢想天生" : null };
                var item = new ListViewItem(new[] { entry.Name, entry.FileName, string.Join(", ", conditions.Where(a => a != null).ToArray()) });
                // SelectedEntries and MarkCurrentMusic read the entry back from this Tag.
                item.Tag = entry;
                this.musicListView.Items.Add(item);
            }
            this.musicListView.EndUpdate();
            // The rebuilt items have the default font, so the bold mark is set again.
            this.MarkCurrentMusic();
        }

        /// <summary>
        /// 再生中の曲を太字にします。
        /// </summary>
        private void MarkCurrentMusic() {
            // Tag is typed object, so the comparison is by reference; when current is null, every
            // item gets the regular style.
            var current = Program.Player.CurrentMusic;
            foreach(ListViewItem item in this.musicListView.Items)
                item.Font = new Font(this.musicListView.Font, item.Tag == current ? FontStyle.Bold : FontStyle.Regular);
        }

        /// <summary>
        /// Built fresh on each read from the current selection.
        /// </summary>
        private MusicEntry[] SelectedEntries {
            get { return this.musicListView.SelectedItems.Cast<ListViewItem>().Select(a => (MusicEntry)a.Tag).ToArray(); }
        }
        #endregion
        #region イベントハンドラ
        private void MainForm_Load(object sender, EventArgs e) {
            Program.Player.MusicListChanged += this.Player_MusicListChanged;
            Program.Player.CurrentMusicChanged += this.Player_CurrentMusicChanged;
            this.RefreshList();
            // Fills the status label at once, since the timer's first tick comes only after its
            // one-second interval.
            this.statusTimer_Tick(this, EventArgs.Empty);
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e) {
            Program.Player.MusicListChanged -= this.Player_MusicListChanged;
            // Detaches the handlers so the player no longer calls into the closed form.
            Program.Player.CurrentMusicChanged -= this.Player_CurrentMusicChanged;
        }

        private void Player_MusicListChanged(object sender, EventArgs e) {
            this.RefreshList();
        }

        private void Player_CurrentMusicChanged(object sender, EventArgs e) {
            this.MarkCurrentMusic();
        }

        private void statusTimer_Tick(object sender, EventArgs e) {
            this.statusLabel.Text = (Program.Player.IsOpenALInstalled ? "OpenAL: 使用可能" : "OpenAL: 見つかりません") + "    " +
                (Program.Player.IsActive ? "ゲーム: 監視中" : "ゲーム: 起動していません");
        }

        private void addButton_Click(object sender, EventArgs e) {
            Program.Player.AddMusicEntry();
        }

        /// <summary>
        /// Also runs on a list double-click; with nothing selected it does nothing.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e) {
            if(this.SelectedEntries.Length > 0)
                Program.Player.EditMusicEntry(this.SelectedEntries);
        }

        private void deleteButton_Click(object sender, EventArgs e) {
            if(this.SelectedEntries.Length > 0)
                Program.Player.DeleteMusicEntry(this.SelectedEntries);
        }
        #endregion
    }
}
