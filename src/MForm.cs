/*
 * A modal dialog that steps a tracker through recording, trimming and transcribing a video, with
 * the start button moving it from one step to the next. On load it checks the app settings, loads
 * the tracker configuration and then queues live capture into the video panel. The first start
 * press saves the capture to a temp file, the next reopens that file for preview with a scrubber,
 * and the last writes a header line and transcribes the selected range. Tracker events keep the
 * scrubber in step, and the end of transcription closes the dialog with OK. Both temp files are
 * deleted when the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using static PelriTix.PositionSense.DirectShow.Win32;

namespace PelriTix.PositionSense
{
    internal class MForm : Form
    {
        #region components
        private System.ComponentModel.IContainer components;
        #endregion

        #region generated
        /// <summary>
        /// Designer layout. The play button and scrubber start disabled until a recording is opened
        /// for preview, and the timer's 800 ms interval is replaced by 100 ms on entering Editing.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.videoPanel = new System.Windows.Forms.Panel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.startButton = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.play = new System.Windows.Forms.Button();
            this.scrubber = new PelriTix.PositionSense.MovieCropper();
            this.SuspendLayout();
            // 
            // videoPanel
            // 
            this.videoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.videoPanel.BackColor = System.Drawing.Color.Black;
            this.videoPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.videoPanel.Location = new System.Drawing.Point(0, 0);
            this.videoPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.videoPanel.Name = "videoPanel";
            this.videoPanel.Size = new System.Drawing.Size(640, 511);
            this.videoPanel.TabIndex = 0;
            this.videoPanel.Resize += new System.EventHandler(this.videoPanel_Resize);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(553, 557);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusLabel.Location = new System.Drawing.Point(12, 562);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(444, 18);
            this.statusLabel.TabIndex = 7;
            this.statusLabel.Text = "Starting preview...";
            // 
            // startButton
            // 
            this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.startButton.Location = new System.Drawing.Point(472, 557);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(75, 23);
            this.startButton.TabIndex = 9;
            this.startButton.Text = "Start";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // timer
            // 
            this.timer.Interval = 800;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // play
            // 
            this.play.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.play.Enabled = false;
            this.play.Image = global::PelriTix.PositionSense.Properties.Resources.play;
            this.play.Location = new System.Drawing.Point(598, 519);
            this.play.Name = "play";
            this.play.Size = new System.Drawing.Size(30, 27);
            this.play.TabIndex = 13;
            this.play.Click += new System.EventHandler(this.play_Click);
            // 
            // scrubber
            // 
            this.scrubber.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scrubber.Current = 0L;
            this.scrubber.Enabled = false;
            this.scrubber.Location = new System.Drawing.Point(15, 517);
            this.scrubber.Max = ((long)(1000));
            this.scrubber.Min = ((long)(0));
            this.scrubber.Name = "scrubber";
            this.scrubber.SelectedMax = ((long)(1000));
            this.scrubber.SelectedMin = ((long)(0));
            this.scrubber.Size = new System.Drawing.Size(577, 31);
            this.scrubber.TabIndex = 14;
            this.scrubber.CurrentChanged += new System.EventHandler(this.scrubber_CurrentChanged);
            // 
            // MForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(640, 592);
            this.ControlBox = false;
            this.Controls.Add(this.scrubber);
            this.Controls.Add(this.play);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.videoPanel);
            this.Controls.Add(this.cancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(656, 608);
            this.Name = "MForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PositionSense M";
            this.Load += new System.EventHandler(this.MForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MForm_FormClosed);
            this.ResumeLayout(false);

        }

        #endregion

        #region MForm.State private enum

        /// <summary>
        /// Waiting is the first member, so a new form's zero-valued _state starts there.
        /// </summary>
        private enum State
        {
            Waiting,
            Recording,
            Editing,
            Transcribing
        }

        #endregion

        #region public MApp App

        public MApp App
        {
            get { return _app; }
            set { _app = value; }
        }

        #endregion

        #region private data members

        private MApp _app;
        private State _state;
        private ITracker _tracker = new Tracker();
        private Strings _strings;

        /// <summary>
        /// The recorded capture file. Once it is non-null it also tells cancelButton_Click to ask
        /// before closing.
        /// </summary>
        private string _tempfile;
        /// <summary>
        /// Set only when the app gives no VideoFilename; it then receives the transcribed video and
        /// is deleted on close.
        /// </summary>
        private string _tempfile2;
        private Panel videoPanel;
        private Button cancelButton;
        private Label statusLabel;
        private Button startButton;
        private Timer timer;
        private Button play;
        private MovieCropper scrubber;
        /// <summary>
        /// Together these throttle seeks: _delayScrub blocks seeks until the next timer tick, and
        /// _updateScrub records that a seek was skipped meanwhile.
        /// </summary>
        private bool _delayScrub;
        private bool _updateScrub;

        #endregion

        #region construction

        public MForm(Strings strings)
        {
            // A null strings argument falls back to Strings.Default, so the indexer lookups below
            // always have a table.
            _strings = strings ?? Strings.Default;

            this.InitializeComponent();
            // Under Mono a button's DialogResult closes a modal form before its Click handler can
            // take the answer back, so cancelButton_Click decides (CancelButton sets Cancel).
            this.cancelButton.DialogResult = DialogResult.None;
            this.Text = _strings[StringId.M_Title];
            this.statusLabel.Text = _strings[StringId.M_Status_StartingPreview];
            this.cancelButton.Text = _strings[StringId.Cancel];
            this.startButton.Text = _strings[StringId.Start];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Throws ApplicationException when the app or its configuration is missing, or when the
        /// tracker rejects or cannot complete the configuration. The form stays disabled with a
        /// wait cursor until PostLoad runs.
        /// </summary>
        private void MForm_Load(object sender, EventArgs e)
        {
            if (_app == null)
                throw new ApplicationException(_strings[StringId.ApplicationException_MustSetApp]);

            if (string.IsNullOrEmpty(_app.Configuration))
                throw new ApplicationException(_strings[StringId.ApplicationException_AppMustHaveConfig]);

            Cursor = Cursors.WaitCursor;
            Enabled = false;

            // The host rectangle is inset from the panel's edges; for the designer size 640x511 it
            // becomes left 2, top 2, right 636, bottom 507.
            RECT rc = new RECT();
            rc.left = 2;
            rc.top = 2;
            rc.right = videoPanel.Width - 4;
            rc.bottom = videoPanel.Height - 4;
            _tracker.HostPosition = rc;

            try
            {
                _tracker.LoadConfiguration(_app.Configuration);

            }
            catch
            {
                // Any failure while loading is replaced by one ApplicationException, and the
                // original exception is dropped.
                throw new ApplicationException(_strings[StringId.ApplicationException_TrackerConfigInvalid]);
            }

            if (!_tracker.IsFullyConfigured)
                throw new ApplicationException(_strings[StringId.ApplicationException_TrackerConfigIncomplete]);

            _tracker.FrameComplete += new EventHandler(tracker_FrameComplete);
            _tracker.RunComplete += new EventHandler(tracker_RunComplete);
            _tracker.Overlays = OverlayFlags.ShowCenters;

            // Queued on the message loop, so capture starts only after Load has returned.
            BeginInvoke(new MethodInvoker(PostLoad));
        }

        private void PostLoad()
        {
            // Lets pending messages run before capture attaches to the panel's handle.
            Application.DoEvents();

            _tracker.Capture(videoPanel.Handle);

            Cursor = null;
            Enabled = true;

            statusLabel.Text = _strings[StringId.M_Status_PressStart];
        }

        /// <summary>
        /// Tracker shutdown comes first, then each temp file that was created is deleted. Delete
        /// errors are swallowed so closing never fails on a file that is missing or locked.
        /// </summary>
        private void MForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _tracker.Close();

            if (_tempfile != null)
            {
                try
                {
                    File.Delete(_tempfile);
                }
                catch
                {
                    ; // no-op
                }
            }

            if (_tempfile2 != null)
            {
                try
                {
                    File.Delete(_tempfile2);
                }
                catch
                {
                    ; // no-op
                }
            }
        }

        /// <summary>
        /// Keeps the tracker's host rectangle matched to the panel using the same insets as
        /// MForm_Load.
        /// </summary>
        private void videoPanel_Resize(object sender, EventArgs e)
        {
            if (_tracker != null)
            {
                RECT rc = new RECT();
                rc.left = 2;
                rc.top = 2;
                rc.right = videoPanel.Width - 4;
                rc.bottom = videoPanel.Height - 4;
                _tracker.HostPosition = rc;
            }
        }

        /// <summary>
        /// The scrubber follows each reported frame only while previewing or transcribing; live
        /// capture and recording leave it unchanged.
        /// </summary>
        private void tracker_FrameComplete(object sender, EventArgs e)
        {
            switch (_state)
            {
                case State.Editing:
                case State.Transcribing:
                    scrubber.Current = _tracker.ReportFrameNumber;
                    break;
            }
        }

        /// <summary>
        /// In Editing this means playback reached its stop point, so the scrubber is synced,
        /// playback paused and the controls restored. In Transcribing it is the only place that
        /// sets an OK result.
        /// </summary>
        private void tracker_RunComplete(object sender, EventArgs e)
        {
            switch (_state)
            {
                default: break;
                case State.Editing:
                    scrubber.Current = _tracker.Position;
                    _tracker.PauseFile();
                    play.Image = Properties.Resources.play;
                    scrubber.Enabled = true;
                    break;
                case State.Transcribing:
                    DialogResult = DialogResult.OK;
                    Close();
                    break;
            }
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            switch (_state)
            {
                default:
                    return;

                // Path.GetTempFileName creates an empty file whose name is then handed to
                // StartSave.
                case State.Waiting:
                    _tempfile = Path.GetTempFileName();
                    _tracker.StartSave(_tempfile);
                    startButton.Text = _strings[StringId.Stop];
                    statusLabel.Text = _strings[StringId.M_Status_Recording];
                    _state = State.Recording;
                    break;

                case State.Recording:
                    {
                        // The capture is closed before the same tracker opens the saved file for
                        // preview.
                        _tracker.Close();

                        Enabled = false;
                        statusLabel.Text = _strings[StringId.M_Status_PreparingPlayback];
                        // The form is disabled and messages are pumped so the new status text
                        // paints before the slow preview setup.
                        Application.DoEvents();

                        long currentFrame;
                        long duration;
                        _tracker.PreviewFile(_tempfile, videoPanel.Handle, out currentFrame, out duration);

                        // The preview's reported current frame and duration become the scrubber's
                        // range.
                        scrubber.Min = (int)currentFrame;
                        scrubber.Max = (int)duration;
                        scrubber.Enabled = true;
                        play.Enabled = true;

                        startButton.Text = _strings[StringId.Finish];
                        statusLabel.Text = _strings[StringId.M_Status_SelectAndPressFinish];

                        // From here on the timer runs every 100 ms to release throttled seeks.
                        timer.Interval = 100;
                        timer.Enabled = true;

                        _state = State.Editing;
                        Enabled = true;
                    }
                    break;

                case State.Editing:
                    _tracker.Close();

                    Enabled = false;
                    statusLabel.Text = _strings[StringId.M_Status_Transcribing];
                    Application.DoEvents();

                    // Writes a single line of width, height and frame rate, such as "640,480,30"
                    // plus CRLF, and replaces any existing file.
                    if (_app.OutputFilename != null)
                    {
                        File.WriteAllText(_app.OutputFilename,
                            string.Format("{0},{1},{2}\r\n",
                                _tracker.CameraId.FrameSize.Width, _tracker.CameraId.FrameSize.Height,
                                _tracker.CameraId.FrameRate));
                    }

                    string outputFilename;
                    if (App.VideoFilename == null)
                    {
                        _tempfile2 = Path.GetTempFileName();
                        outputFilename = _tempfile2;
                    }
                    else
                    {
                        outputFilename = App.VideoFilename;
                    }

                    // Only the SelectedMin..SelectedMax range is transcribed. The form stays
                    // disabled until tracker_RunComplete closes it.
                    _tracker.TranscribeFile(
                        _tempfile, 
                        outputFilename,
                        App.OutputFilename,
                        App.VideoWidth,
                        scrubber.SelectedMin,
                        scrubber.SelectedMax,
                        App.VideoQuality);
                    _state = State.Transcribing;
                    break;
            }
        }

        /// <summary>
        /// With no recording yet the dialog closes at once. Otherwise the user must confirm, and No
        /// is the default button.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (_tempfile != null)
            {
                if (DialogResult.No == MessageBox.Show(this,
                    _strings[StringId.M_CancelMessage], _strings[StringId.M_CancelMessageTitle],
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    // No DialogResult, so the form stays open when the user declines.
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            Close();
        }

        /// <summary>
        /// Each tick lifts the seek throttle and applies the latest scrubber position if a change
        /// arrived while it was blocked.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (_state == State.Editing)
            {
                _delayScrub = false;
                if (_updateScrub)
                {
                    scrubber_CurrentChanged(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// For example, five changes during one 100 ms interval give an immediate seek for the
        /// first and a single seek to the newest position on the next tick.
        /// </summary>
        private void scrubber_CurrentChanged(object sender, EventArgs e)
        {
            if (_state == State.Editing)
            {
                if (_delayScrub)
                {
                    _updateScrub = true;
                    return;
                }

                _tracker.SeekFile(scrubber.Current);
                _delayScrub = true;
                _updateScrub = false;
                timer.Enabled = true;
            }
        }

        /// <summary>
        /// Paused plays up to SelectedMax with the scrubber locked, and Running pauses and unlocks
        /// it. Any other tracker state ignores the click.
        /// </summary>
        private void play_Click(object sender, EventArgs e)
        {
            switch (_tracker.State)
            {
                case TrackerState.Paused:
                    _tracker.RunFile(scrubber.SelectedMax);
                    scrubber.Enabled = false;
                    play.Image = Properties.Resources.pause;
                    break;
                case TrackerState.Running:
                    _tracker.PauseFile();
                    play.Image = Properties.Resources.play;
                    scrubber.Enabled = true;
                    break;
                default:
                    break;
            }
        }

        void _UpdateScrubberFromTracker()
        {
            scrubber.Current = _tracker.Position;
        }

        #endregion
    }

    #region Win32Window private class

    /// <summary>
    /// Wraps a raw window handle so it can be passed where Windows Forms expects an IWin32Window
    /// owner.
    /// </summary>
    internal class Win32Window : IWin32Window
    {
        IntPtr _handle;

        #region construction

        public Win32Window(IntPtr handle)
        {
            _handle = handle;
        }

        #endregion

        #region IWin32Window implementation

        public IntPtr Handle
        {
            get { return _handle; }
        }

        #endregion
    }

    #endregion
}
