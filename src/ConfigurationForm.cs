/*
 * Hosts a modal Windows Forms dialog where the user picks a camera, watches a live preview and
 * builds a tracking profile with an ITracker engine, for either dots or lines. The caller sets
 * Configuration before showing the dialog. The Load handler restores that configuration into the
 * tracker and reselects the matching camera, and OK writes the tracker's saved configuration back.
 * Profiling is a small state machine: the profile button, clicks on the preview and completed
 * frames move it from no profile, to waiting for a click, to covering nine on-screen targets, to
 * profiled. Every tracker restart goes through a suspend counter, so nested suspends keep capture
 * stopped until the outermost resume.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

#pragma warning disable 1587

namespace PelriTix.PositionSense
{
    /// <summary>
    /// Configuration dialog for the PositionSense engine.
    /// This form is really kind of a bear.  It would be much cleaner to break
    /// the camera/preview functionality out into its own control.
    /// </summary>
    internal class ConfigurationForm : Form
    {
        /// <summary>
        /// The engine is created here, before the constructor body runs, so it exists for every
        /// handler. It is closed on suspend and when the form closes.
        /// </summary>
        private ITracker _tracker = new Tracker();
        /// <summary>
        /// Serialized tracker state handed in by the caller and replaced on OK. Null means Load
        /// starts the tracker from its defaults.
        /// </summary>
        private string _configuration;
        /// <summary>
        /// MinValue makes the first completed frame refresh the stats line at once, rather than a
        /// second after the preview starts.
        /// </summary>
        private DateTime _lastStatsUpdate = DateTime.MinValue;
        private TimeSpan _statsUpdateInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// The enum's first member is Profiled, so the start state is set explicitly. Load then
        /// moves it to Profiled or NoProfile depending on the restored diameters.
        /// </summary>
        private ProfilingState _profilingState = ProfilingState.NoProfile;
        /// <summary>
        /// Up to nine target points in camera-frame pixels. Entries are removed as detections land
        /// on them during the range step.
        /// </summary>
        private List<Point> _targets = new List<Point>();
        /// <summary>
        /// Nesting depth of _SuspendTracker calls. Capture restarts only when it returns to zero.
        /// </summary>
        private int _suspendCount = 0;
        /// <summary>
        /// While true, each stats refresh toggles the profiling label's colour, which makes it
        /// blink once a second.
        /// </summary>
        private bool _flashProfileLabel = false;
        private Strings _strings;
        private string _noProfileString = string.Empty;
        private string _needClickString = string.Empty;
        private string _needRangeString = string.Empty;
        private TrackerMode _detectionMode;

        /// <summary>
        /// Construct a new configuration dialog in the specified detection
        /// mode.  If extraTitle is not null, it's appended to the window title
        /// to clarify what the configuration is for.
        /// </summary>
        /// <param name="mode">detection mode</param>
        /// <param name="strings">strings container</param>
        /// <param name="extraTitle">extra text for the window title</param>
        public ConfigurationForm(TrackerMode mode, Strings strings, string extraTitle)
        {
            // A null strings container falls back to the shared default table, so every later
            // lookup has a table to read from.
            _strings = strings != null ? strings : Strings.Default;
            _detectionMode = mode;
            // Modes other than Dots and Line leave the instruction strings empty.
            if (_detectionMode == TrackerMode.Dots)
            {
                _noProfileString = _strings[StringId.CF_Instruction_NoProfile];
                _needClickString = _strings[StringId.CF_Instruction_NeedClick];
                _needRangeString = _strings[StringId.CF_Instruction_NeedRange];
            }
            else if (_detectionMode == TrackerMode.Line)
            {
                _noProfileString = _strings[StringId.CF_Instruction_NoProfile_Line];
                _needClickString = _strings[StringId.CF_Instruction_NeedClick_Line];
                _needRangeString = _strings[StringId.CF_Instruction_NeedRange_Line];
            }

            // The designer sets English placeholder texts. Every caption assigned after this call
            // replaces them with the string table's wording.
            InitializeComponent();
            // The extra text is appended after a dash, so the caller can say what is being
            // configured.
            if (extraTitle != null)
            {
                Text = _strings[StringId.CF_Title] + " - " + extraTitle;
            }
            else
            {
                Text = _strings[StringId.CF_Title];
            }
            previewStatusLabel.Text = _strings[StringId.CF_PreviewStatus_Select];
            clearProfileButton.Text = _strings[StringId.CF_ProfilingButton_Clear];
            groupBox3.Text = _strings[StringId.CF_CameraGroupTitle];
            propertiesButton.Text = _strings[StringId.CF_CameraPropertiesButton];
            groupBox2.Text = _strings[StringId.CF_TrackingProfileGroupTitle];
            groupBox4.Text = _strings[StringId.CF_PreviewGroupTitle];
            evalCheckBox.Text = _strings[StringId.CF_ShowDetectionStrategyRadio];
            netCheckBox.Text = _strings[StringId.CF_ShowIgnoredDetectionsRadio];
            centersCheckBox.Text = _strings[StringId.CF_ShowCentersRadio];
            cancelButton.Text = _strings[StringId.Cancel];
            okButton.Text = _strings[StringId.OK];
        }

        /// <summary>
        /// The serialized configuration for the current tracking profile
        /// </summary>
        public string Configuration
        {
            // Read after the dialog returns OK to get the profile that okButton_Click saved.
            get
            {
                return _configuration;
            }
            // Set before the dialog is shown. Load reads it only once, so later assignments do not
            // reach the running tracker.
            set
            {
                _configuration = value;
            }
        }

        #region event handlers

        // Build the camera list and attempt to start from a previous configuration.
        private void ConfigurationForm_Load(object sender, EventArgs e)
        {
            // Suspending first means the camera selection raised while binding the list below only
            // nests one level deeper, so capture cannot start until PostLoad resumes.
            _SuspendTracker();
            _tracker.DetectionMode = _detectionMode;
            _tracker.FrameComplete += new EventHandler(tracker_FrameComplete);
            _tracker.MouseClick += new MouseClickHandler(tracker_MouseClick);
            // The host rectangle is in the video panel's own coordinates, from its top-left corner
            // to its current size. videoPanel_Resize keeps it in step afterwards.
            DirectShow.Win32.RECT rcPos = new DirectShow.Win32.RECT();
            rcPos.left = 0;
            rcPos.top = 0;
            rcPos.right = videoPanel.Width;
            rcPos.bottom = videoPanel.Height;
            _tracker.HostPosition = rcPos;

            // Each entry pairs a display text with the camera id. The combo box shows Key and
            // returns Value as its SelectedValue.
            List<KeyValuePair<string, ITrackerCameraId>> cameraList = new List<KeyValuePair<string, ITrackerCameraId>>();
            foreach (ITrackerCameraId id in _tracker.GetSystemCameraIds())
            {
                cameraList.Add(new KeyValuePair<string, ITrackerCameraId>(string.Format(
                    "{0}, {1} x {2}, {3} {4}",
                    id.DisplayName,
                    id.FrameSize.Width,
                    id.FrameSize.Height,
                    id.FrameRate,
                    _strings[StringId.FPS_lower]),
                    id));
            }
            // Sort to get a consistent order.  This is more visible in the configuration application.
            // Comparison is only based on framesize width, so cameras may be in different order between
            // invocations of the configuration application.
            cameraList.Sort(delegate(KeyValuePair<string, ITrackerCameraId> a, KeyValuePair<string, ITrackerCameraId> b)
            {
                return a.Value.FrameSize.Width.CompareTo(b.Value.FrameSize.Width);
            });
            // Binding the list can raise SelectedValueChanged, which assigns the selected camera
            // to the tracker and refreshes the controls.
            this.cameraList.DataSource = cameraList;

            // Any exception while restoring the saved configuration is swallowed, so a stale or
            // unreadable profile still leaves a usable dialog on defaults.
            try
            {
                if (_configuration != null)
                {
                    _tracker.LoadConfiguration(_configuration);

                    ITrackerCameraId initialCamera = _tracker.CameraId;
                    if (initialCamera != null)
                    {
                        // This is an okay way to do it in some situations, but if the same user
                        // logs in to two machines with different models of cameras, so he can use
                        // both at once, we should be matching on display name rather than moniker.
                        ITrackerCameraId selectedCamera = cameraList.Find(delegate(KeyValuePair<string, ITrackerCameraId> value)
                        {
                            return value.Value.Moniker == initialCamera.Moniker &&
                                value.Value.FrameSize == initialCamera.FrameSize;
                        }).Value;
                        if (selectedCamera != null)
                        {
                            this.cameraList.SelectedValue = selectedCamera;
                        }
                    }
                }
            }
            catch
            {
            }

            // A minimum diameter above the maximum marks an empty profile. In that case the dialog
            // starts in NoProfile and clears the tracker; otherwise it starts as Profiled.
            _UpdateFromTracker();
            if (_tracker.MaxDotDiameter >= _tracker.MinDotDiameter)
            {
                _FinishProfiling();
            }
            else
            {
                _CancelProfiling();
            }
            // PostLoad is posted to the message queue, so it runs after Load returns and the form
            // is up, not inside this handler.
            this.BeginInvoke((MethodInvoker)PostLoad);
        }

        /// <summary>
        /// Resumes the tracker once the form has finished loading.
        /// </summary>
        private void PostLoad()
        {
            // Lets pending window messages, such as painting the freshly shown form, be handled
            // before capture starts.
            Application.DoEvents();
            // Balances the suspend made at the start of Load and brings the count back to zero,
            // which starts capture.
            _ResumeTracker();
        }

        private void ConfigurationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the engine when the dialog goes away, whatever button closed it.
            _tracker.Close();
        }

        private void videoPanel_Resize(object sender, EventArgs e)
        {
            // Keeps the tracker's drawing rectangle matching the panel as the window is resized.
            if (_tracker != null)
            {
                DirectShow.Win32.RECT rcPos = new DirectShow.Win32.RECT();
                rcPos.left = 0;
                rcPos.top = 0;
                rcPos.right = videoPanel.Width;
                rcPos.bottom = videoPanel.Height;
                _tracker.HostPosition = rcPos;
            }
        }

        /// <summary>
        /// One button drives profiling, and its caption follows the state: Begin starts a profile,
        /// Cancel or Clear drops it, and Finish accepts the current range.
        /// </summary>
        private void clearProfileButton_Click(object sender, EventArgs e)
        {
            switch (_profilingState)
            {
                case ProfilingState.NoProfile:
                    _BeginProfiling();
                    break;
                case ProfilingState.Profiled:
                case ProfilingState.ProfilingNeedClick:
                    _CancelProfiling();
                    break;
                case ProfilingState.ProfilingNeedRange:
                    _FinishProfiling();
                    break;
            }
        }

        private void cameraList_SelectedValueChanged(object sender, EventArgs e)
        {
            // SelectedValue is the ITrackerCameraId stored in the bound pair.
            ComboBox list = (ComboBox)sender;
            ITrackerCameraId id = (ITrackerCameraId)list.SelectedValue;
            // The reference check means reselecting the same id object does not restart capture,
            // while the controls are still refreshed below.
            if (!ReferenceEquals(_tracker.CameraId, id))
            {
                // Changing the camera happens with the tracker stopped; the finally clause brings
                // the suspend count back even if the assignment throws.
                _SuspendTracker();
                try
                {
                    _tracker.CameraId = id;
                }
                finally
                {
                    _ResumeTracker();
                }
            }
            _UpdateFromTracker();
        }

        private void overlayCheckBoxes_CheckedChanged(object sender, EventArgs e)
        {
            // Rebuilds the whole flag set from the three boxes. Latency is always shown, and the
            // profiling-targets flag survives only while the range step is active, so toggling a
            // box then does not hide the targets.
            _tracker.Overlays =
                (centersCheckBox.Checked ? OverlayFlags.ShowCenters : 0) |
                (netCheckBox.Checked ? OverlayFlags.ShowProfileBad : 0) |
                (evalCheckBox.Checked ? OverlayFlags.ShowSecretLife : 0) |
                (_profilingState == ProfilingState.ProfilingNeedRange ? OverlayFlags.ShowProfilingTargets : 0) |
                OverlayFlags.ShowLatency;
        }

        /// <summary>
        /// Raised by the tracker after each processed frame. It updates the readouts and advances
        /// profiling from what the frame detected.
        /// </summary>
        private void tracker_FrameComplete(object sender, EventArgs e)
        {
            // Stats and the blinking label change at most once per _statsUpdateInterval, here one
            // second, however fast frames arrive.
            if (DateTime.Now - _lastStatsUpdate > _statsUpdateInterval)
            {
                statusLabel.Text = string.Format(
                   "{0}: {1}  {2}: {3} {4}  {5}\n\n",
                   _strings[StringId.FPS_upper],
                   _tracker.ReportAverageFps,
                   _strings[StringId.Latency],
                   _tracker.ReportAverageLatency,
                   _strings[StringId.Microsecond_abbr],
                   _tracker.IsRunning ? "RUNNING" : "STOPPED"
                );
                if (_flashProfileLabel)
                {
                    // Blinking alternates between blue and the control background colour, so the
                    // text seems to vanish and reappear.
                    if (profilingLabel.ForeColor == Color.Blue)
                    {
                        profilingLabel.ForeColor = SystemColors.Control;
                    }
                    else
                    {
                        profilingLabel.ForeColor = Color.Blue;
                    }
                }

                _lastStatsUpdate = DateTime.Now;
            }
            // With no detections, the profiling state is not advanced on this frame.
            if (_tracker.ReportDetections.Length == 0)
            {
                detectionsLabel.Text = _strings[StringId.CF_NoDetections];
            }
            else if (_detectionMode == TrackerMode.Dots)
            {
                StringBuilder detectionText = new StringBuilder();
                for (int i = 0; i < _tracker.ReportDetections.Length; i++)
                {
                    // Dots mode lists each detected centre as an (x, y) pair in frame pixels.
                    detectionText.AppendFormat(
                        "({0}, {1})  ",
                        _tracker.ReportDetections[i].X,
                        _tracker.ReportDetections[i].Y
                    );
                }
                detectionsLabel.Text = detectionText.ToString();

                // In the click step, the first frame with any detection sets up the nine targets
                // and moves to the range step. In the range step, each frame ticks off the targets
                // the detections cover.
                if (_profilingState == ProfilingState.ProfilingNeedClick)
                {
                    _BeginTrackingTargets();
                }
                else if (_profilingState == ProfilingState.ProfilingNeedRange)
                {
                    _CheckTargets();
                }
            }
            else if (_detectionMode == TrackerMode.Line)
            {
                StringBuilder detectionText = new StringBuilder();
                // Line mode reports two endpoints per line, so the loop steps through the points
                // in pairs.
                for (int i = 0; i < _tracker.ReportDetections.Length; i += 2)
                {
                    Point a = _tracker.ReportDetections[i];
                    Point b = _tracker.ReportDetections[i + 1];
                    // Swapping so that a.X is at least b.X keeps the X difference non-negative,
                    // which limits Atan2 to -90..90 degrees. For example, a=(10,0) and b=(0,10)
                    // give Atan2(-10, 10) = -45°.
                    if (a.X < b.X)
                    {
                        Point t = a;
                        a = b;
                        b = t;
                    }
                    detectionText.AppendFormat(
                        "{0}°  ",
                        (int)Math.Round(Math.Atan2(a.Y - b.Y, a.X - b.X) * 180.0 / Math.PI, MidpointRounding.AwayFromZero));
                }
                detectionsLabel.Text = detectionText.ToString();

                if (_profilingState == ProfilingState.ProfilingNeedClick)
                {
                    _BeginTrackingTargets();
                }
                else if (_profilingState == ProfilingState.ProfilingNeedRange)
                {
                    _CheckTargets();
                }
            }
            // When the tracker reports that its profile changed, the colour swatch and the size
            // labels are refreshed.
            if (_tracker.ReportProfileChanged)
            {
                // Initial range from profiling is already complete
                // Can't safely call _FinishProfiling here without some logic to avoid recursion.
                _UpdateFromTracker();
            }
        }

        private void propertiesButton_Click(object sender, EventArgs e)
        {
            // The camera property page is parented to a small hidden panel's window handle.
            _tracker.ShowCameraProperties(propertyPageHostPanel.Handle);
        }

        /// <summary>
        /// Clicks on the preview matter only while waiting for a profiling click. Coordinates come
        /// from the tracker.
        /// </summary>
        private void tracker_MouseClick(int x, int y)
        {
            if (_profilingState == ProfilingState.ProfilingNeedClick)
            {
                // ProfileFromPoint may take a while, so the wait cursor is shown, and the finally
                // clause resets it even if profiling throws.
                Cursor = Cursors.WaitCursor;
                try
                {
                    _tracker.ProfileFromPoint(x, y);
                }
                finally
                {
                    Cursor = null;
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Capture is stopped before saving, and no resume follows because the dialog then
            // closes with OK.
            _SuspendTracker();
            _configuration = _tracker.SaveConfiguration();
            this.DialogResult = DialogResult.OK;
        }
        #endregion

        #region methods

        // Profiling state transition to "begin profiling".
        private void _BeginProfiling()
        {
            // Starting to blink the label and disabling OK and Cancel keeps the dialog from
            // closing in the middle of profiling.
            _flashProfileLabel = true;
            profilingLabel.Text = _strings[StringId.CF_Status_Profiling];
            instructionLabel.Text = _needClickString;
            clearProfileButton.Text = _strings[StringId.CF_ProfilingButton_Cancel];
            _profilingState = ProfilingState.ProfilingNeedClick;
            okButton.Enabled = false;
            cancelButton.Enabled = false;
        }

        // Profiling state transition to "target detection has begun".
        private void _BeginTrackingTargets()
        {
            // MaxDotDiameter is a fraction of the frame width. That margin, in pixels, is used on
            // both axes. With 640x480 and 0.1: lo=64, hi=576, loCenter=320, top=64, bot=416,
            // topCenter=240, giving a 3x3 grid of targets.
            int lo = (int)(_tracker.MaxDotDiameter * _tracker.CameraId.FrameSize.Width);
            int hi = _tracker.CameraId.FrameSize.Width - lo;
            int loCenter = (lo + hi) / 2;
            int top = lo;
            int bot = _tracker.CameraId.FrameSize.Height - top;
            int topCenter = (top + bot) / 2;
            // Clearing first keeps the list at exactly nine points, which is the size
            // _UpdateTargets copies into.
            _targets.Clear();
            _targets.Add(new Point(lo, top));
            _targets.Add(new Point(lo, topCenter));
            _targets.Add(new Point(lo, bot));
            _targets.Add(new Point(loCenter, top));
            _targets.Add(new Point(loCenter, topCenter));
            _targets.Add(new Point(loCenter, bot));
            _targets.Add(new Point(hi, top));
            _targets.Add(new Point(hi, topCenter));
            _targets.Add(new Point(hi, bot));
            _UpdateTargets();
            // The overlay flag is added to the existing flags, so the user's checkbox overlays
            // stay on.
            _tracker.Overlays |= OverlayFlags.ShowProfilingTargets;
            instructionLabel.Text = _needRangeString;
            clearProfileButton.Text = _strings[StringId.CF_ProfilingButton_Finish];
            _profilingState = ProfilingState.ProfilingNeedRange;
        }

        /// <summary>
        /// Removes each target that a detection falls within threshold of on both axes, then hides
        /// the target overlay once none are left.
        /// </summary>
        private void _CheckTargets()
        {
            bool somethingMoved = false;
            // The tolerance is 5% of the frame width, for example 32 pixels on a 640-wide frame,
            // applied separately to X and Y.
            int threshold = (int)(0.05 * _tracker.CameraId.FrameSize.Width);

            // Compile all detections into a single list so we can
            // use the same logic for dots and lines.
            List<Point> detections = new List<Point>(_tracker.ReportDetections);
            // In line mode each endpoint pair also adds its midpoint, so the centre of a line can
            // clear a target as well as its ends. An odd trailing point is left unpaired.
            if (_detectionMode == TrackerMode.Line)
            {
                for (int i = 0; i < _tracker.ReportDetections.Length - 1; i += 2)
                {
                    Point a = _tracker.ReportDetections[i];
                    Point b = _tracker.ReportDetections[i + 1];
                    detections.Add(new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2));
                }
            }

            foreach (Point detection in detections)
            {
                foreach (Point target in _targets)
                {
                    // The break right after Remove leaves the inner loop before the list is
                    // enumerated again, and makes each detection clear at most one target.
                    if (Math.Abs(detection.X - target.X) <= threshold && Math.Abs(detection.Y - target.Y) <= threshold)
                    {
                        _targets.Remove(target);
                        somethingMoved = true;
                        break;
                    }
                }
            }
            if (somethingMoved)
            {
                _UpdateTargets();
            }
            if (_targets.Count == 0)
            {
                _tracker.Overlays &= ~OverlayFlags.ShowProfilingTargets;
            }
        }

        /// <summary>
        /// Sends the remaining targets to the tracker in a fixed nine-slot array. Slots past the
        /// remaining count keep the default Point.
        /// </summary>
        private void _UpdateTargets()
        {
            Point[] targets = new Point[9];
            _targets.CopyTo(targets);
            _tracker.SetTargets(targets);
        }

        // Transition to profiling complete.
        // Doable from any state at any time.
        private void _FinishProfiling()
        {
            // Ends profiling in any state. It resets the blinking label to blue so it is not left
            // in the background colour, and re-enables the buttons disabled by _BeginProfiling.
            _tracker.Overlays &= ~OverlayFlags.ShowProfilingTargets;
            _tracker.StopProfiling();
            _flashProfileLabel = false;
            profilingLabel.ForeColor = Color.Blue;
            profilingLabel.Text = _strings[StringId.CF_Status_ProfileComplete];
            instructionLabel.Text = _strings[StringId.CF_Instruction_Profiled];
            clearProfileButton.Text = _strings[StringId.CF_ProfilingButton_Clear];
            _profilingState = ProfilingState.Profiled;
            okButton.Enabled = true;
            cancelButton.Enabled = true;
        }

        // Transition to no profile.
        // Doable from any state at any time.
        private void _CancelProfiling()
        {
            // Stops profiling, drops the profile and empties the tracker's targets before
            // refreshing, so the swatch and size labels reflect the cleared tracker.
            _tracker.StopProfiling();
            _tracker.ClearProfile();
            _tracker.SetTargets(new Point[0]);
            _tracker.Overlays &= ~OverlayFlags.ShowProfilingTargets;
            _UpdateFromTracker();
            _flashProfileLabel = false;
            profilingLabel.ForeColor = Color.Blue;
            profilingLabel.Text = _strings[StringId.CF_Status_NoProfile];
            instructionLabel.Text = _noProfileString;
            clearProfileButton.Text = _strings[StringId.CF_ProfilingButton_Begin];
            _profilingState = ProfilingState.NoProfile;
            okButton.Enabled = true;
            cancelButton.Enabled = true;
        }

        /// <summary>
        /// Each call closes the tracker, even if it is already suspended, and shows the wait cursor
        /// until the matching outermost resume.
        /// </summary>
        private void _SuspendTracker()
        {
            _suspendCount++;
            _tracker.Close();
            Cursor = Cursors.WaitCursor;
        }

        private void _ResumeTracker()
        {
            // The count never drops below zero, so an unmatched resume cannot leave later suspends
            // unbalanced.
            _suspendCount = Math.Max(_suspendCount - 1, 0);
            if (_suspendCount == 0)
            {
                // Capture restarts only with a camera selected and the tracker stopped. The
                // starting notice is painted via DoEvents before Capture runs on the UI thread.
                if (!_tracker.IsRunning && _tracker.CameraId != null)
                {
                    previewStatusLabel.Text = _strings[StringId.CF_PreviewStatus_Starting];
                    previewStatusLabel.Visible = true;
                    Application.DoEvents();
                    _tracker.Capture(videoPanel.Handle);
                    previewStatusLabel.Visible = false;
                }
                // The wait cursor is cleared only at the outermost level, matching
                // _SuspendTracker.
                Cursor = null;
            }
        }

        /// <summary>
        /// Refreshes our information from what the tracker engine currently has.
        /// This is called when the camera or profile state changes.
        /// </summary>
        private void _UpdateFromTracker()
        {
            // Assigning Checked raises CheckedChanged when the value changes, which rebuilds the
            // overlay flags from all three boxes.
            centersCheckBox.Checked = (_tracker.Overlays & OverlayFlags.ShowCenters) != 0;
            netCheckBox.Checked = (_tracker.Overlays & OverlayFlags.ShowProfileBad) != 0;
            evalCheckBox.Checked = (_tracker.Overlays & OverlayFlags.ShowSecretLife) != 0;
            if (_tracker.CameraId != null)
            {
                previewStatusLabel.Visible = false;
            }
            else
            {
                previewStatusLabel.Text = _strings[StringId.CF_PreviewStatus_Select];
                previewStatusLabel.Visible = true;
            }
            _DrawProfileImage();
            // Min above max is the empty-profile marker, so both size labels are blanked.
            // Otherwise the diameter fractions are shown in pixels, for example 0.05 x 640 = 32.
            if (_tracker.MinDotDiameter > _tracker.MaxDotDiameter)
            {
                minSizeLabel.Text = string.Empty;
                maxSizeLabel.Text = string.Empty;
            }
            else
            {
                int width = _tracker.CameraId.FrameSize.Width;
                minSizeLabel.Text = (_tracker.MinDotDiameter * width).ToString();
                maxSizeLabel.Text = (_tracker.MaxDotDiameter * width).ToString();
            }
        }

        #endregion

        // Draw the information in the profile graphic
        private void _DrawProfileImage()
        {
            using (Graphics g = CreateGraphics())
            {
                // The bitmap is 180x70, the same size as the picture box, so the drawing
                // coordinates below map one to one.
                Bitmap profileImage = new Bitmap(180, 70, g);
                using (Graphics profileGraphics = Graphics.FromImage(profileImage))
                {
                    profileGraphics.SmoothingMode = SmoothingMode.AntiAlias;

                    profileGraphics.FillRectangle(SystemBrushes.Control, 0, 0, 180, 70);

                    short[] colors = _tracker.Colors;
                    // With no profile colours, a bordered box with both diagonals is drawn; 179
                    // and 69 are the last pixel row and column.
                    if (colors.Length == 0)
                    {
                        profileGraphics.DrawRectangle(SystemPens.ControlText, 0, 0, 179, 69);
                        profileGraphics.DrawLine(SystemPens.ControlText, 0, 0, 179, 69);
                        profileGraphics.DrawLine(SystemPens.ControlText, 0, 69, 179, 0);
                    }
                    else
                    {
                        int red = 0;
                        int green = 0;
                        int blue = 0;
                        foreach (short color in colors)
                        {
                            // Each short packs three 5-bit fields: red at bits 10-14, green at
                            // bits 5-9 and blue at bits 0-4. Summing the masked values first and
                            // shifting afterwards puts the top of each red and green field at bit
                            // 7, e.g. red 31 gives 0x7C00 >> 7 = 248. Blue is shifted left by 3 to
                            // the same 0..248 range.
                            red += (color & 0x7c00);
                            green += (color & 0x3E0);
                            blue += (color & 0x1f);
                        }
                        // Two reds of 31 and 15 sum to 0x7C00 + 0x3C00 = 47104. Shifting by 7
                        // gives 368, and dividing by the count 2 gives 184, the average of 248 and
                        // 120.
                        int count = colors.Length;
                        Color profileColor = Color.FromArgb(
                            (red >> 7) / count,
                            (green >> 2) / count,
                            (blue << 3) / count);
                        Pen pen = new Pen(profileColor, 2.0F);
                        Brush brush = new SolidBrush(profileColor);
                        // Dots mode draws an outlined square and circle 68 pixels across next to
                        // filled ones 34 across. Bars at the right and left edges span those
                        // heights, beside the maximum label on the right and the minimum label on
                        // the left.
                        if (_detectionMode == TrackerMode.Dots)
                        {
                            // max size measurement
                            _DrawMeasure(profileGraphics, 175, 0, 68, 9, 5);

                            // min size measurement
                            _DrawMeasure(profileGraphics, 6, 17, 34, 5, 9);

                            profileGraphics.DrawRectangle(pen, 20.5F, 0.5F, 68, 68);
                            profileGraphics.FillRectangle(brush, 37.5F, 17.5F, 34, 34);
                            profileGraphics.DrawEllipse(pen, 94.5F, 0.5F, 68, 68);
                            profileGraphics.FillEllipse(brush, 111.5F, 17.5F, 34, 34);
                        }
                        else if (_detectionMode == TrackerMode.Line)
                        {
                            // max length measurement
                            _DrawMeasure(profileGraphics, 175, 0, 68, 9, 5);

                            // min length measurement
                            _DrawMeasure(profileGraphics, 6, 17, 34, 5, 9);

                            // Line mode uses one wide outline with a filled inner bar, along with
                            // the same two measurement bars.
                            profileGraphics.DrawRectangle(pen, 20.5F, 0.5F, 142, 68);
                            profileGraphics.FillRectangle(brush, 37.5F, 17.5F, 108, 34);
                        }
                        pen.Dispose();
                        brush.Dispose();
                    }
                }
                // The image it replaces is disposed, or every redraw would hold one more bitmap.
                Image previousImage = profilePicture.Image;
                profilePicture.Image = profileImage;
                if (previousImage != null)
                    previousImage.Dispose();
            }
        }

        // Draw a vertical measurement bar with end ticks and arrowheads at both ends
        private void _DrawMeasure(Graphics g, int x, int y, int height, int leftExt, int rightExt)
        {
            int arrowSize = 5;
            // Moves the bar down one pixel. For the maximum bar (y 0, height 68), the ticks land
            // at rows 1 and 69, the last row of the 70-high bitmap.
            y++;
            g.DrawLine(SystemPens.ControlText, x - leftExt, y, x + rightExt, y);
            g.DrawLine(SystemPens.ControlText, x, y, x, y + height);
            g.DrawLine(SystemPens.ControlText, x - leftExt, y + height, x + rightExt, y + height);

            // Arrowheads are 5 pixels wide to each side and 5 tall. For the maximum bar, the tips
            // sit at 1.5 and 68.5 and the bases at 6.5 and 63.5.
            float arrowLeft = x - arrowSize;
            float arrowRight = x + arrowSize;
            float tipTop = y + 0.5F;
            float tipBottom = y + height - 0.5F;
            float baseTop = tipTop + arrowSize;
            float baseBottom = tipBottom - arrowSize;

            PointF[] topArrow = new PointF[]
            {
                new PointF(arrowLeft, baseTop),
                new PointF(x, tipTop),
                new PointF(arrowRight, baseTop)
            };
            g.FillPolygon(SystemBrushes.ControlText, topArrow);

            PointF[] bottomArrow = new PointF[]
            {
                new PointF(arrowLeft, baseBottom),
                new PointF(x, tipBottom),
                new PointF(arrowRight, baseBottom)
            };
            g.FillPolygon(SystemBrushes.ControlText, bottomArrow);
        }

        // State of the profiling control.
        private enum ProfilingState
        {
            /// <summary>
            /// Transitions: NoProfile goes to ProfillingNeedClick via the button,
            /// ProfilingNeedClick goes to ProfilingNeedRange on a frame with detections,
            /// ProfilingNeedRange goes to Profiled via Finish, and Profiled goes back to NoProfile
            /// via Clear.
            /// </summary>
            Profiled, ///< the range is already configured
            NoProfile, ///< the range is not configured
            ProfilingNeedClick, ///< we're supposed to be waiting for the user to click to start configuring
            ProfilingNeedRange, ///< the user has started subconfiguration, but hasn't finished it
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer container for components. It stays null here, so Dispose only disposes it when
        /// it has been created.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Panel videoPanel;
        private Button clearProfileButton;
        private ComboBox cameraList;
        private SplitContainer splitContainer1;
        private CheckBox evalCheckBox;
        private CheckBox netCheckBox;
        private CheckBox centersCheckBox;
        private Label statusLabel;
        private Button propertiesButton;
        private Panel propertyPageHostPanel;
        private GroupBox groupBox2;
        private Label detectionsLabel;
        private Button cancelButton;
        private Button okButton;
        private GroupBox groupBox3;
        private GroupBox groupBox4;
        private Label profilingLabel;
        private Label instructionLabel;
        private Label previewStatusLabel;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox profilePicture;
        private Label minSizeLabel;
        private Label maxSizeLabel;

        /// <summary>
        /// Disposes the designer components, then lets Form dispose the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree and wires every event handler used above. The constructor then
        /// replaces the placeholder captions with string-table texts.
        /// </summary>
        private void InitializeComponent()
        {
            this.videoPanel = new Panel();
            this.previewStatusLabel = new Label();
            this.clearProfileButton = new Button();
            this.cameraList = new ComboBox();
            this.splitContainer1 = new SplitContainer();
            this.groupBox3 = new GroupBox();
            this.propertiesButton = new Button();
            this.groupBox2 = new GroupBox();
            this.instructionLabel = new Label();
            this.profilingLabel = new Label();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.minSizeLabel = new Label();
            this.maxSizeLabel = new Label();
            this.propertyPageHostPanel = new Panel();
            this.groupBox4 = new GroupBox();
            this.evalCheckBox = new CheckBox();
            this.netCheckBox = new CheckBox();
            this.detectionsLabel = new Label();
            this.centersCheckBox = new CheckBox();
            this.statusLabel = new Label();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.profilePicture = new PictureBox();
            this.videoPanel.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.profilePicture)).BeginInit();
            this.SuspendLayout();
            //
            // videoPanel
            //
            this.videoPanel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.videoPanel.BackColor = Color.Black;
            this.videoPanel.BorderStyle = BorderStyle.Fixed3D;
            this.videoPanel.Controls.Add(this.previewStatusLabel);
            this.videoPanel.Cursor = Cursors.Cross;
            this.videoPanel.Location = new Point(6, 19);
            this.videoPanel.Name = "videoPanel";
            this.videoPanel.Size = new Size(348, 337);
            this.videoPanel.TabIndex = 0;
            this.videoPanel.Resize += new EventHandler(this.videoPanel_Resize);
            //
            // previewStatusLabel
            //
            this.previewStatusLabel.Dock = DockStyle.Top;
            this.previewStatusLabel.ForeColor = SystemColors.Window;
            this.previewStatusLabel.Location = new Point(0, 0);
            this.previewStatusLabel.Name = "previewStatusLabel";
            this.previewStatusLabel.Size = new Size(344, 13);
            this.previewStatusLabel.TabIndex = 0;
            this.previewStatusLabel.Text = "Select a camera to begin";
            this.previewStatusLabel.TextAlign = ContentAlignment.TopCenter;
            //
            // clearProfileButton
            //
            this.clearProfileButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.clearProfileButton.AutoSize = true;
            this.clearProfileButton.Location = new Point(148, 233);
            this.clearProfileButton.Name = "clearProfileButton";
            this.clearProfileButton.Size = new Size(111, 23);
            this.clearProfileButton.TabIndex = 1;
            this.clearProfileButton.Text = "Clear Profile";
            this.clearProfileButton.UseVisualStyleBackColor = true;
            this.clearProfileButton.Click += new EventHandler(this.clearProfileButton_Click);
            //
            // cameraList
            //
            this.cameraList.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.cameraList.DisplayMember = "Key";
            this.cameraList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cameraList.FormattingEnabled = true;
            this.cameraList.Location = new Point(6, 19);
            this.cameraList.Name = "cameraList";
            this.cameraList.Size = new Size(253, 21);
            this.cameraList.TabIndex = 2;
            this.cameraList.ValueMember = "Value";
            this.cameraList.SelectedValueChanged += new EventHandler(this.cameraList_SelectedValueChanged);
            //
            // splitContainer1
            //
            this.splitContainer1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            //
            // splitContainer1.Panel1
            //
            this.splitContainer1.Panel1.Controls.Add(this.groupBox3);
            this.splitContainer1.Panel1.Controls.Add(this.groupBox2);
            this.splitContainer1.Panel1.Controls.Add(this.propertyPageHostPanel);
            //
            // splitContainer1.Panel2
            //
            this.splitContainer1.Panel2.Controls.Add(this.groupBox4);
            this.splitContainer1.Size = new Size(651, 467);
            this.splitContainer1.SplitterDistance = 281;
            this.splitContainer1.TabIndex = 4;
            //
            // groupBox3
            //
            this.groupBox3.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.cameraList);
            this.groupBox3.Controls.Add(this.propertiesButton);
            this.groupBox3.Location = new Point(12, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(265, 77);
            this.groupBox3.TabIndex = 12;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Camera";
            //
            // propertiesButton
            //
            this.propertiesButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.propertiesButton.Location = new Point(132, 46);
            this.propertiesButton.Name = "propertiesButton";
            this.propertiesButton.Size = new Size(127, 23);
            this.propertiesButton.TabIndex = 8;
            this.propertiesButton.Text = "Camera Properties...";
            this.propertiesButton.UseVisualStyleBackColor = true;
            this.propertiesButton.Click += new EventHandler(this.propertiesButton_Click);
            //
            // groupBox2
            //
            this.groupBox2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.instructionLabel);
            this.groupBox2.Controls.Add(this.profilingLabel);
            this.groupBox2.Controls.Add(this.clearProfileButton);
            this.groupBox2.Controls.Add(this.tableLayoutPanel1);
            this.groupBox2.Location = new Point(12, 95);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(265, 265);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Tracking Profile";
            //
            // instructionLabel
            //
            this.instructionLabel.Location = new Point(6, 140);
            this.instructionLabel.Name = "instructionLabel";
            this.instructionLabel.Size = new Size(253, 90);
            this.instructionLabel.TabIndex = 3;
            this.instructionLabel.Text = "label8";
            //
            // profilingLabel
            //
            this.profilingLabel.AutoSize = true;
            this.profilingLabel.ForeColor = Color.Blue;
            this.profilingLabel.Location = new Point(6, 117);
            this.profilingLabel.Name = "profilingLabel";
            this.profilingLabel.Size = new Size(83, 13);
            this.profilingLabel.TabIndex = 2;
            this.profilingLabel.Text = "Profile Complete";
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.Controls.Add(this.profilePicture, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.minSizeLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.maxSizeLabel, 2, 0);
            this.tableLayoutPanel1.Location = new Point(6, 14);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(250, 100);
            this.tableLayoutPanel1.TabIndex = 5;
            //
            // minSizeLabel
            //
            this.minSizeLabel.Anchor = AnchorStyles.Right;
            this.minSizeLabel.AutoSize = true;
            this.minSizeLabel.Location = new Point(10, 43);
            this.minSizeLabel.Margin = new Padding(0);
            this.minSizeLabel.Name = "minSizeLabel";
            this.minSizeLabel.Size = new Size(25, 13);
            this.minSizeLabel.TabIndex = 5;
            this.minSizeLabel.Text = "100";
            this.minSizeLabel.TextAlign = ContentAlignment.MiddleRight;
            //
            // maxSizeLabel
            //
            this.maxSizeLabel.Anchor = AnchorStyles.Left;
            this.maxSizeLabel.AutoSize = true;
            this.maxSizeLabel.Location = new Point(215, 43);
            this.maxSizeLabel.Margin = new Padding(0);
            this.maxSizeLabel.Name = "maxSizeLabel";
            this.maxSizeLabel.Size = new Size(25, 13);
            this.maxSizeLabel.TabIndex = 6;
            this.maxSizeLabel.Text = "110";
            this.maxSizeLabel.TextAlign = ContentAlignment.MiddleLeft;
            //
            // propertyPageHostPanel
            //
            this.propertyPageHostPanel.Location = new Point(3, 12);
            this.propertyPageHostPanel.Name = "propertyPageHostPanel";
            this.propertyPageHostPanel.Size = new Size(5, 5);
            this.propertyPageHostPanel.TabIndex = 9;
            //
            // groupBox4
            //
            this.groupBox4.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.evalCheckBox);
            this.groupBox4.Controls.Add(this.videoPanel);
            this.groupBox4.Controls.Add(this.netCheckBox);
            this.groupBox4.Controls.Add(this.detectionsLabel);
            this.groupBox4.Controls.Add(this.centersCheckBox);
            this.groupBox4.Controls.Add(this.statusLabel);
            this.groupBox4.Location = new Point(3, 12);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new Size(360, 447);
            this.groupBox4.TabIndex = 0;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Preview";
            //
            // evalCheckBox
            //
            this.evalCheckBox.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.evalCheckBox.AutoSize = true;
            this.evalCheckBox.Location = new Point(6, 419);
            this.evalCheckBox.Name = "evalCheckBox";
            this.evalCheckBox.Size = new Size(140, 17);
            this.evalCheckBox.TabIndex = 8;
            this.evalCheckBox.Text = "Show detection strategy";
            this.evalCheckBox.UseVisualStyleBackColor = true;
            this.evalCheckBox.CheckedChanged += new EventHandler(this.overlayCheckBoxes_CheckedChanged);
            //
            // netCheckBox
            //
            this.netCheckBox.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.netCheckBox.AutoSize = true;
            this.netCheckBox.Location = new Point(6, 396);
            this.netCheckBox.Name = "netCheckBox";
            this.netCheckBox.Size = new Size(143, 17);
            this.netCheckBox.TabIndex = 7;
            this.netCheckBox.Text = "Show ignored detections";
            this.netCheckBox.UseVisualStyleBackColor = true;
            this.netCheckBox.CheckedChanged += new EventHandler(this.overlayCheckBoxes_CheckedChanged);
            //
            // detectionsLabel
            //
            this.detectionsLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.detectionsLabel.BorderStyle = BorderStyle.FixedSingle;
            this.detectionsLabel.Location = new Point(167, 397);
            this.detectionsLabel.Name = "detectionsLabel";
            this.detectionsLabel.Size = new Size(184, 39);
            this.detectionsLabel.TabIndex = 1;
            //
            // centersCheckBox
            //
            this.centersCheckBox.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.centersCheckBox.AutoSize = true;
            this.centersCheckBox.Location = new Point(6, 373);
            this.centersCheckBox.Name = "centersCheckBox";
            this.centersCheckBox.Size = new Size(91, 17);
            this.centersCheckBox.TabIndex = 6;
            this.centersCheckBox.Text = "Show centers";
            this.centersCheckBox.UseVisualStyleBackColor = true;
            this.centersCheckBox.CheckedChanged += new EventHandler(this.overlayCheckBoxes_CheckedChanged);
            //
            // statusLabel
            //
            this.statusLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.statusLabel.BorderStyle = BorderStyle.FixedSingle;
            this.statusLabel.Location = new Point(167, 373);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(184, 17);
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "FPS";
            //
            // cancelButton
            //
            this.cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(564, 473);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // okButton
            //
            this.okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(483, 473);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 6;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            //
            // profilePicture
            //
            this.profilePicture.Anchor = AnchorStyles.None;
            this.profilePicture.Location = new Point(35, 15);
            this.profilePicture.Margin = new Padding(0);
            this.profilePicture.Name = "profilePicture";
            this.profilePicture.Size = new Size(180, 70);
            this.profilePicture.TabIndex = 4;
            this.profilePicture.TabStop = false;
            //
            // ConfigurationForm
            //
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(651, 506);
            this.ControlBox = false;
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.splitContainer1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PositionSense Configuration";
            this.Load += new EventHandler(this.ConfigurationForm_Load);
            this.FormClosed += new FormClosedEventHandler(this.ConfigurationForm_FormClosed);
            this.videoPanel.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.profilePicture)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
