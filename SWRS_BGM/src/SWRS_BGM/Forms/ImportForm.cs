/*
 * Dialog that splits a .dat file into music entries. FileName, and optionally ListFileName, must
 * be set before the form loads. The load handler fills one grid row per list-file line, or a
 * single row covering the whole file. The OK handler turns the checked rows into new MusicEntry
 * objects, which the caller reads from Entries after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SWRS_BGM.Forms {
    /// <summary>
    /// .dat ファイルからの曲の取り込みダイアログ クラス。
    /// </summary>
    /// <remarks>
    /// 一覧ファイルは 1 行 1 曲で、名前・開始位置・ループ位置 (開始位置から)・長さ (開始位置から)
    /// をタブで区切って書きます。位置と長さの単位はバイトです。
    /// </remarks>
    public sealed class ImportForm : Form {
        #region フィールド
        private IContainer components = null;
        private DataGridView tracksDataGridView;
        private DataGridViewCheckBoxColumn importColumn;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn startColumn;
        private DataGridViewTextBoxColumn loopColumn;
        private DataGridViewTextBoxColumn lengthColumn;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button okButton;
        private Button cancelButton;
        /// <summary>
        /// Empty until OK is pressed, then replaced by the entries for the checked rows.
        /// </summary>
        private List<MusicEntry> entries = new List<MusicEntry>();
        #endregion
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ImportForm() {
            InitializeComponent();
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// 取り込む .dat ファイルの名前を取得または設定します。
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 曲の一覧ファイル (.txt) の名前を取得または設定します。null なら、ファイル全体を 1 曲とします。
        /// </summary>
        public string ListFileName { get; set; }

        /// <summary>
        /// OK で閉じたときに、チェックされた行の曲を取得します。
        /// </summary>
        public IEnumerable<MusicEntry> Entries {
            get { return this.entries; }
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
            this.tracksDataGridView = new DataGridView();
            this.importColumn = new DataGridViewCheckBoxColumn();
            this.nameColumn = new DataGridViewTextBoxColumn();
            this.startColumn = new DataGridViewTextBoxColumn();
            this.loopColumn = new DataGridViewTextBoxColumn();
            this.lengthColumn = new DataGridViewTextBoxColumn();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.okButton = new Button();
            this.cancelButton = new Button();
            ((ISupportInitialize)(this.tracksDataGridView)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tracksDataGridView
            // 
            this.tracksDataGridView.AllowUserToAddRows = false;
            this.tracksDataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.importColumn,
            this.nameColumn,
            this.startColumn,
            this.loopColumn,
            this.lengthColumn});
            this.tracksDataGridView.Dock = DockStyle.Fill;
            this.tracksDataGridView.Name = "tracksDataGridView";
            this.tracksDataGridView.RowHeadersVisible = false;
            this.tracksDataGridView.TabIndex = 0;
            this.tracksDataGridView.DataError += (s, e) => e.Cancel = true;
            // 
            // columns
            // 
            this.importColumn.HeaderText = "取込";
            this.importColumn.Name = "importColumn";
            this.importColumn.Width = 40;
            this.nameColumn.HeaderText = "名前";
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.Width = 200;
            this.startColumn.HeaderText = "開始";
            this.startColumn.Name = "startColumn";
            this.startColumn.ValueType = typeof(int);
            this.loopColumn.HeaderText = "ループ";
            this.loopColumn.Name = "loopColumn";
            this.loopColumn.ValueType = typeof(int);
            this.lengthColumn.HeaderText = "長さ";
            this.lengthColumn.Name = "lengthColumn";
            this.lengthColumn.ValueType = typeof(int);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.cancelButton);
            this.flowLayoutPanel1.Controls.Add(this.okButton);
            this.flowLayoutPanel1.Dock = DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "キャンセル";
            // 
            // ImportForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(560, 360);
            this.Controls.Add(this.tracksDataGridView);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "ImportForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "曲の取り込み";
            this.Load += new EventHandler(this.ImportForm_Load);
            ((ISupportInitialize)(this.tracksDataGridView)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #region イベントハンドラ
        /// <summary>
        /// 読込時イベントハンドラ。一覧ファイルの各行、または ファイル全体を 1 行にします。
        /// </summary>
        private void ImportForm_Load(object sender, EventArgs e) {
            // Without a list file, the one row covers the whole file: start 0, loop 0 and length
            // equal to the file size in bytes.
            if(this.ListFileName == null) {
                this.tracksDataGridView.Rows.Add(true, Path.GetFileNameWithoutExtension(this.FileName), 0, 0, (int)new FileInfo(this.FileName).Length);
                return;
            }
            // Blank and whitespace-only lines are skipped.
            foreach(var line in File.ReadAllLines(this.ListFileName).Where(a => a.Trim().Length != 0)) {
                // Each line needs at least four tab-separated fields with numeric start, loop and
                // length. Fewer fields, or a non-number, throws from the load handler.
                var values = line.Split('\t');
                this.tracksDataGridView.Rows.Add(true, values[0], int.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]));
            }
        }

        /// <summary>
        /// OK押下時イベントハンドラ。チェックされた行を曲にします。
        /// </summary>
        private void okButton_Click(object sender, EventArgs e) {
            // Commits the cell being edited, so a check box or number changed just before OK is
            // counted.
            this.tracksDataGridView.EndEdit();
            // true.Equals(...) counts only rows whose check cell holds boolean true and gives
            // false for a null value. Convert.ToInt32 accepts both the ints filled at load and
            // edited cell values.
            this.entries = this.tracksDataGridView.Rows.Cast<DataGridViewRow>().Where(a => true.Equals(a.Cells[0].Value)).Select(a =>
                new MusicEntry(Settings.Instance.Document.Document) {
                    Name = (string)a.Cells[1].Value,
                    FileName = this.FileName,
                    StartPoint = Convert.ToInt32(a.Cells[2].Value),
                    LoopPoint = Convert.ToInt32(a.Cells[3].Value),
                    Length = Convert.ToInt32(a.Cells[4].Value)
                }).ToList();
        }
        #endregion
    }
}
