/*
 * A dialog that previews a chosen camera in a panel and saves App.PhotosToTake still images into
 * App.OutputFolderName as img1.jpg, img2.jpg and so on. On load it lists the system cameras
 * ordered by frame width, restores the last tracker configuration from the current user's
 * registry, and starts the preview only after the form has had a chance to paint. Every change
 * that needs capture restarted goes through _SuspendTracker and _ResumeTracker. _SuspendTracker
 * closes the tracker; _ResumeTracker restarts capture at the current rotation once all suspensions
 * are undone. After the last photo, the configuration is written back to the registry and the
 * dialog closes with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using PelriTix.PositionSense.DirectShow;
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.IO;
using static PelriTix.PositionSense.DirectShow.Win32;
using System.Reflection;
using PelriTix.PositionSense.Properties;


namespace PelriTix.PositionSense
{
    /// <summary>
    /// Summary description for TakePhotosForm.
    /// </summary>
    internal class TakePhotosForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Supplies the output folder and the photo count. It must be set before the form loads,
        /// because Load reads PhotosToTake through UpdateStats.
        /// </summary>
        public TakePhotosApp App { get; set; }

        #region Construction & Destruction

        private Strings _strings;

        private ITracker _tracker = new Tracker();
        /// <summary>
        /// Number of _SuspendTracker calls not yet matched by _ResumeTracker; capture restarts only
        /// when it returns to zero.
        /// </summary>
        private int _suspendCount;
        /// <summary>
        /// Photos saved so far; it also sets the next file number.
        /// </summary>
        private int _photosTaken;

        /// <summary>
        /// Preview rotation in degrees, kept to -90, 0 or 90 by the rotate buttons and passed to
        /// CaptureForGrab.
        /// </summary>
        private int _angle = 0;

        public TakePhotosForm(Strings strings)
        {
            // A null strings argument falls back to the default set.
            _strings = strings ?? Strings.Default;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Under Mono a button's DialogResult closes a modal form before its Click handler can
            // take the answer back, so cancelButton_Click decides (CancelButton sets Cancel).
            cancelButton.DialogResult = DialogResult.None;

            this.Text = _strings[StringId.TP_Title];

            previewStatusLabel.Text = _strings[StringId.CF_PreviewStatus_Select];
            propertiesButton.Text = _strings[StringId.CF_CameraPropertiesButton];

            cancelButton.Text = _strings[StringId.Cancel];

            TakePictureButton.Text = _strings[StringId.TP_TakePhoto];

            RotateLeftButton.Text = _strings[StringId.TP_RotateLeft];
            RotateRightButton.Text = _strings[StringId.TP_RotateRight];
        }

        #endregion


        private void TakePhotosForm_Load(object sender, System.EventArgs e)
        {
            // Holds one suspension through load, so no camera selection made while filling the
            // list or restoring the configuration starts capture; PostLoad releases it.
            _SuspendTracker();

            RECT r = new RECT();
            r.left = 0;
            r.top = 0;
            r.right = videoPanel.Width;
            r.bottom = videoPanel.Height;

            // The host rectangle is the panel's client area, starting at the origin.
            _tracker.HostPosition = r;

            // Load camera list
            List<KeyValuePair<string, ITrackerCameraId>> cameraList = new List<KeyValuePair<string, ITrackerCameraId>>();

            foreach (ITrackerCameraId cameraId in ((ITracker2)_tracker).GetSystemCameraIds2(0, 800))
            {
                // Each entry displays the camera name and frame size, with the camera id as the
                // bound value.
                cameraList.Add(new KeyValuePair<string, ITrackerCameraId>(
                    String.Format("{0}, {1} x {2}", cameraId.DisplayName, cameraId.FrameSize.Width, cameraId.FrameSize.Height),
                    cameraId));
            }
            // Ascending by frame width, so smaller frame sizes come first; List.Sort gives equal
            // widths no guaranteed order.
            cameraList.Sort(delegate (KeyValuePair<string, ITrackerCameraId> a, KeyValuePair<string, ITrackerCameraId> b)
            {
                return a.Value.FrameSize.Width.CompareTo(b.Value.FrameSize.Width);
            });

            cameraListBox.DataSource = cameraList;

            // Load the configuration from registry
            try
            {
                // Any failure while reading or applying the saved configuration is ignored, and
                // the form continues with whatever camera is selected.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Pelritix\\PositionSense"))
                {
                    if (key != null)
                    {
                        string config = key.GetValue("TakePhotosConfig") as string;
                        if (!string.IsNullOrEmpty(config))
                        {
                            _tracker.LoadConfiguration(config);

                            // Select the camera in the drop down box
                            ITrackerCameraId initialCamera = _tracker.CameraId;
                            if (initialCamera != null)
                            {
                                // Find returns a default pair with a null Value when no entry
                                // matches both moniker and frame size, which the null check
                                // catches. A match selects that entry, which can raise the combo's
                                // change handler.
                                ITrackerCameraId id = cameraList.Find((n) => { return n.Value.Moniker == initialCamera.Moniker && n.Value.FrameSize == initialCamera.FrameSize; }).Value;
                                if (id != null)
                                {
                                    cameraListBox.SelectedValue = id;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Uh oh
            }

            UpdateStats();

            // Queued with BeginInvoke, so PostLoad runs only after Load has returned.
            this.BeginInvoke(new MethodInvoker(PostLoad));
        }

        private void PostLoad()
        {
            // Give the UI a chance to update before starting the video preview
            Application.DoEvents();

            _ResumeTracker();
        }

        private void TakePhotosForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Stops capture when the dialog goes away, whichever path closed it.
            _tracker.Close();
        }

        private void videoPanel_Resize(object sender, System.EventArgs e)
        {
            // Keeps the preview's host rectangle in step with the anchored panel as it resizes.
            if (_tracker != null)
            {


                RECT r = new RECT();
                r.left = 0;
                r.top = 0;
                r.right = videoPanel.Width;
                r.bottom = videoPanel.Height;

                _tracker.HostPosition = r;
            }
        }

        private void _SuspendTracker()
        {
            // Closes the tracker on every call, even when already suspended. The wait cursor stays
            // until the matching resume.
            _suspendCount++;

            _tracker.Close();
            this.Cursor = Cursors.WaitCursor;
        }

        private void _ResumeTracker()
        {
            // Clamped at zero, so an extra resume cannot drive the count negative.
            _suspendCount = Math.Max(_suspendCount - 1, 0);

            if (_suspendCount == 0)
            {
                // Capture starts only if it is not already running and a camera is chosen; with no
                // camera nothing starts.
                if (!_tracker.IsRunning && _tracker.CameraId != null)
                {
                    previewStatusLabel.Text = _strings[StringId.CF_PreviewStatus_Starting];
                    previewStatusLabel.Visible = true;
                    // Lets the starting label paint before CaptureForGrab runs here on the UI
                    // thread.
                    Application.DoEvents();

                    ((ITracker2)_tracker).CaptureForGrab(videoPanel.Handle, _angle);

                    previewStatusLabel.Visible = false;
                }

                // The default cursor comes back only once every suspension has been undone.
                this.Cursor = null;
            }
        }

        #region Event Handlers

        private void cameraList_SelectedValueChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;

            ITrackerCameraId id = (ITrackerCameraId)cb.SelectedValue;

            // Interface references compare by identity, so choosing the entry already in use does
            // nothing.
            if (_tracker.CameraId != id)
            {
                _SuspendTracker();

                try
                {
                    _tracker.CameraId = id;
                }
                finally
                {
                    // The finally block undoes the suspension even if setting the camera throws,
                    // keeping the count balanced.
                    _ResumeTracker();
                }
            }
        }

        private void propertiesButton_Click(object sender, EventArgs e)
        {
            // Passes propertyPageHostPanel's handle as the parent window for the camera's property
            // page.
            _tracker.ShowCameraProperties(propertyPageHostPanel.Handle);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Called after the last photo. It suspends capture and sets DialogResult to OK, which
            // closes the modal dialog. It then stores the configuration under the same key and
            // value that Load reads back.
            _SuspendTracker();

            this.DialogResult = DialogResult.OK;

            // Save configuration
            try
            {
                // Failures while saving are ignored; the dialog still closes with OK.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Pelritix\\PositionSense"))
                {
                    key.SetValue("TakePhotosConfig", _tracker.SaveConfiguration());
                }
            }
            catch
            {
                // Uh oh
            }
        }

        private void TakePictureButton_Click(object sender, EventArgs e)
        {
            // Create the filename.
            string filename = Path.Combine(App.OutputFolderName, string.Format("img{0}.jpg", _photosTaken + 1));

            try
            {
                // With two photos already taken, the name is img3.jpg. Any existing file of that
                // name is deleted and replaced by an empty one, so an unwritable folder fails here
                // before the grab.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                using (File.Create(filename))
                {
                    //NOTE: Nothing needed here. The stream was already created at this point. I'm just disposing of it as soon as possible
                    // so the file does not block the Tracker writing a picture to that location later.
                }
            }
            catch(Exception ex)
            {
                // Any failure becomes an IOException naming the file, with the original as the
                // inner exception; the photo count is not advanced.
                throw new IOException(string.Format("Cannot write to file '{0}'.", filename), ex);
            }
            ((ITracker2)_tracker).Grab(filename);

            // Counting happens only after Grab returns; if Grab throws, the same file number is
            // used again next time.
            _photosTaken++;
            // Once the target is reached, the capture buttons are disabled, Cancel is relabelled
            // Close, and okButton_Click saves and closes the dialog.
            if (_photosTaken >= App.PhotosToTake)
            {
                TakePictureButton.Enabled = false;
                RotateLeftButton.Enabled = false;
                RotateRightButton.Enabled = false;
                cancelButton.Text = _strings[StringId.Close];

                okButton_Click(sender, e);
            }

            UpdateStats();
        }

        private void UpdateStats()
        {
            // Shows the number of the photo about to be taken: with 2 of 5 taken it reads 3/5.
            if (_photosTaken < App.PhotosToTake)
            {
                PhotoCountLabel.Text = string.Format("{0}/{1}", _photosTaken + 1, App.PhotosToTake);
            }
            else
            {
                PhotoCountLabel.Text = _strings[StringId.TP_Complete];
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            bool close = true;
            // Confirmation is asked only part way through; with none taken, or all taken, the
            // dialog closes straight away.
            if (_photosTaken > 0 && _photosTaken < App.PhotosToTake)
            {
                close = DialogResult.Yes ==
                    MessageBox.Show(this, _strings[StringId.TP_Message_ConfirmCancel],
                    _strings[StringId.TP_Title], MessageBoxButtons.YesNo);
            }

            if (close)
            {
                // Capture is stopped before the result is set, and setting the result closes the
                // dialog.
                _SuspendTracker();
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                // None keeps the dialog open.
                DialogResult = DialogResult.None;
            }
        }

        private void RotateLeftButton_Click(object sender, EventArgs e)
        {
            _SuspendTracker();

            // Rotating left adds 90 only from 0 or -90, so the angle never passes 90: -90 becomes
            // 0, then 90.
            if (_angle <= 0)
            {
                _angle += 90;
            }

            // The rotated preview starts in _ResumeTracker, which passes the new angle to
            // CaptureForGrab.
            UpdateButtonStates();

            _ResumeTracker();
        }

        private void RotateRightButton_Click(object sender, EventArgs e)
        {
            _SuspendTracker();

            // Mirror of rotating left: subtracts 90 only from 0 or 90, so the angle never goes
            // below -90.
            if (_angle >= 0)
            {
                _angle -= 90;
            }

            UpdateButtonStates();

            _ResumeTracker();
        }

        private void UpdateButtonStates()
        {
            // At 90 only Rotate Right stays enabled, at -90 only Rotate Left, and at 0 both.
            RotateLeftButton.Enabled = _angle <= 0;
            RotateRightButton.Enabled = _angle >= 0;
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
            this.TakePictureButton = new System.Windows.Forms.Button();
            this.RotateLeftButton = new System.Windows.Forms.Button();
            this.RotateRightButton = new System.Windows.Forms.Button();
            this.PhotoCountLabel = new System.Windows.Forms.Label();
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
            this.videoPanel.Cursor = System.Windows.Forms.Cursors.Cross;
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
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // TakePictureButton
            // 
            this.TakePictureButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.TakePictureButton.Image = global::PelriTix.PositionSense.Properties.Resources.TakePicture;
            this.TakePictureButton.Location = new System.Drawing.Point(422, 43);
            this.TakePictureButton.Name = "TakePictureButton";
            this.TakePictureButton.Size = new System.Drawing.Size(101, 56);
            this.TakePictureButton.TabIndex = 9;
            this.TakePictureButton.Text = "Take Picture";
            this.TakePictureButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.TakePictureButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.TakePictureButton.UseVisualStyleBackColor = true;
            this.TakePictureButton.Click += new System.EventHandler(this.TakePictureButton_Click);
            // 
            // RotateLeftButton
            // 
            this.RotateLeftButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.RotateLeftButton.AutoSize = true;
            this.RotateLeftButton.Image = global::PelriTix.PositionSense.Properties.Resources.RotateLeft;
            this.RotateLeftButton.Location = new System.Drawing.Point(422, 105);
            this.RotateLeftButton.Name = "RotateLeftButton";
            this.RotateLeftButton.Size = new System.Drawing.Size(101, 56);
            this.RotateLeftButton.TabIndex = 10;
            this.RotateLeftButton.Text = "Rotate Left";
            this.RotateLeftButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.RotateLeftButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.RotateLeftButton.UseVisualStyleBackColor = true;
            this.RotateLeftButton.Click += new System.EventHandler(this.RotateLeftButton_Click);
            // 
            // RotateRightButton
            // 
            this.RotateRightButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.RotateRightButton.Image = global::PelriTix.PositionSense.Properties.Resources.RotateRight;
            this.RotateRightButton.Location = new System.Drawing.Point(422, 167);
            this.RotateRightButton.Name = "RotateRightButton";
            this.RotateRightButton.Size = new System.Drawing.Size(101, 56);
            this.RotateRightButton.TabIndex = 11;
            this.RotateRightButton.Text = "Rotate Right";
            this.RotateRightButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.RotateRightButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.RotateRightButton.UseVisualStyleBackColor = true;
            this.RotateRightButton.Click += new System.EventHandler(this.RotateRightButton_Click);
            // 
            // PhotoCountLabel
            // 
            this.PhotoCountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.PhotoCountLabel.AutoSize = true;
            this.PhotoCountLabel.Location = new System.Drawing.Point(12, 389);
            this.PhotoCountLabel.Name = "PhotoCountLabel";
            this.PhotoCountLabel.Size = new System.Drawing.Size(24, 13);
            this.PhotoCountLabel.TabIndex = 12;
            this.PhotoCountLabel.Text = "1/1";
            // 
            // propertyPageHostPanel
            // 
            this.propertyPageHostPanel.Location = new System.Drawing.Point(1, 2);
            this.propertyPageHostPanel.Name = "propertyPageHostPanel";
            this.propertyPageHostPanel.Size = new System.Drawing.Size(5, 5);
            this.propertyPageHostPanel.TabIndex = 13;
            // 
            // TakePhotosForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(535, 419);
            this.ControlBox = false;
            this.Controls.Add(this.propertyPageHostPanel);
            this.Controls.Add(this.PhotoCountLabel);
            this.Controls.Add(this.RotateRightButton);
            this.Controls.Add(this.RotateLeftButton);
            this.Controls.Add(this.TakePictureButton);
            this.Controls.Add(this.cameraListBox);
            this.Controls.Add(this.propertiesButton);
            this.Controls.Add(this.videoPanel);
            this.Controls.Add(this.cancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TakePhotosForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Take Photos";
            this.Load += new System.EventHandler(this.TakePhotosForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TakePhotosForm_FormClosed);
            this.videoPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Panel videoPanel;
        private System.Windows.Forms.ComboBox cameraListBox;
        private System.Windows.Forms.Button propertiesButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label previewStatusLabel;
        private System.Windows.Forms.Button TakePictureButton;
        private System.Windows.Forms.Button RotateLeftButton;
        private System.Windows.Forms.Button RotateRightButton;
        private System.Windows.Forms.Label PhotoCountLabel;
        private System.Windows.Forms.Panel propertyPageHostPanel;
        private System.ComponentModel.IContainer components;
        #endregion
    }
}
