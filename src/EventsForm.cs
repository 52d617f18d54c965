/*
 * Receives per-frame tracking reports from the DirectShow filter through the sink interface, turns
 * each into a LatestFrameReport and hands it to the Tracker on the thread that owns the form.
 * Report copies the frame number, the profile-changed flag and the detection points out of
 * unmanaged memory. Then, under a lock shared with ClearReport, it updates a 60-slot ring of
 * latencies and arrival times to compute the running average latency and frames per second. Report
 * and NotifyComplete both re-post through BeginInvoke when called from another thread. Mouse
 * presses on the form go to the Tracker as client coordinates.
 */
using System;
using System.Drawing;

using PelriTix.PositionSense.DirectShow;

namespace PelriTix.PositionSense
{
    public class EventsForm : System.Windows.Forms.Form, ITrackingFilterFrameReportSink
    {
        /// <summary>
        /// Number of frames the running averages cover; once the window is full, each new frame
        /// replaces the oldest.
        /// </summary>
        private const int HistoryLength = 60;

        private delegate void SendReportHandler(LatestFrameReport report);
        private SendReportHandler _sendReportDelegate;

        private Tracker _tracker;

        /// <summary>
        /// Arrival time of each frame in the window, indexed the same way as _latencyHistory.
        /// </summary>
        private DateTime[] _frameTimeHistory = new DateTime[HistoryLength];
        private uint[] _latencyHistory = new uint[HistoryLength];

        /// <summary>
        /// _next is the slot the next frame writes; _oldest is the slot of the oldest frame still
        /// in the window.
        /// </summary>
        private int _next;
        private int _oldest;

        /// <summary>
        /// _historyCount runs from 0 up to HistoryLength; _latencyAccumulator is the sum of the
        /// latencies now in the window, so the average needs no loop.
        /// </summary>
        private int _historyCount;
        private uint _latencyAccumulator;

        private System.ComponentModel.IContainer components;

        public EventsForm(Tracker tracker)
        {
            _sendReportDelegate = new SendReportHandler(this._SendLatestReport);

            _tracker = tracker;
            
            InitializeComponent();

            // Reading Handle creates the window handle now. Without a handle, InvokeRequired
            // reports false on other threads and BeginInvoke cannot post, so early reports would
            // reach the Tracker off the UI thread.
            IntPtr h = this.Handle;
        }

        #region ITrackingFilterFrameReportSink Members

        public void NotifyComplete()
        {
            if (this.InvokeRequired)
            {
                // Posts this same method to the UI thread and returns at once; that second call
                // takes the else branch.
                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(this.NotifyComplete));
            }
            else
            {
                _tracker.NotifyComplete();
            }
        }

        public int Report(ref DirectShow.TrackingFilterFrameReport report)
        {
            LatestFrameReport latestReport = new LatestFrameReport();

            latestReport.Frame = report.frame;
            latestReport.ProfileUpdated = ((report.flags & (int)FrameReportFlags.ProfileChanged) != 0);

            uint latencyUs = report.latencyMicroseconds;

            if (report.detectionCount > 0)
            {
                // Detections are packed as consecutive pairs of 32-bit integers, x then y, 8 bytes
                // per point; the detection at index 2 is read at offsets 16 and 20. With no
                // detections, Detections is not assigned.
                latestReport.Detections = new Point[report.detectionCount];

                int offset = 0;

                for (int i = 0; i < report.detectionCount; i++)
                {
                    latestReport.Detections[i] = new Point(
                        System.Runtime.InteropServices.Marshal.ReadInt32(report.detections, offset),
                        System.Runtime.InteropServices.Marshal.ReadInt32(report.detections, offset + 4));

                    offset += 8;
                }
            }

            // The lock keeps the ring indexes and sums consistent while ClearReport may run on
            // another thread.
            lock (this)
            {
                if (_historyCount == HistoryLength)
                {
                    // When the window is full, _next points at the oldest entry, which is about to
                    // be overwritten. Its latency therefore leaves the sum, and _oldest moves on
                    // to the next-oldest.
                    _latencyAccumulator -= _latencyHistory[_next];

                    _oldest++;
                    if (_oldest >= HistoryLength)
                    {
                        _oldest = 0;
                    }
                }
                else
                {
                    _historyCount++;
                }

                _latencyAccumulator += latencyUs;
                _latencyHistory[_next] = latencyUs;
                // Example: latencies of 1000, 2000 and 3000 µs over three frames sum to 6000,
                // giving 2000.
                latestReport.AverageLatency = (int)_latencyAccumulator / _historyCount;

                _frameTimeHistory[_next] = DateTime.Now;
                // Frames in the window divided by seconds from oldest to newest timestamp,
                // truncated; 60 frames over 2 s gives 30. A single frame spans no time and gives 0.
                double seconds = (_frameTimeHistory[_next] - _frameTimeHistory[_oldest]).TotalSeconds;
                latestReport.AverageFps = seconds > 0 ? (int)(_historyCount / seconds) : 0;

                ++_next;
                if (_next >= HistoryLength)
                {
                    _next = 0;
                }
            }

            // Called outside the lock; it posts to the UI thread when needed, so Report returns
            // without waiting for the Tracker.
            this._SendLatestReport(latestReport);

            return 0;
        }

        public void ClearReport()
        {
            // Only the counters are reset. Stale array slots are overwritten before they are read
            // again because _historyCount restarts at 0.
            lock (this)
            {
                _next = 0;
                _oldest = 0;

                _historyCount = 0;
                _latencyAccumulator = 0;
            }
        }

        #endregion

        /// <summary>
        /// Uses the delegate built in the constructor to hand the report to the UI thread; on that
        /// thread the Tracker receives it directly.
        /// </summary>
        private void _SendLatestReport(LatestFrameReport report)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(_sendReportDelegate, report);
            }
            else
            {
                _tracker.Report(report);
            }
        }

        private void EventsForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Coordinates are relative to this form's client area.
            _tracker.ReportMouseClick(e.X, e.Y);
        }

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
            this.SuspendLayout();
            // 
            // EventsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(108, 0);
            this.Name = "EventsForm";
            this.Text = "EventsForm";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.EventsForm_MouseDown);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
