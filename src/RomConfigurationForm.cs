/*
 * A dialog that edits a RomConfiguration of three camera rows. Set Configuration before showing it
 * and read it back after OK. Each row's checkbox and button map to their row through _Camera, so
 * one handler of each kind serves all three rows. Configure opens ConfigurationForm in line mode
 * on the row's configuration string and keeps the result only on OK. One shared tracker loads each
 * row's configuration to get the camera name, which the status labels show and okButton_Click
 * checks.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace PelriTix.PositionSense
{
    /// <summary>
    /// Configures the three RoM cameras, Rear, Side and Top: each row enables its test and
    /// configures its camera with the headband ConfigurationForm.
    /// </summary>
    internal class RomConfigurationForm : Form
    {
        private Strings _strings;
        /// <summary>
        /// Handlers edit these row objects in place. The Configuration setter replaces the whole
        /// object, so it must run before Load for the checkboxes to show the given rows.
        /// </summary>
        private RomConfiguration _config = new RomConfiguration();
        /// <summary>
        /// Reads the camera name out of each row's tracker configuration.
        /// </summary>
        private ITracker _tracker = new Tracker();

        public RomConfigurationForm(Strings strings)
        {
            _strings = strings ?? Strings.Default;

            InitializeComponent();

            Text = _strings[StringId.RomCF_Title];
            rearGroupBox.Text = _strings[StringId.RomCF_RearDescription];
            sideGroupBox.Text = _strings[StringId.RomCF_SideDescription];
            topGroupBox.Text = _strings[StringId.RomCF_TopDescription];
            rearEnableCheckBox.Text = sideEnableCheckBox.Text = topEnableCheckBox.Text = _strings[StringId.RomCC_EnableCheckBox];
            rearConfigureButton.Text = sideConfigureButton.Text = topConfigureButton.Text = _strings[StringId.RomCC_ConfigureButton];
            okButton.Text = _strings[StringId.OK];
            cancelButton.Text = _strings[StringId.Cancel];
        }

        /// <summary>
        /// RomConfiguration.Save of the rows; a value that does not load gives empty rows.
        /// </summary>
        public string Configuration
        {
            // Save serializes the rows as they stand, including every in-place edit made through
            // the checkboxes and Configure.
            get { return RomConfiguration.Save(_config); }
            set { _config = RomConfiguration.Load(value) ?? new RomConfiguration(); }
        }

        #region event handlers

        private void RomConfigurationForm_Load(object sender, EventArgs e)
        {
            // Setting Checked to true raises CheckedChanged, which writes the same value back into
            // the row, so this leaves the row unchanged.
            rearEnableCheckBox.Checked = _config.Rear.Enabled;
            sideEnableCheckBox.Checked = _config.Side.Enabled;
            topEnableCheckBox.Checked = _config.Top.Enabled;
            _UpdateStatus();
        }

        private void enableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only the row's flag changes here. The status label is refreshed only by Load and
            // Configure, and the row is validated only by OK.
            _Camera(sender).Enabled = ((CheckBox)sender).Checked;
        }

        private void configureButton_Click(object sender, EventArgs e)
        {
            AtCameraConfiguration camera = _Camera(sender);
            // The description passed is the same string as the row's group box title.
            using (ConfigurationForm form = new ConfigurationForm(TrackerMode.Line, _strings, _Description(camera)))
            {
                form.Configuration = camera.Configuration;
                // On any other result the row keeps its previous configuration string.
                if (DialogResult.OK == form.ShowDialog(this))
                {
                    camera.Configuration = form.Configuration;
                    _UpdateStatus();
                }
            }
        }

        /// <summary>
        /// Every enabled camera must be configured; otherwise the issues are listed and the dialog
        /// stays open.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            StringBuilder issues = new StringBuilder();
            // Disabled rows are never checked, so they may keep an empty or unloadable
            // configuration.
            if (_config.Rear.Enabled && _CameraName(_config.Rear) == null)
                issues.AppendLine(_strings[StringId.RomCF_Message_RearCameraWrong]);
            if (_config.Side.Enabled && _CameraName(_config.Side) == null)
                issues.AppendLine(_strings[StringId.RomCF_Message_SideCameraWrong]);
            if (_config.Top.Enabled && _CameraName(_config.Top) == null)
                issues.AppendLine(_strings[StringId.RomCF_Message_TopCameraWrong]);

            if (issues.Length > 0)
            {
                issues.AppendLine();
                issues.Append(_strings[StringId.RomCF_Message_CorrectTheseIssues]);
                MessageBox.Show(this, issues.ToString(), _strings[StringId.RomCF_Message_Title],
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // None keeps the dialog open. The OK result is set only at the end of this method,
                // once every enabled row has a camera name.
                DialogResult = DialogResult.None;
                return;
            }
            DialogResult = DialogResult.OK;
        }

        #endregion

        #region methods

        private AtCameraConfiguration _Camera(object control)
        {
            // Any control not matched here, including the top row's checkbox and button, falls
            // through to Top.
            if (control == rearEnableCheckBox || control == rearConfigureButton)
                return _config.Rear;
            if (control == sideEnableCheckBox || control == sideConfigureButton)
                return _config.Side;
            return _config.Top;
        }

        private string _Description(AtCameraConfiguration camera)
        {
            // This compares by reference against the row objects held in _config, so it must
            // receive one of them, as configureButton_Click does.
            if (camera == _config.Rear)
                return _strings[StringId.RomCF_RearDescription];
            if (camera == _config.Side)
                return _strings[StringId.RomCF_SideDescription];
            return _strings[StringId.RomCF_TopDescription];
        }

        /// <summary>
        /// The camera's name when its configuration loads and is complete, else null.
        /// </summary>
        private string _CameraName(AtCameraConfiguration camera)
        {
            // An empty string is rejected before loading. A failed load or incomplete
            // configuration also gives null, and nothing further is read from the tracker.
            if (string.IsNullOrEmpty(camera.Configuration) ||
                !_tracker.LoadConfiguration(camera.Configuration) || !_tracker.IsFullyConfigured)
                return null;
            return _tracker.CameraId.DisplayName;
        }

        private void _UpdateStatus()
        {
            // Each label shows the camera's display name, or the not-configured text when
            // _CameraName returns null.
            rearStatusLabel.Text = _CameraName(_config.Rear) ?? _strings[StringId.RomCC_Status_NotConfigured];
            sideStatusLabel.Text = _CameraName(_config.Side) ?? _strings[StringId.RomCC_Status_NotConfigured];
            topStatusLabel.Text = _CameraName(_config.Top) ?? _strings[StringId.RomCC_Status_NotConfigured];
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private GroupBox rearGroupBox;
        private CheckBox rearEnableCheckBox;
        private Label rearStatusLabel;
        private Button rearConfigureButton;
        private GroupBox sideGroupBox;
        private CheckBox sideEnableCheckBox;
        private Label sideStatusLabel;
        private Button sideConfigureButton;
        private GroupBox topGroupBox;
        private CheckBox topEnableCheckBox;
        private Label topStatusLabel;
        private Button topConfigureButton;
        private Button okButton;
        private Button cancelButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rearGroupBox = new GroupBox();
            this.rearEnableCheckBox = new CheckBox();
            this.rearStatusLabel = new Label();
            this.rearConfigureButton = new Button();
            this.sideGroupBox = new GroupBox();
            this.sideEnableCheckBox = new CheckBox();
            this.sideStatusLabel = new Label();
            this.sideConfigureButton = new Button();
            this.topGroupBox = new GroupBox();
            this.topEnableCheckBox = new CheckBox();
            this.topStatusLabel = new Label();
            this.topConfigureButton = new Button();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.rearGroupBox.SuspendLayout();
            this.sideGroupBox.SuspendLayout();
            this.topGroupBox.SuspendLayout();
            this.SuspendLayout();
            //
            // rearGroupBox
            //
            this.rearGroupBox.Controls.Add(this.rearEnableCheckBox);
            this.rearGroupBox.Controls.Add(this.rearStatusLabel);
            this.rearGroupBox.Controls.Add(this.rearConfigureButton);
            this.rearGroupBox.Location = new System.Drawing.Point(12, 12);
            this.rearGroupBox.Name = "rearGroupBox";
            this.rearGroupBox.Size = new System.Drawing.Size(400, 50);
            this.rearGroupBox.TabIndex = 0;
            this.rearGroupBox.TabStop = false;
            this.rearGroupBox.Text = "Rear (Lateral Flexion)";
            //
            // rearEnableCheckBox
            //
            this.rearEnableCheckBox.AutoSize = true;
            this.rearEnableCheckBox.Location = new System.Drawing.Point(10, 21);
            this.rearEnableCheckBox.Name = "rearEnableCheckBox";
            this.rearEnableCheckBox.Size = new System.Drawing.Size(59, 17);
            this.rearEnableCheckBox.TabIndex = 0;
            this.rearEnableCheckBox.Text = "Enable";
            this.rearEnableCheckBox.CheckedChanged += new EventHandler(this.enableCheckBox_CheckedChanged);
            //
            // rearStatusLabel
            //
            this.rearStatusLabel.Location = new System.Drawing.Point(90, 22);
            this.rearStatusLabel.Name = "rearStatusLabel";
            this.rearStatusLabel.Size = new System.Drawing.Size(200, 17);
            this.rearStatusLabel.TabIndex = 1;
            this.rearStatusLabel.Text = "(Not configured)";
            //
            // rearConfigureButton
            //
            this.rearConfigureButton.Location = new System.Drawing.Point(300, 17);
            this.rearConfigureButton.Name = "rearConfigureButton";
            this.rearConfigureButton.Size = new System.Drawing.Size(90, 23);
            this.rearConfigureButton.TabIndex = 2;
            this.rearConfigureButton.Text = "Configure...";
            this.rearConfigureButton.Click += new EventHandler(this.configureButton_Click);
            //
            // sideGroupBox
            //
            this.sideGroupBox.Controls.Add(this.sideEnableCheckBox);
            this.sideGroupBox.Controls.Add(this.sideStatusLabel);
            this.sideGroupBox.Controls.Add(this.sideConfigureButton);
            this.sideGroupBox.Location = new System.Drawing.Point(12, 68);
            this.sideGroupBox.Name = "sideGroupBox";
            this.sideGroupBox.Size = new System.Drawing.Size(400, 50);
            this.sideGroupBox.TabIndex = 1;
            this.sideGroupBox.TabStop = false;
            this.sideGroupBox.Text = "Side (Flexion/Extension)";
            //
            // sideEnableCheckBox
            //
            this.sideEnableCheckBox.AutoSize = true;
            this.sideEnableCheckBox.Location = new System.Drawing.Point(10, 21);
            this.sideEnableCheckBox.Name = "sideEnableCheckBox";
            this.sideEnableCheckBox.Size = new System.Drawing.Size(59, 17);
            this.sideEnableCheckBox.TabIndex = 0;
            this.sideEnableCheckBox.Text = "Enable";
            this.sideEnableCheckBox.CheckedChanged += new EventHandler(this.enableCheckBox_CheckedChanged);
            //
            // sideStatusLabel
            //
            this.sideStatusLabel.Location = new System.Drawing.Point(90, 22);
            this.sideStatusLabel.Name = "sideStatusLabel";
            this.sideStatusLabel.Size = new System.Drawing.Size(200, 17);
            this.sideStatusLabel.TabIndex = 1;
            this.sideStatusLabel.Text = "(Not configured)";
            //
            // sideConfigureButton
            //
            this.sideConfigureButton.Location = new System.Drawing.Point(300, 17);
            this.sideConfigureButton.Name = "sideConfigureButton";
            this.sideConfigureButton.Size = new System.Drawing.Size(90, 23);
            this.sideConfigureButton.TabIndex = 2;
            this.sideConfigureButton.Text = "Configure...";
            this.sideConfigureButton.Click += new EventHandler(this.configureButton_Click);
            //
            // topGroupBox
            //
            this.topGroupBox.Controls.Add(this.topEnableCheckBox);
            this.topGroupBox.Controls.Add(this.topStatusLabel);
            this.topGroupBox.Controls.Add(this.topConfigureButton);
            this.topGroupBox.Location = new System.Drawing.Point(12, 124);
            this.topGroupBox.Name = "topGroupBox";
            this.topGroupBox.Size = new System.Drawing.Size(400, 50);
            this.topGroupBox.TabIndex = 2;
            this.topGroupBox.TabStop = false;
            this.topGroupBox.Text = "Top (Rotation)";
            //
            // topEnableCheckBox
            //
            this.topEnableCheckBox.AutoSize = true;
            this.topEnableCheckBox.Location = new System.Drawing.Point(10, 21);
            this.topEnableCheckBox.Name = "topEnableCheckBox";
            this.topEnableCheckBox.Size = new System.Drawing.Size(59, 17);
            this.topEnableCheckBox.TabIndex = 0;
            this.topEnableCheckBox.Text = "Enable";
            this.topEnableCheckBox.CheckedChanged += new EventHandler(this.enableCheckBox_CheckedChanged);
            //
            // topStatusLabel
            //
            this.topStatusLabel.Location = new System.Drawing.Point(90, 22);
            this.topStatusLabel.Name = "topStatusLabel";
            this.topStatusLabel.Size = new System.Drawing.Size(200, 17);
            this.topStatusLabel.TabIndex = 1;
            this.topStatusLabel.Text = "(Not configured)";
            //
            // topConfigureButton
            //
            this.topConfigureButton.Location = new System.Drawing.Point(300, 17);
            this.topConfigureButton.Name = "topConfigureButton";
            this.topConfigureButton.Size = new System.Drawing.Size(90, 23);
            this.topConfigureButton.TabIndex = 2;
            this.topConfigureButton.Text = "Configure...";
            this.topConfigureButton.Click += new EventHandler(this.configureButton_Click);
            //
            // okButton
            //
            this.okButton.Location = new System.Drawing.Point(256, 186);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(337, 186);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            //
            // RomConfigurationForm
            //
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(424, 240);
            this.ControlBox = false;
            this.Controls.Add(this.rearGroupBox);
            this.Controls.Add(this.sideGroupBox);
            this.Controls.Add(this.topGroupBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RomConfigurationForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PositionSense AT Configuration";
            this.Load += new EventHandler(this.RomConfigurationForm_Load);
            this.rearGroupBox.ResumeLayout(false);
            this.rearGroupBox.PerformLayout();
            this.sideGroupBox.ResumeLayout(false);
            this.sideGroupBox.PerformLayout();
            this.topGroupBox.ResumeLayout(false);
            this.topGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
