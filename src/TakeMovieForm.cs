/*
 * Shows a live camera preview and records it to a file, as a modal dialog. Load fills the camera
 * combo box while the tracker is held suspended. A posted PostLoad then resumes it, which starts
 * the preview if a camera is chosen. Every tracker restart goes through the
 * _SuspendTracker/_ResumeTracker pair, which share _suspendCount so that nested suspends restart
 * capture only at the outermost resume. The first Record press calls StartSave with the app's
 * filename; the second suspends the tracker and sets DialogResult to OK. Closing the form by
 * either result closes the tracker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static PelriTix.PositionSense.DirectShow.Win32;

namespace PelriTix.PositionSense
{
    /// <summary>
    /// Records a movie from the chosen camera: Record starts saving to App.OutputFilename and
    /// becomes Stop, which ends the recording and closes with OK.
    /// </summary>
    internal class TakeMovieForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Supplies the output filename; it must be set before Record is pressed.
        /// </summary>
        public TakeMovieApp App { get; set; }

        #region Construction & Destruction

        private Strings _strings;

        private ITracker _tracker = new Tracker();
        /// <summary>
        /// Suspends nest; the preview restarts only when the count returns to zero.
        /// </summary>
        private int _suspendCount;
        /// <summary>
        /// False until the first Record press; it picks which branch recordButton_Click takes, and
        /// nothing sets it back.
        /// </summary>
        private bool _recording;

        public TakeMovieForm(Strings strings)
        {
            // A null strings argument falls back to Strings.Default, so every lookup below has a
            // table to read.
            _strings = strings ?? Strings.Default;

            InitializeComponent();

            this.Text = _strings[StringId.TM_Title];
            previewStatusLabel.Text = _strings[StringId.CF_PreviewStatus_Select];
            propertiesButton.Text = _strings[StringId.CF_CameraPropertiesButton];
            recordButton.Text = _strings[StringId.TM_Record];
            cancelButton.Text = _strings[StringId.Cancel];
        }

        #endregion

        private void TakeMovieForm_Load(object sender, System.EventArgs e)
        {
            // Held suspended through loading so that the camera list binding doesn't start the
            // preview; PostLoad does the matching resume.
            _SuspendTracker();

            // Sends the panel's current size to the tracker now; otherwise HostPosition would be
            // set only on a later resize.
            videoPanel_Resize(sender, e);

            List<KeyValuePair<string, ITrackerCameraId>> cameraList = new List<KeyValuePair<string, ITrackerCameraId>>();
            foreach (ITrackerCameraId cameraId in _tracker.GetSystemCameraIds())
            {
                cameraList.Add(new KeyValuePair<string, ITrackerCameraId>(
                    String.Format("{0}, {1} x {2}", cameraId.DisplayName, cameraId.FrameSize.Width, cameraId.FrameSize.Height),
                    cameraId));
            }
            // Sorted by frame width, narrowest first.
            cameraList.Sort(delegate (KeyValuePair<string, ITrackerCameraId> a, KeyValuePair<string, ITrackerCameraId> b)
            {
                // Only the width is compared, so cameras of equal width keep no guaranteed order
                // (List.Sort is not stable).
                return a.Value.FrameSize.Width.CompareTo(b.Value.FrameSize.Width);
            });
            // Binding selects an item and raises SelectedValueChanged. Its handler takes the count
            // from 1 to 2 and back to 1, so the camera is set but capture waits for PostLoad.
            cameraListBox.DataSource = cameraList;

            // BeginInvoke posts PostLoad to the message queue, so it runs only after Load has
            // returned.
            this.BeginInvoke(new MethodInvoker(PostLoad));
        }

        private void PostLoad()
        {
            // Give the UI a chance to update before starting the video preview
            Application.DoEvents();

            _ResumeTracker();
        }

        private void TakeMovieForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            _tracker.Close();
        }

        private void videoPanel_Resize(object sender, System.EventArgs e)
        {
            if (_tracker != null)
            {
                // The rectangle starts at the panel's origin and spans the panel's Width and
                // Height.
                RECT r = new RECT();
                r.left = 0;
                r.top = 0;
                r.right = videoPanel.Width;
                r.bottom = videoPanel.Height;

                _tracker.HostPosition = r;
            }
        }

        /// <summary>
        /// Closes the tracker at once; every call must be paired with _ResumeTracker.
        /// </summary>
        private void _SuspendTracker()
        {
            // The count rises before Close, and Close runs on every call, even when already
            // suspended. The wait cursor stays until the outermost resume clears it.
            _suspendCount++;

            _tracker.Close();
            this.Cursor = Cursors.WaitCursor;
        }

        private void _ResumeTracker()
        {
            // Math.Max keeps an unmatched resume from driving the count negative: at 0 it stays 0.
            _suspendCount = Math.Max(_suspendCount - 1, 0);

            if (_suspendCount == 0)
            {
                // With no camera chosen, nothing starts and the status label keeps its text; a
                // tracker already running is left alone.
                if (!_tracker.IsRunning && _tracker.CameraId != null)
                {
                    previewStatusLabel.Text = _strings[StringId.CF_PreviewStatus_Starting];
                    previewStatusLabel.Visible = true;
                    // Lets the "starting" label paint before capture starts on this thread.
                    Application.DoEvents();

                    _tracker.Capture(videoPanel.Handle);

                    previewStatusLabel.Visible = false;
                }

                // A null Cursor makes the form show its default cursor again.
                this.Cursor = null;
            }
        }

        #region Event Handlers

        private void cameraList_SelectedValueChanged(object sender, EventArgs e)
        {
            // ValueMember is "Value", so SelectedValue is the ITrackerCameraId half of the bound
            // pair.
            ITrackerCameraId id = (ITrackerCameraId)((ComboBox)sender).SelectedValue;

            // Interface references compare by identity, so selecting the same camera again does
            // nothing.
            if (_tracker.CameraId != id)
            {
                _SuspendTracker();
                // The finally block lets the resume run even if setting CameraId throws, so the
                // count is rebalanced and the wait cursor is cleared.
                try
                {
                    _tracker.CameraId = id;
                }
                finally
                {
                    _ResumeTracker();
                }
            }
        }

        private void propertiesButton_Click(object sender, EventArgs e)
        {
            // propertyPageHostPanel is a 5 x 5 designer panel; only its window handle is used, as
            // the host for the camera's property dialog.
            _tracker.ShowCameraProperties(propertyPageHostPanel.Handle);
        }

        /// <summary>
        /// The first press starts recording; the second ends it, which completes the file, and
        /// closes with OK.
        /// </summary>
        private void recordButton_Click(object sender, EventArgs e)
        {
            if (!_recording)
            {
                // App must already be set here, or this line throws NullReferenceException.
                _tracker.StartSave(App.OutputFilename);
                _recording = true;
                // The camera list and the properties button stay disabled from here on, so the
                // camera can't change while the file is being written.
                cameraListBox.Enabled = false;
                propertiesButton.Enabled = false;
                recordButton.Text = _strings[StringId.Stop];
                recordButton.Image = Properties.Resources.StopRecordPlay;
            }
            else
            {
                // The tracker is closed before DialogResult is set, because setting DialogResult
                // ends the modal loop. No resume follows, so the preview never restarts.
                _SuspendTracker();
                this.DialogResult = DialogResult.OK;
            }
        }

        #endregion

        #region Visual Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.videoPanel = new System.Windows.Forms.Panel();
            this.previewStatusLabel = new System.Windows.Forms.Label();
            this.cameraListBox = new System.Windows.Forms.ComboBox();
            this.propertiesButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.recordButton = new System.Windows.Forms.Button();
            this.propertyPageHostPanel = new System.Windows.Forms.Panel();
            this.videoPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // videoPanel
            // 
            this.videoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.videoPanel.BackColor = System.Drawing.Color.Black;
            this.videoPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.videoPanel.Controls.Add(this.previewStatusLabel);
            this.videoPanel.Location = new System.Drawing.Point(12, 41);
            this.videoPanel.Name = "videoPanel";
            this.videoPanel.Size = new System.Drawing.Size(404, 337);
            this.videoPanel.TabIndex = 0;
            this.videoPanel.Resize += new System.EventHandler(this.videoPanel_Resize);
            // 
            // previewStatusLabel
            // 
            this.previewStatusLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.previewStatusLabel.ForeColor = System.Drawing.SystemColors.Window;
            this.previewStatusLabel.Location = new System.Drawing.Point(0, 0);
            this.previewStatusLabel.Name = "previewStatusLabel";
            this.previewStatusLabel.Size = new System.Drawing.Size(400, 13);
            this.previewStatusLabel.TabIndex = 0;
            this.previewStatusLabel.Text = "Select a camera to begin";
            this.previewStatusLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // cameraListBox
            // 
            this.cameraListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cameraListBox.DisplayMember = "Key";
            this.cameraListBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cameraListBox.FormattingEnabled = true;
            this.cameraListBox.Location = new System.Drawing.Point(12, 14);
            this.cameraListBox.Name = "cameraList";
            this.cameraListBox.Size = new System.Drawing.Size(269, 21);
            this.cameraListBox.TabIndex = 2;
            this.cameraListBox.ValueMember = "Value";
            this.cameraListBox.SelectedValueChanged += new System.EventHandler(this.cameraList_SelectedValueChanged);
            // 
            // propertiesButton
            // 
            this.propertiesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.propertiesButton.Location = new System.Drawing.Point(287, 12);
            this.propertiesButton.Name = "propertiesButton";
            this.propertiesButton.Size = new System.Drawing.Size(127, 23);
            this.propertiesButton.TabIndex = 8;
            this.propertiesButton.Text = "Camera Properties...";
            this.propertiesButton.UseVisualStyleBackColor = true;
            this.propertiesButton.Click += new System.EventHandler(this.propertiesButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(341, 384);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // recordButton
            // 
            this.recordButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.recordButton.Image = global::PelriTix.PositionSense.Properties.Resources.Record;
            this.recordButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.recordButton.Location = new System.Drawing.Point(260, 384);
            this.recordButton.Name = "recordButton";
            this.recordButton.Size = new System.Drawing.Size(75, 23);
            this.recordButton.TabIndex = 4;
            this.recordButton.Text = "Record";
            this.recordButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.recordButton.UseVisualStyleBackColor = true;
            this.recordButton.Click += new System.EventHandler(this.recordButton_Click);
            // 
            // propertyPageHostPanel
            // 
            this.propertyPageHostPanel.Location = new System.Drawing.Point(1, 2);
            this.propertyPageHostPanel.Name = "propertyPageHostPanel";
            this.propertyPageHostPanel.Size = new System.Drawing.Size(5, 5);
            this.propertyPageHostPanel.TabIndex = 13;
            // 
            // TakeMovieForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(428, 419);
            this.ControlBox = false;
            this.Controls.Add(this.propertyPageHostPanel);
            this.Controls.Add(this.recordButton);
            this.Controls.Add(this.cameraListBox);
            this.Controls.Add(this.propertiesButton);
            this.Controls.Add(this.videoPanel);
            this.Controls.Add(this.cancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TakeMovieForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Take Movie";
            this.Load += new System.EventHandler(this.TakeMovieForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TakeMovieForm_FormClosed);
            this.videoPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Panel videoPanel;
        private System.Windows.Forms.ComboBox cameraListBox;
        private System.Windows.Forms.Button propertiesButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label previewStatusLabel;
        private System.Windows.Forms.Button recordButton;
        private System.Windows.Forms.Panel propertyPageHostPanel;
        private System.ComponentModel.IContainer components;
        #endregion
    }
}
