/*
 * A Windows Forms dialog that runs a timed, sound-cued dot test. On load it checks and applies the
 * tracker configuration, then starts camera capture in the video panel once the form is showing.
 * Start runs an async sequence of sounds and trials. When App.OutputFilename is set, it writes the
 * camera's frame size and rate as a header, then one line of dot coordinates per trial. A
 * CancellationTokenSource shared by startButton_Click, _Play and _WaitForDots lets Close or Esc
 * abort the run, and _complete decides whether closing reports OK. App must be set before the form
 * loads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using static PelriTix.PositionSense.DirectShow.Win32;

namespace PelriTix.PositionSense
{
    /// <summary>
    /// The HT test: Start plays the initial sound, then runs App.Trials trials, each recording the
    /// positions of App.DotsToTrack dots once the tracker sees exactly that many, or failing when
    /// it does not within TrialSeconds. Esc cancels a running test.
    /// </summary>
    internal class HtForm : Form
    {
        /// <summary>
        /// How long each trial waits for the dots. With 5 seconds and 20 ms polls, _WaitForDots
        /// checks at most about 250 times before giving up.
        /// </summary>
        private const int TrialSeconds = 5;

        #region generated
        private void InitializeComponent()
        {
            this.videoPanel = new System.Windows.Forms.Panel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.startButton = new System.Windows.Forms.Button();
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
            this.videoPanel.Name = "videoPanel";
            this.videoPanel.Size = new System.Drawing.Size(640, 488);
            this.videoPanel.TabIndex = 0;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(553, 497);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Close";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusLabel.Location = new System.Drawing.Point(12, 502);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(444, 18);
            this.statusLabel.TabIndex = 3;
            this.statusLabel.Text = "Starting camera...";
            // 
            // startButton
            // 
            this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.startButton.Location = new System.Drawing.Point(472, 497);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(75, 23);
            this.startButton.TabIndex = 1;
            this.startButton.Text = "Start";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // HtForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(640, 532);
            this.ControlBox = false;
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.videoPanel);
            this.Controls.Add(this.cancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HtForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PositionSense HT";
            this.Load += new System.EventHandler(this.HtForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HtForm_FormClosed);
            this.ResumeLayout(false);

        }
        #endregion

        #region public HtApp App

        /// <summary>
        /// Supplies the configuration, sounds, trial and dot counts, and output path. HtForm_Load
        /// throws when it is null.
        /// </summary>
        public HtApp App { get; set; }

        #endregion

        #region private data members

        /// <summary>
        /// Owns the camera: it is configured in HtForm_Load, starts capturing in PostLoad and is
        /// closed in HtForm_FormClosed.
        /// </summary>
        private ITracker _tracker = new Tracker();
        private Strings _strings;
        /// <summary>
        /// Set while a test runs; Esc cancels it.
        /// </summary>
        private CancellationTokenSource _cancel;
        /// <summary>
        /// Set only after every trial and the final sound finish without cancellation, so
        /// cancelButton_Click can return OK.
        /// </summary>
        private bool _complete;
        private Panel videoPanel;
        private Button cancelButton;
        private Label statusLabel;
        private Button startButton;

        #endregion

        #region construction

        public HtForm(Strings strings)
        {
            // A null table falls back to Strings.Default, so every lookup below has strings to
            // read.
            _strings = strings ?? Strings.Default;

            this.InitializeComponent();
            // cancelButton_Click decides whether the dialog closes (CancelButton sets Cancel).
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.Text = _strings[StringId.HT_Title];
            this.statusLabel.Text = _strings[StringId.HT_Status_StartingCamera];
            this.cancelButton.Text = _strings[StringId.Close];
            this.startButton.Text = _strings[StringId.Start];
        }

        #endregion

        #region event handlers

        private void HtForm_Load(object sender, EventArgs e)
        {
            if (App == null)
                throw new ApplicationException(_strings[StringId.ApplicationException_MustSetApp]);

            if (string.IsNullOrEmpty(App.Configuration))
                throw new ApplicationException(_strings[StringId.ApplicationException_AppMustHaveConfig]);

            // Each failed check throws out of Load, so capture never starts on a configuration
            // that did not load or is incomplete.
            if (!_tracker.LoadConfiguration(App.Configuration))
                throw new ApplicationException(_strings[StringId.ApplicationException_TrackerConfigInvalid]);

            if (!_tracker.IsFullyConfigured)
                throw new ApplicationException(_strings[StringId.ApplicationException_TrackerConfigIncomplete]);

            // The form stays disabled with a wait cursor until PostLoad starts capture.
            Cursor = Cursors.WaitCursor;
            Enabled = false;

            // The video area sits 2 pixels inside the panel. For the 640x488 designer size it
            // spans left 2, top 2, right 636, bottom 484.
            RECT rc = new RECT();
            rc.left = 2;
            rc.top = 2;
            rc.right = videoPanel.Width - 4;
            rc.bottom = videoPanel.Height - 4;
            _tracker.HostPosition = rc;
            _tracker.Overlays = OverlayFlags.ShowCenters;

            // Queues PostLoad to run after Load returns, so capture starts from the running
            // message loop with the panel's handle in place.
            BeginInvoke(new MethodInvoker(PostLoad));
        }

        private void PostLoad()
        {
            // Lets pending messages run, so the form is drawn before Capture runs on this same
            // thread.
            Application.DoEvents();

            _tracker.Capture(videoPanel.Handle);

            Cursor = null;
            Enabled = true;

            statusLabel.Text = _strings[StringId.HT_Status_PressStart];
        }

        private void HtForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops capture however the dialog closes.
            _tracker.Close();
        }

        /// <summary>
        /// Runs the whole test. The output file gets the header MForm writes and a line per trial:
        /// the dots as x1,y1,x2,y2,..., or an empty line for a failed trial.
        /// </summary>
        private async void startButton_Click(object sender, EventArgs e)
        {
            startButton.Enabled = false;
            statusLabel.Text = _strings[StringId.HT_Status_InProgress];
            // A non-null source marks the test as running, which cancelButton_Click relies on to
            // cancel instead of closing.
            _cancel = new CancellationTokenSource();
            try
            {
                // WriteAllText replaces any existing file, so every run starts with a fresh
                // header.
                if (App.OutputFilename != null)
                {
                    File.WriteAllText(App.OutputFilename,
                        string.Format("{0},{1},{2}\r\n",
                            _tracker.CameraId.FrameSize.Width, _tracker.CameraId.FrameSize.Height,
                            _tracker.CameraId.FrameRate));
                }
                await _Play(App.InitialSound);
                for (int trial = 0; trial < App.Trials; trial++)
                {
                    // Trials beyond the TrialSounds array start without a cue. With 3 sounds and 5
                    // trials, trials 3 and 4 (zero-based) are silent.
                    if (trial < App.TrialSounds.Length)
                        await _Play(App.TrialSounds[trial]);

                    // A null result means the trial failed. It becomes an empty array, which joins
                    // to an empty line.
                    Point[] dots = await _WaitForDots();
                    if (App.OutputFilename != null)
                    {
                        File.AppendAllText(App.OutputFilename, string.Join(",",
                            (dots ?? new Point[0]).Select(p => string.Format("{0},{1}", p.X, p.Y))) + Environment.NewLine);
                    }
                    await _Play(dots != null ? App.TrialCompleteSound : App.TrialFailedSound);
                }
                await _Play(App.FinalSound);
                _complete = true;
                statusLabel.Text = _strings[StringId.HT_Status_Complete];
            }
            catch (OperationCanceledException)
            {
                statusLabel.Text = _strings[StringId.HT_Status_Canceled];
                // Plays directly rather than through _Play, because the token is already cancelled
                // and _Play would throw again.
                await Sound.Play(App.CanceledSound);
            }
            finally
            {
                // Clearing the source makes the next Close click close the dialog. Start stays
                // disabled, so the test runs once per dialog.
                _cancel = null;
            }
        }

        /// <summary>
        /// Esc or Close cancels a running test and keeps the dialog open; otherwise it closes,
        /// with OK once the test is complete.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (_cancel != null)
            {
                _cancel.Cancel();
                DialogResult = DialogResult.None;
                return;
            }
            DialogResult = _complete ? DialogResult.OK : DialogResult.Cancel;
        }

        #endregion

        #region methods

        private async Task _Play(string filename)
        {
            await Sound.Play(filename);
            // Cancellation is checked only after the sound ends, so a cancel during playback takes
            // effect once the sound finishes.
            _cancel.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// The detections of the first new frame that holds exactly App.DotsToTrack of them, or
        /// null after TrialSeconds.
        /// </summary>
        private async Task<Point[]> _WaitForDots()
        {
            DateTime end = DateTime.Now.AddSeconds(TrialSeconds);
            // The baseline frame ensures a trial accepts only detections reported after its wait
            // began, not a leftover frame.
            long frame = _tracker.ReportFrameNumber;
            while (DateTime.Now < end)
            {
                // A cancelled token makes Task.Delay throw an OperationCanceledException, which
                // startButton_Click catches.
                await Task.Delay(20, _cancel.Token);
                // The baseline is never advanced, so any newer frame with the right count
                // qualifies. With baseline 100 and DotsToTrack 2, frame 101 with 3 dots is skipped
                // and frame 103 with 2 dots is returned.
                if (_tracker.ReportFrameNumber != frame && _tracker.ReportDetections.Length == App.DotsToTrack)
                    return _tracker.ReportDetections;
            }
            return null;
        }

        #endregion
    }
}
