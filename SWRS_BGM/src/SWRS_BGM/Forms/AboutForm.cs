/*
 * Shows a fixed-size about dialog with an image on the left, the entry assembly's title and
 * product version, and four link labels that each hand a web address to the shell.
 * InitializeComponent builds and lays out every control. The Load handler then fills the
 * placeholders in the description label, so the designer text must still contain "{$description}"
 * and "{$version}" when Load runs. The OK button is both the accept and the cancel button, so
 * Enter and Escape both close the dialog with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using SWRS_BGM;

namespace SWRS_BGM.Forms {
    /// <summary>
    /// バージョン情報ダイアログ クラス。
    /// </summary>
    public sealed class AboutForm : Form {
        #region フィールド
        /// <summary>
        /// Container for designer-created components; it stays null unless the designer adds some,
        /// and Dispose only disposes it when it is set.
        /// </summary>
        private IContainer components = null;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button okButton;
        private Label label1;
        private FlowLayoutPanel flowLayoutPanel2;
        private Label label2;
        private Label descriptionLabel;
        private Label label3;
        private LinkLabel linqLabel;
        private LinkLabel openTKLabel;
        private LinkLabel openALLabel;
        private LinkLabel sounDecoderLinkLabel;
        #endregion
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public AboutForm() {
            InitializeComponent();
        }
        #endregion
        #region 破棄
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            // Managed resources are released only on an explicit Dispose, not when called from a
            // finalizer with disposing false.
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutForm));
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.okButton = new Button();
            this.label1 = new Label();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.label2 = new Label();
            this.descriptionLabel = new Label();
            this.label3 = new Label();
            this.linqLabel = new LinkLabel();
            this.openTKLabel = new LinkLabel();
            this.openALLabel = new LinkLabel();
            this.sounDecoderLinkLabel = new LinkLabel();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.okButton);
            this.flowLayoutPanel1.Dock = DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new Point(8, 172);
            this.flowLayoutPanel1.Margin = new Padding(3, 4, 3, 4);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(376, 31);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.FlatStyle = FlatStyle.System;
            this.okButton.Location = new Point(298, 4);
            this.okButton.Margin = new Padding(3, 4, 3, 4);
            this.okButton.MinimumSize = new Size(0, 21);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // label1
            // 
            this.label1.Dock = DockStyle.Left;
            this.label1.Image = (Image)resources.GetObject("label1.Image");
            this.label1.ImageAlign = ContentAlignment.TopRight;
            this.label1.Location = new Point(8, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(58, 163);
            this.label1.TabIndex = 3;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this.label2);
            this.flowLayoutPanel2.Controls.Add(this.descriptionLabel);
            this.flowLayoutPanel2.Controls.Add(this.label3);
            this.flowLayoutPanel2.Controls.Add(this.linqLabel);
            this.flowLayoutPanel2.Controls.Add(this.openTKLabel);
            this.flowLayoutPanel2.Controls.Add(this.openALLabel);
            this.flowLayoutPanel2.Controls.Add(this.sounDecoderLinkLabel);
            this.flowLayoutPanel2.Dock = DockStyle.Fill;
            this.flowLayoutPanel2.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanel2.Location = new Point(66, 9);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Padding = new Padding(7, 3, 0, 0);
            this.flowLayoutPanel2.Size = new Size(318, 163);
            this.flowLayoutPanel2.TabIndex = 4;
            this.flowLayoutPanel2.WrapContents = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.FlatStyle = FlatStyle.System;
            this.label2.ForeColor = Color.FromArgb(0, 51, 153);
            this.label2.Location = new Point(10, 3);
            this.label2.Margin = new Padding(3, 0, 3, 14);
            this.label2.Name = "label2";
            this.label2.Size = new Size(68, 15);
            this.label2.TabIndex = 0;
            this.label2.Text = "SWRS_BGM";
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.FlatStyle = FlatStyle.System;
            this.descriptionLabel.Location = new Point(10, 32);
            this.descriptionLabel.Margin = new Padding(3, 0, 3, 14);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(101, 30);
            this.descriptionLabel.TabIndex = 1;
            this.descriptionLabel.Text = "{$description}\r\nVersion {$version}";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.FlatStyle = FlatStyle.System;
            this.label3.Location = new Point(10, 76);
            this.label3.Margin = new Padding(3, 0, 3, 3);
            this.label3.Name = "label3";
            this.label3.Size = new Size(118, 15);
            this.label3.TabIndex = 2;
            this.label3.Text = "使用コンポーネント:";
            // 
            // linqLabel
            // 
            this.linqLabel.AutoSize = true;
            this.linqLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this.linqLabel.LinkColor = SystemColors.HotTrack;
            this.linqLabel.Location = new Point(27, 94);
            this.linqLabel.Margin = new Padding(20, 0, 0, 0);
            this.linqLabel.Name = "linqLabel";
            this.linqLabel.Size = new Size(68, 15);
            this.linqLabel.TabIndex = 3;
            this.linqLabel.TabStop = true;
            this.linqLabel.Text = "LINQBridge";
            this.linqLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linqLabel_LinkClicked);
            // 
            // openTKLabel
            // 
            this.openTKLabel.AutoSize = true;
            this.openTKLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this.openTKLabel.LinkColor = SystemColors.HotTrack;
            this.openTKLabel.Location = new Point(27, 109);
            this.openTKLabel.Margin = new Padding(20, 0, 0, 0);
            this.openTKLabel.Name = "openTKLabel";
            this.openTKLabel.Size = new Size(50, 15);
            this.openTKLabel.TabIndex = 4;
            this.openTKLabel.TabStop = true;
            this.openTKLabel.Text = "OpenTK";
            this.openTKLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.openTKLabel_LinkClicked);
            // 
            // openALLabel
            // 
            this.openALLabel.AutoSize = true;
            this.openALLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this.openALLabel.LinkColor = SystemColors.HotTrack;
            this.openALLabel.Location = new Point(27, 124);
            this.openALLabel.Margin = new Padding(20, 0, 0, 0);
            this.openALLabel.Name = "openALLabel";
            this.openALLabel.Size = new Size(50, 15);
            this.openALLabel.TabIndex = 5;
            this.openALLabel.TabStop = true;
            this.openALLabel.Text = "OpenAL";
            this.openALLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.openALLabel_LinkClicked);
            // 
            // sounDecoderLinkLabel
            // 
            this.sounDecoderLinkLabel.AutoSize = true;
            this.sounDecoderLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            this.sounDecoderLinkLabel.LinkColor = SystemColors.HotTrack;
            this.sounDecoderLinkLabel.Location = new Point(27, 139);
            this.sounDecoderLinkLabel.Margin = new Padding(20, 0, 0, 0);
            this.sounDecoderLinkLabel.Name = "sounDecoderLinkLabel";
            this.sounDecoderLinkLabel.Size = new Size(78, 15);
            this.sounDecoderLinkLabel.TabIndex = 6;
            this.sounDecoderLinkLabel.TabStop = true;
            this.sounDecoderLinkLabel.Text = "SounDecoder";
            this.sounDecoderLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.sounDecoderLinkLabel_LinkClicked);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.okButton;
            this.ClientSize = new Size(392, 212);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.Padding = new Padding(8, 9, 8, 9);
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SWRS_BGM について";
            this.Load += new EventHandler(this.AboutForm_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #region イベントハンドラ
        /// <summary>
        /// 読込時イベントハンドラ。
        /// </summary>
        /// <param name="sender">sender引数。</param>
        /// <param name="e">e引数。</param>
        private void AboutForm_Load(object sender, EventArgs e) {
            // Without visual styles, or on an OS whose major version is below 6, this falls back
            // from the Segoe UI font set in InitializeComponent to the default system font.
            if(!Application.RenderWithVisualStyles || Environment.OSVersion.Version.Major < 6)
                this.Font = SystemFonts.DefaultFont;
            // The entry assembly must carry an AssemblyTitleAttribute, because the code takes
            // element [0] of the attribute array without checking its length.
            string title = ((AssemblyTitleAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;
            descriptionLabel.Text = descriptionLabel.Text.Replace("{$description}", title).Replace("{$version}", Application.ProductVersion);
        }

        /// <summary>
        /// OK押下時イベントハンドラ。
        /// </summary>
        /// <param name="sender">sender引数。</param>
        /// <param name="e">e引数。</param>
        private void okButton_Click(object sender, EventArgs e) {
            // DialogResult is already OK through the button's DialogResult property, so closing
            // here only ends the dialog.
            this.Close();
        }

        /// <summary>
        /// LINQBridgeリンククリック時イベントハンドラ。
        /// </summary>
        /// <param name="sender">sender引数。</param>
        /// <param name="e">e引数。</param>
        private void linqLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Passing a web address to Process.Start lets the shell open it with the default
            // handler; any exception it throws is not caught in this handler.
            Process.Start("http://code.google.com/p/linqbridge/");
        }

        /// <summary>
        /// OpenTKリンククリック時イベントハンドラ。
        /// </summary>
        /// <param name="sender">sender引数。</param>
        /// <param name="e">e引数。</param>
        private void openTKLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start("http://www.opentk.com/");
        }

        /// <summary>
        /// OpenALリンククリック時イベントハンドラ。
        /// </summary>
        /// <param name="sender">sender引数。</param>
        /// <param name="e">e引数。</param>
        private void openALLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start("http://connect.creativelabs.com/openal/");
        }

        /// <summary>
        /// SounDecoder リンククリック時イベントハンドラ。
        /// </summary>
        /// <param name="sender">sender引数。</param>
        /// <param name="e">e引数。</param>
        private void sounDecoderLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start("http://sdecoder.eplusx.net/");
        }
        #endregion
    }
}
