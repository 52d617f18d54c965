/*
 * Checks what the Tracker reports while capturing a StillScene: detected points in dot and line
 * mode, profiling from a clicked dot, the diameter limits, and the averages EventsForm keeps.
 * Track opens a bare Form as the capture window and starts the tracker on its handle once the form
 * is shown. It then waits for a few frames, runs the script, and closes the tracker and the form
 * whatever the script did. The EventsForm test needs no capture: it feeds frame reports by hand
 * and reads the averages back through the tracker.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelriTix.PositionSense.DirectShow;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    /// <summary>
    /// The tracking filters' work as Tracker reports it, on the still scene.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// Captures the still scene with the configuration and runs the script.
        /// </summary>
        static void Track(string configuration, Func<Tracker, Task> script)
        {
            using (new StillScene())
            using (var form = new Form())
            {
                var tracker = new Tracker();
                tracker.LoadConfiguration(configuration);
                Ui.Run(() => form.ShowDialog(), async dialog =>
                {
                    try
                    {
                        // Capture needs the form's handle, so it is started inside the script,
                        // which runs while the form is shown.
                        tracker.Capture(form.Handle);
                        // Several frames must have been reported before any script reads
                        // ReportDetections.
                        await Ui.Until(() => tracker.ReportFrameNumber > 3, "frames");
                        await script(tracker);
                    }
                    finally
                    {
                        // Closing the form ends ShowDialog, so Ui.Run returns even when an
                        // assertion in the script has thrown.
                        tracker.Close();
                        form.Close();
                    }
                });
            }
        }

        /// <summary>
        /// Each axis is compared separately, so the allowed area is a square reaching tolerance
        /// either way from expected, not a circle.
        /// </summary>
        static void Near(Point expected, Point actual, int tolerance)
        {
            Assert.True(Math.Abs(expected.X - actual.X) <= tolerance && Math.Abs(expected.Y - actual.Y) <= tolerance,
                string.Format("{0} is not near {1}", actual, expected));
        }

        [Fact]
        public void DotsModeReportsTheDotCentres()
        {
            Track(StillScene.Configuration(TrackerMode.Dots), async tracker =>
            {
                Assert.Equal(StillScene.Dots, tracker.ReportDetections);
            });
        }

        [Fact]
        public void LineModeReportsTheBandEnds()
        {
            Track(StillScene.Configuration(TrackerMode.Line), async tracker =>
            {
                Point[] ends = tracker.ReportDetections;
                Assert.Equal(2, ends.Length);
                // Ends are sorted by X, so the leftmost is matched with BandEnds[0] whatever order
                // the filter reports them in.
                Near(StillScene.BandEnds[0], ends.OrderBy(p => p.X).First(), 5);
                Near(StillScene.BandEnds[1], ends.OrderBy(p => p.X).Last(), 5);
            });
        }

        [Fact]
        public void ProfilingFromADotLearnsItsColoursAndSizeUntilClearProfile()
        {
            var tracker = new Tracker();
            // A tracker with only a 640-wide camera chosen and no profile, so nothing is detected
            // until ProfileFromPoint is called.
            tracker.CameraId = tracker.GetSystemCameraIds().First(c => c.FrameSize.Width == 640);
            Track(tracker.SaveConfiguration(), async t =>
            {
                Assert.Empty(t.ReportDetections);
                bool changed = false;
                // ReportProfileChanged is ORed in on every completed frame, so changed stays true
                // once any frame has reported a profile change.
                t.FrameComplete += (s, e) => changed |= t.ReportProfileChanged;

                t.ProfileFromPoint(StillScene.Dots[0].X, StillScene.Dots[0].Y);
                await Ui.Until(() => changed, "the profile-changed report");
                await Ui.Until(() => t.ReportDetections.Length == 2, "both dots");
                t.StopProfiling();

                Assert.Contains(StillScene.Red, t.Colors);
                Assert.DoesNotContain(StillScene.Blue, t.Colors);
                // MinDotDiameter is a fraction of the frame width; multiplied by 640 it must come
                // to the roughly 20-pixel dot, between 18 and 22.
                Assert.InRange(t.MinDotDiameter * 640, 18, 22);
                Assert.True(t.IsFullyConfigured);
                Assert.Equal(StillScene.Dots, t.ReportDetections);

                t.ClearProfile();
                long frame = t.ReportFrameNumber;
                // At least two more frame reports must arrive after ClearProfile before the
                // detections are checked.
                await Ui.Until(() => t.ReportFrameNumber > frame + 1, "a frame after ClearProfile");
                Assert.Empty(t.ReportDetections);
            });
        }

        [Fact]
        public void BlobsOutsideTheDiameterLimitsAreNotReported()
        {
            var tracker = new Tracker();
            tracker.LoadConfiguration(StillScene.Configuration(TrackerMode.Dots));
            // Limits of 0.1 to 0.2 of the frame width, which is 64 to 128 pixels at 640, leave out
            // the still scene's roughly 20-pixel dots.
            tracker.MaxDotDiameter = 0.2;
            tracker.MinDotDiameter = 0.1;
            Track(tracker.SaveConfiguration(), async t =>
            {
                Assert.Empty(t.ReportDetections);
            });
        }

        [Fact]
        public void EventsFormAveragesLatencyAndFrameRateOverTheLastSixtyReports()
        {
            var tracker = new Tracker();
            var events = new EventsForm(tracker);
            Action<uint> report = latency =>
            {
                // Each report carries the frame number after the tracker's latest one, and
                // EventsForm records it in ReportFrameNumber.
                var r = new TrackingFilterFrameReport { frame = tracker.ReportFrameNumber + 1, latencyMicroseconds = latency };
                events.Report(ref r);
            };

            report(1000);
            // A single report gives no interval to measure, so the frame rate is still 0.
            Assert.Equal(0, tracker.ReportAverageFps);
            Thread.Sleep(50);
            report(2000);
            Thread.Sleep(50);
            report(3000);
            Assert.Equal(2000, tracker.ReportAverageLatency);
            // Latencies of 1000, 2000 and 3000 average 2000; two gaps of about 50 ms give about 20
            // frames per second, checked loosely as 10 to 30.
            Assert.InRange(tracker.ReportAverageFps, 10, 30);
            Assert.Equal(3, tracker.ReportFrameNumber);

            for (int i = 0; i < 60; i++)
                report(5000);
            // After sixty more reports of 5000, the three earlier values have left the
            // sixty-report window, so the average is exactly 5000.
            Assert.Equal(5000, tracker.ReportAverageLatency);
        }
    }
}
