/*
 * A dialog that runs up to three range-of-motion tests in sequence, each on the camera given by
 * one row of a RomConfiguration. Load builds the list of enabled tests and checks every camera
 * configuration up front. PostLoad starts capture on the first test, and _Capture switches the one
 * shared tracker to another test's camera only when the test changes. startButton_Click cues each
 * test and movement with sounds indexed from RomSoundIndexes, measures the extreme line angle with
 * _Measure, and appends one CSV line per trial. A CancellationTokenSource shared with _Play and
 * _Measure aborts the run, and _complete picks OK on close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using static PelriTix.PositionSense.DirectShow.Win32;

namespace PelriTix.PositionSense
{
    /// <summary>
    /// The RoM test: Start plays the initial sound, then runs the enabled tests in the order
    /// Rear, Side, Top, each on its own camera: its init sound, then App.Trials trials of its two
    /// movements, each movement recording the largest headband angle reached that way within
    /// MovementSeconds. Esc cancels a running test.
    /// </summary>
    internal class RomForm : Form
    {
        /// <summary>
        /// Length of each movement's measuring window. With 20 ms polls, one movement samples at
        /// most about 250 times.
        /// </summary>
        private const int MovementSeconds = 5;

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
            // RomForm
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
            this.Name = "RomForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PositionSense RoM";
            this.Load += new System.EventHandler(this.RomForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RomForm_FormClosed);
            this.ResumeLayout(false);

        }
        #endregion

        #region public RomApp App

        /// <summary>
        /// Supplies the RoM configuration, sounds, trial count and output path. RomForm_Load throws
        /// when it is null.
        /// </summary>
        public RomApp App { get; set; }

        #endregion

        #region private data members

        /// <summary>
        /// An enabled test: its name in the output, its camera, its description and its init
        /// sound, followed by the sounds of its two movements.
        /// </summary>
        private class Test
        {
            /// <summary>
            /// Written as the first field of each output line.
            /// </summary>
            public string Name;
            public AtCameraConfiguration Camera;
            public string Description;
            /// <summary>
            /// The two movement sounds are read from the next two slots of App.TrialSounds. For an
            /// InitSound of value n, the movements play TrialSounds[n+1] and TrialSounds[n+2].
            /// </summary>
            public RomSoundIndexes InitSound;
        }

        private ITracker _tracker = new Tracker();
        private Strings _strings;
        /// <summary>
        /// _AddTest fills this in Rear, Side, Top order, which is both the capture order and the
        /// run order.
        /// </summary>
        private List<Test> _tests = new List<Test>();
        /// <summary>
        /// The test whose camera the tracker is currently capturing. It is null until PostLoad, so
        /// the first _Capture always starts the camera.
        /// </summary>
        private Test _running;
        /// <summary>
        /// Set while a test runs; Esc cancels it.
        /// </summary>
        private CancellationTokenSource _cancel;
        /// <summary>
        /// Set only after every test, trial and the final sound finish uncancelled, so closing then
        /// reports OK.
        /// </summary>
        private bool _complete;
        private Panel videoPanel;
        private Button cancelButton;
        private Label statusLabel;
        private Button startButton;

        #endregion

        #region construction

        public RomForm(Strings strings)
        {
            _strings = strings ?? Strings.Default;

            this.InitializeComponent();
            // cancelButton_Click decides whether the dialog closes (CancelButton sets Cancel).
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.Text = _strings[StringId.Rom_Title];
            this.statusLabel.Text = _strings[StringId.Rom_Status_StartingCamera];
            this.cancelButton.Text = _strings[StringId.Close];
            this.startButton.Text = _strings[StringId.Start];
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Every enabled camera's configuration must load and be complete; with no test enabled
        /// the dialog says so and closes.
        /// </summary>
        private void RomForm_Load(object sender, EventArgs e)
        {
            if (App == null)
                throw new ApplicationException(_strings[StringId.ApplicationException_MustSetApp]);

            if (string.IsNullOrEmpty(App.Configuration))
                throw new ApplicationException(_strings[StringId.ApplicationException_AppMustHaveConfig]);

            // A null result means the string did not parse as a RomConfiguration.
            RomConfiguration config = RomConfiguration.Load(App.Configuration);
            if (config == null)
                throw new ApplicationException(_strings[StringId.ApplicationException_TrackerConfigInvalid]);

            _AddTest("Rear", config.Rear, StringId.RomCF_RearDescription, RomSoundIndexes.RearInit);
            _AddTest("Side", config.Side, StringId.RomCF_SideDescription, RomSoundIndexes.SideInit);
            _AddTest("Top", config.Top, StringId.RomCF_TopDescription, RomSoundIndexes.TopInit);

            // Close is queued to run after Load returns. The early return skips camera setup, so
            // PostLoad is never queued and capture never starts.
            if (_tests.Count == 0)
            {
                MessageBox.Show(this, _strings[StringId.Rom_NoTestsMessage], _strings[StringId.Rom_NoTestsMessageTitle],
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                BeginInvoke(new MethodInvoker(Close));
                return;
            }

            foreach (Test test in _tests)
            {
                // One tracker is reused, so each load replaces the previous one. This loop only
                // checks the configurations, and _Capture reloads the camera that is needed. A
                // null configuration is passed as an empty string.
                if (!_tracker.LoadConfiguration(test.Camera.Configuration ?? string.Empty))
                    throw new ApplicationException(string.Format(_strings[StringId.ApplicationException_CameraConfigInvalid], test.Description));
                if (!_tracker.IsFullyConfigured)
                    throw new ApplicationException(string.Format(_strings[StringId.ApplicationException_CameraConfigIncomplete], test.Description));
            }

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

            BeginInvoke(new MethodInvoker(PostLoad));
        }

        private void PostLoad()
        {
            Application.DoEvents();

            // _tests has at least one entry here, because Load returns before queuing PostLoad
            // when it is empty.
            _Capture(_tests[0]);

            Cursor = null;
            Enabled = true;

            statusLabel.Text = _strings[StringId.Rom_Status_PressStart];
        }

        private void RomForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _tracker.Close();
        }

        /// <summary>
        /// Runs every enabled test. The output file gets a line per test and trial: the test's
        /// name, the trial number and the angles of the two movements, blank where the headband
        /// was not seen.
        /// </summary>
        private async void startButton_Click(object sender, EventArgs e)
        {
            startButton.Enabled = false;
            statusLabel.Text = _strings[StringId.Rom_Status_InProgress];
            _cancel = new CancellationTokenSource();
            try
            {
                // Creates or empties the file. Unlike the HT form, there is no header line.
                if (App.OutputFilename != null)
                    File.WriteAllText(App.OutputFilename, string.Empty);
                await _Play(App.InitialSound);
                foreach (Test test in _tests)
                {
                    // For the first test the camera is already running from PostLoad, so this
                    // restarts capture only when the camera changes.
                    _Capture(test);
                    await _Play(App.TrialSounds[(int)test.InitSound]);
                    // Trials are numbered from 1, and that number is written to the output.
                    for (int trial = 1; trial <= App.Trials; trial++)
                    {
                        int?[] angles = new int?[2];
                        for (int movement = 0; movement < 2; movement++)
                        {
                            await _Play(App.TrialSounds[(int)test.InitSound + 1 + movement]);
                            // Movement 0 keeps the most positive angle and movement 1 the most
                            // negative.
                            angles[movement] = await _Measure(movement == 0 ? 1 : -1);
                        }
                        if (App.OutputFilename != null)
                        {
                            // A null int? formats as an empty string, so a movement with no
                            // headband seen leaves a blank field. For example, "Side,2,14," means
                            // the second movement was not seen.
                            File.AppendAllText(App.OutputFilename, string.Format("{0},{1},{2},{3}",
                                test.Name, trial, angles[0], angles[1]) + Environment.NewLine);
                        }
                        // A trial counts as complete only when both movements saw the headband.
                        await _Play(angles[0] != null && angles[1] != null ? App.TrialCompleteSound : App.TrialFailedSound);
                    }
                }
                await _Play(App.FinalSound);
                _complete = true;
                statusLabel.Text = _strings[StringId.Rom_Status_Complete];
            }
            catch (OperationCanceledException)
            {
                statusLabel.Text = _strings[StringId.Rom_Status_Canceled];
                // Plays directly rather than through _Play, because the token is already cancelled
                // and _Play would throw again.
                await Sound.Play(App.CanceledSound);
            }
            finally
            {
                // Clearing the source makes the next Close click close the dialog. Start stays
                // disabled, so the tests run once per dialog.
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

        private void _AddTest(string name, AtCameraConfiguration camera, StringId description, RomSoundIndexes initSound)
        {
            // Disabled rows are left out entirely: they are never validated, captured or run.
            if (camera.Enabled)
                _tests.Add(new Test { Name = name, Camera = camera, Description = _strings[description], InitSound = initSound });
        }

        /// <summary>
        /// Restarts the preview on the test's camera, unless it is already running.
        /// </summary>
        private void _Capture(Test test)
        {
            // Comparing by reference skips restarting the camera that is already capturing.
            if (_running == test)
                return;
            _tracker.Close();
            // The result is not checked here, because RomForm_Load already confirmed that each
            // enabled test's configuration loads and is complete.
            _tracker.LoadConfiguration(test.Camera.Configuration);
            _tracker.Capture(videoPanel.Handle);
            _running = test;
        }

        private async Task _Play(string filename)
        {
            await Sound.Play(filename);
            _cancel.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// The largest headband angle in the direction's sign (1 or -1) over MovementSeconds, the
        /// angle as ConfigurationForm shows it; null when no headband was seen.
        /// </summary>
        private async Task<int?> _Measure(int direction)
        {
            int? largest = null;
            DateTime end = DateTime.Now.AddSeconds(MovementSeconds);
            long frame = _tracker.ReportFrameNumber;
            while (DateTime.Now < end)
            {
                await Task.Delay(20, _cancel.Token);
                // Skips polls that bring no new frame, so each frame is counted only once.
                if (_tracker.ReportFrameNumber == frame)
                    continue;
                frame = _tracker.ReportFrameNumber;
                Point[] ends = _tracker.ReportDetections;
                // Detections are read in pairs, as the two ends of a line. An odd last point is
                // ignored, and a frame with fewer than two points leaves largest unchanged.
                for (int i = 0; i + 1 < ends.Length; i += 2)
                {
                    // a is the end with the larger X, and b the other, so the X difference is
                    // never negative and the angle stays within -90 to 90. For a=(110,60) and
                    // b=(10,40), Atan2(20,100) is about 11.31 degrees, which rounds to 11.
                    Point a = ends[i].X < ends[i + 1].X ? ends[i + 1] : ends[i];
                    Point b = ends[i].X < ends[i + 1].X ? ends[i] : ends[i + 1];
                    int angle = (int)Math.Round(Math.Atan2(a.Y - b.Y, a.X - b.X) * 180.0 / Math.PI, MidpointRounding.AwayFromZero);
                    // Multiplying by direction keeps the maximum for 1 and the minimum for -1. For
                    // angles 5, -12 and 8, direction 1 yields 8 and direction -1 yields -12. The
                    // first angle seen is always kept, whatever its sign.
                    if (largest == null || angle * direction > largest.Value * direction)
                        largest = angle;
                }
            }
            return largest;
        }

        #endregion
    }
}
