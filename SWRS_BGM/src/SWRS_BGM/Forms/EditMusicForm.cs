/*
 * Dialog that edits one or several MusicEntry objects in place. TargetEntries must be set before
 * the form loads, because the load handler fills every control from the first entry. Only after
 * that does it attach change handlers, which record edited controls in changedControls. On OK, a
 * single entry gets every value written back, while several entries get only the values whose
 * controls were recorded. The scenes, stages and characters arrays are built in the same order as
 * the list and combo box items, so an item index also indexes the matching array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SWRSLib;

namespace SWRS_BGM.Forms {
    using LinqBridge;

    /// <summary>
    /// 曲の追加・編集ダイアログ クラス。
    /// </summary>
    public sealed class EditMusicForm : Form {
        #region フィールド
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBox nameTextBox;
        private TextBox fileNameTextBox;
        private NumericUpDown volumeNumericUpDown;
        private NumericUpDown loopPointNumericUpDown;
        private ComboBox loopUnitsComboBox;
        private CheckBox useLoopCheckBox;
        private CheckBox reselectImmediatelyCheckBox;
        private CheckBox useSceneCheckBox;
        private CheckedListBox sceneCheckedListBox;
        private CheckBox useStagesCheckBox;
        private CheckedListBox stagesCheckedListBox;
        private CheckBox useCharactersCheckBox;
        private ComboBox firstCharacterComboBox;
        private ComboBox secondCharacterComboBox;
        private Button addPairButton;
        private Button removePairButton;
        private ListBox charactersListBox;
        private CheckBox useFantasyHeavenCheckBox;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// The entries being edited. The list is new but the MusicEntry objects are the caller's
        /// own, so OK changes them directly.
        /// </summary>
        private List<MusicEntry> targetEntries = new List<MusicEntry>();
        /// <summary>
        /// Only scenes with a display string are kept, and the checked list is filled from this
        /// array, so item i is scenes[i]. The stages array on the next line follows the same rule.
        /// </summary>
        private readonly Scene[] scenes = Enum.GetValues(typeof(Scene)).Cast<Scene>().Where(a => Program.ConvertSceneToString(a) != null).ToArray();
        private readonly Stages[] stages = Enum.GetValues(typeof(Stages)).Cast<Stages>().Where(a => Program.ConvertStagesToString(a) != null).ToArray();
        /// <summary>
        /// Every Character value, including Random, is kept; both combo boxes list them in this
        /// order.
        /// </summary>
        private readonly Character[] characters = Enum.GetValues(typeof(Character)).Cast<Character>().ToArray();
        /// <summary>
        /// 変更された入力欄。複数の曲を編集するときは、変更された欄だけを書き込みます。
        /// </summary>
        private readonly HashSet<Control> changedControls = new HashSet<Control>();
        #endregion
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public EditMusicForm() {
            InitializeComponent();
        }
        #endregion
        #region プロパティ
        /// <summary>
        /// 編集する曲を取得または設定します。OK で閉じたとき、入力した値が書き込まれています。
        /// </summary>
        public IEnumerable<MusicEntry> TargetEntries {
            get { return this.targetEntries; }
            // Copies the sequence into a list so Count and First can be used safely during load
            // and OK.
            set { this.targetEntries = value.ToList(); }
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
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.nameTextBox = new TextBox();
            this.fileNameTextBox = new TextBox();
            this.volumeNumericUpDown = new NumericUpDown();
            this.loopPointNumericUpDown = new NumericUpDown();
            this.loopUnitsComboBox = new ComboBox();
            this.useLoopCheckBox = new CheckBox();
            this.reselectImmediatelyCheckBox = new CheckBox();
            this.useSceneCheckBox = new CheckBox();
            this.sceneCheckedListBox = new CheckedListBox();
            this.useStagesCheckBox = new CheckBox();
            this.stagesCheckedListBox = new CheckedListBox();
            this.useCharactersCheckBox = new CheckBox();
            this.firstCharacterComboBox = new ComboBox();
            this.secondCharacterComboBox = new ComboBox();
            this.addPairButton = new Button();
            this.removePairButton = new Button();
            this.charactersListBox = new ListBox();
            this.useFantasyHeavenCheckBox = new CheckBox();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.AddRow("名前:", this.nameTextBox, null);
            this.AddRow("ファイル:", this.fileNameTextBox, null);
            this.AddRow("音量 (%):", this.volumeNumericUpDown, this.reselectImmediatelyCheckBox);
            this.AddRow("ループ位置:", this.loopPointNumericUpDown, this.loopUnitsComboBox);
            this.AddRow(null, this.useLoopCheckBox, this.useFantasyHeavenCheckBox);
            this.AddRow(null, this.useSceneCheckBox, this.useStagesCheckBox);
            this.AddRow(null, this.sceneCheckedListBox, this.stagesCheckedListBox);
            this.AddRow(null, this.useCharactersCheckBox, null);
            this.AddRow(null, this.firstCharacterComboBox, this.secondCharacterComboBox);
            this.AddRow(null, this.addPairButton, this.removePairButton);
            this.AddRow(null, this.charactersListBox, null);
            // 
            // nameTextBox, fileNameTextBox
            // 
            this.nameTextBox.Name = "nameTextBox";
            this.fileNameTextBox.Name = "fileNameTextBox";
            // 
            // volumeNumericUpDown
            // 
            this.volumeNumericUpDown.Maximum = 100;
            this.volumeNumericUpDown.Name = "volumeNumericUpDown";
            // 
            // loopPointNumericUpDown
            // 
            this.loopPointNumericUpDown.DecimalPlaces = 3;
            this.loopPointNumericUpDown.Maximum = int.MaxValue;
            this.loopPointNumericUpDown.Name = "loopPointNumericUpDown";
            // 
            // loopUnitsComboBox
            // 
            this.loopUnitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.loopUnitsComboBox.Items.AddRange(new object[] { "秒", "サンプル" });
            this.loopUnitsComboBox.Name = "loopUnitsComboBox";
            // 
            // check boxes
            // 
            this.useLoopCheckBox.Name = "useLoopCheckBox";
            this.useLoopCheckBox.Text = "ループする";
            this.reselectImmediatelyCheckBox.Name = "reselectImmediatelyCheckBox";
            this.reselectImmediatelyCheckBox.Text = "条件が変わったらすぐに選び直す";
            this.useSceneCheckBox.Name = "useSceneCheckBox";
            this.useSceneCheckBox.Text = "シーンで選ぶ";
            this.useStagesCheckBox.Name = "useStagesCheckBox";
            this.useStagesCheckBox.Text = "ステージで選ぶ";
            this.useCharactersCheckBox.Name = "useCharactersCheckBox";
            this.useCharactersCheckBox.Text = "キャラクターの組み合わせで選ぶ";
            this.useFantasyHeavenCheckBox.Name = "useFantasyHeavenCheckBox";
            this.useFantasyHeavenCheckBox.Text = "夢想天生";
            foreach(var checkBox in new[] { this.useLoopCheckBox, this.reselectImmediatelyCheckBox, this.useSceneCheckBox, this.useStagesCheckBox, this.useCharactersCheckBox, this.useFantasyHeavenCheckBox })
                checkBox.AutoSize = true;
            // 
            // sceneCheckedListBox, stagesCheckedListBox
            // 
            this.sceneCheckedListBox.CheckOnClick = true;
            this.sceneCheckedListBox.Items.AddRange(this.scenes.Select(a => (object)Program.ConvertSceneToString(a)).ToArray());
            this.sceneCheckedListBox.Name = "sceneCheckedListBox";
            this.sceneCheckedListBox.Size = new Size(180, 140);
            this.stagesCheckedListBox.CheckOnClick = true;
            this.stagesCheckedListBox.Items.AddRange(this.stages.Select(a => (object)Program.ConvertStagesToString(a)).ToArray());
            this.stagesCheckedListBox.Name = "stagesCheckedListBox";
            this.stagesCheckedListBox.Size = new Size(180, 140);
            // 
            // firstCharacterComboBox, secondCharacterComboBox
            // 
            this.firstCharacterComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.firstCharacterComboBox.Items.AddRange(this.characters.Select(a => (object)Program.ConvertCharacterToString(a)).ToArray());
            this.firstCharacterComboBox.Name = "firstCharacterComboBox";
            this.firstCharacterComboBox.SelectedIndex = 0;
            this.secondCharacterComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.secondCharacterComboBox.Items.AddRange(this.characters.Select(a => (object)Program.ConvertCharacterToString(a)).ToArray());
            this.secondCharacterComboBox.Name = "secondCharacterComboBox";
            this.secondCharacterComboBox.SelectedIndex = 0;
            // 
            // addPairButton, removePairButton
            // 
            this.addPairButton.Name = "addPairButton";
            this.addPairButton.Text = "組み合わせを追加";
            this.addPairButton.AutoSize = true;
            this.addPairButton.Click += new EventHandler(this.addPairButton_Click);
            this.removePairButton.Name = "removePairButton";
            this.removePairButton.Text = "組み合わせを削除";
            this.removePairButton.AutoSize = true;
            this.removePairButton.Click += new EventHandler(this.removePairButton_Click);
            // 
            // charactersListBox
            // 
            this.charactersListBox.Name = "charactersListBox";
            this.charactersListBox.Size = new Size(360, 80);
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
            // EditMusicForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(520, 620);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditMusicForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "曲の設定";
            this.Load += new EventHandler(this.EditMusicForm_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 表に 1 行 (ラベルと最大 2 つのコントロール) を追加します。
        /// </summary>
        private void AddRow(string label, Control first, Control second) {
            // RowCount++ yields the old count as the new row's index. On the first call row is 0
            // and RowCount becomes 1.
            int row = this.tableLayoutPanel1.RowCount++;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Rows without a label leave column 0 empty.
            if(label != null)
                this.tableLayoutPanel1.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            first.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Controls.Add(first, 1, row);
            // With no second control, the first spans columns 1 and 2 so it fills the whole row.
            if(second != null)
                this.tableLayoutPanel1.Controls.Add(second, 2, row);
            else
                this.tableLayoutPanel1.SetColumnSpan(first, 2);
        }
        #endregion
        #region イベントハンドラ
        /// <summary>
        /// 読込時イベントハンドラ。最初の曲の値を表示します。
        /// </summary>
        private void EditMusicForm_Load(object sender, EventArgs e) {
            // First throws on an empty list, so at least one entry must be set. With several
            // entries, the first one's values are shown.
            var entry = this.targetEntries.First();
            bool single = this.targetEntries.Count == 1;
            // Name and file differ per entry, so with several entries these fields are blanked and
            // disabled, and OK never writes them.
            this.nameTextBox.Text = single ? entry.Name : string.Empty;
            this.fileNameTextBox.Text = single ? entry.FileName : string.Empty;
            this.nameTextBox.Enabled = this.fileNameTextBox.Enabled = single;
            // Volume is stored as a fraction and shown as a rounded percent: 0.754 becomes 75. The
            // control's range of 0 to 100 makes the Value setter throw for a volume above 1.
            this.volumeNumericUpDown.Value = (decimal)Math.Round(entry.Volume * 100);
            this.loopPointNumericUpDown.Value = (decimal)entry.LoopPoint;
            // Index 1 is サンプル (samples); anything else shows 秒 (seconds).
            this.loopUnitsComboBox.SelectedIndex = entry.LoopUnits == LoopUnits.Samples ? 1 : 0;
            this.useLoopCheckBox.Checked = entry.UseLoop;
            this.reselectImmediatelyCheckBox.Checked = entry.ReselectImmediately;
            this.useSceneCheckBox.Checked = entry.UseScene;
            this.useStagesCheckBox.Checked = entry.UseStages;
            this.useCharactersCheckBox.Checked = entry.UseCharacters;
            this.useFantasyHeavenCheckBox.Checked = entry.UseFantasyHeaven;
            // Item i corresponds to scenes[i], because the items were added from that array.
            for(int i = 0; i < this.scenes.Length; i++)
                this.sceneCheckedListBox.SetItemChecked(i, entry.Scene.Contains(this.scenes[i]));
            for(int i = 0; i < this.stages.Length; i++)
                this.stagesCheckedListBox.SetItemChecked(i, entry.Stages.Contains(this.stages[i]));
            foreach(var pair in entry.Characters)
                this.charactersListBox.Items.Add(new PairItem(pair));

            // 表示後の変更を記録します。
            foreach(var control in new Control[] { this.nameTextBox, this.fileNameTextBox, this.loopUnitsComboBox })
                control.TextChanged += (s, a) => this.changedControls.Add((Control)s);
            // The handlers are attached only after the controls are filled, so loading the values
            // does not itself mark every control as changed. The loop-unit combo box is tracked
            // through TextChanged, which fires when its selection changes.
            foreach(var control in new[] { this.volumeNumericUpDown, this.loopPointNumericUpDown })
                control.ValueChanged += (s, a) => this.changedControls.Add((Control)s);
            foreach(var control in new[] { this.useLoopCheckBox, this.reselectImmediatelyCheckBox, this.useSceneCheckBox, this.useStagesCheckBox, this.useCharactersCheckBox, this.useFantasyHeavenCheckBox })
                control.CheckedChanged += (s, a) => this.changedControls.Add((Control)s);
            // ItemCheck fires before the check state changes, but only the sender is recorded, so
            // that timing does not matter here.
            foreach(var control in new[] { this.sceneCheckedListBox, this.stagesCheckedListBox })
                control.ItemCheck += (s, a) => this.changedControls.Add((Control)s);
        }

        private void addPairButton_Click(object sender, EventArgs e) {
            // Combo box indexes map to the characters array because both were filled in the same
            // order. Duplicate pairs are not rejected.
            this.charactersListBox.Items.Add(new PairItem(new Tuple<Character, Character>(
                this.characters[this.firstCharacterComboBox.SelectedIndex], this.characters[this.secondCharacterComboBox.SelectedIndex])));
            // The pair list has no change event of its own, so the add and remove buttons record
            // it as changed.
            this.changedControls.Add(this.charactersListBox);
        }

        private void removePairButton_Click(object sender, EventArgs e) {
            // SelectedIndex is -1 when nothing is selected, and then nothing is removed or
            // recorded.
            if(this.charactersListBox.SelectedIndex >= 0) {
                this.charactersListBox.Items.RemoveAt(this.charactersListBox.SelectedIndex);
                this.changedControls.Add(this.charactersListBox);
            }
        }

        /// <summary>
        /// OK押下時イベントハンドラ。1 曲なら全ての値を、複数なら変更された値だけを書き込みます。
        /// </summary>
        private void okButton_Click(object sender, EventArgs e) {
            bool single = this.targetEntries.Count == 1;
            // Decides per control whether its value is written: always for a single entry,
            // otherwise only if the control was recorded as changed.
            Func<Control, bool> write = a => single || this.changedControls.Contains(a);
            foreach(var entry in this.targetEntries) {
                if(single) {
                    entry.Name = this.nameTextBox.Text;
                    entry.FileName = this.fileNameTextBox.Text;
                }
                if(write(this.volumeNumericUpDown))
                    entry.Volume = (double)this.volumeNumericUpDown.Value / 100;
                if(write(this.loopPointNumericUpDown))
                    entry.LoopPoint = (double)this.loopPointNumericUpDown.Value;
                if(write(this.loopUnitsComboBox))
                    entry.LoopUnits = this.loopUnitsComboBox.SelectedIndex == 1 ? LoopUnits.Samples : LoopUnits.Seconds;
                if(write(this.useLoopCheckBox))
                    entry.UseLoop = this.useLoopCheckBox.Checked;
                if(write(this.reselectImmediatelyCheckBox))
                    entry.ReselectImmediately = this.reselectImmediatelyCheckBox.Checked;
                if(write(this.useSceneCheckBox))
                    entry.UseScene = this.useSceneCheckBox.Checked;
                if(write(this.useStagesCheckBox))
                    entry.UseStages = this.useStagesCheckBox.Checked;
                if(write(this.useCharactersCheckBox))
                    entry.UseCharacters = this.useCharactersCheckBox.Checked;
                if(write(this.useFantasyHeavenCheckBox))
                    entry.UseFantasyHeaven = this.useFantasyHeavenCheckBox.Checked;
                if(write(this.sceneCheckedListBox)) {
                    // Replaces rather than merges: the list is cleared and refilled from the
                    // checked indices, each mapped through scenes.
                    entry.Scene.Clear();
                    entry.Scene.AddRange(this.sceneCheckedListBox.CheckedIndices.Cast<int>().Select(i => this.scenes[i]));
                }
                if(write(this.stagesCheckedListBox)) {
                    entry.Stages.Clear();
                    entry.Stages.AddRange(this.stagesCheckedListBox.CheckedIndices.Cast<int>().Select(i => this.stages[i]));
                }
                if(write(this.charactersListBox)) {
                    entry.Characters.Clear();
                    // Every item in the pair list is a PairItem, so the cast recovers the stored
                    // pairs in list order.
                    entry.Characters.AddRange(this.charactersListBox.Items.Cast<PairItem>().Select(a => a.Pair));
                }
            }
        }
        #endregion
        #region 組み合わせ項目
        /// <summary>
        /// 組み合わせ一覧の項目。
        /// </summary>
        private sealed class PairItem {
            /// <summary>
            /// Wraps a character pair so the ListBox shows its text through ToString while the pair
            /// itself stays available for OK.
            /// </summary>
            public PairItem(Tuple<Character, Character> pair) {
                this.Pair = pair;
            }

            public Tuple<Character, Character> Pair { get; private set; }

            public override string ToString() {
                // Shows both display names joined by " - ", for example the first and second
                // character names of the pair.
                return Program.ConvertCharacterToString(this.Pair.First) + " - " + Program.ConvertCharacterToString(this.Pair.Second);
            }
        }
        #endregion
    }
}
