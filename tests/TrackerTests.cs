/*
 * Runs Tracker end to end against the test camera inside a real modal form, because capture draws
 * its video into a window handle. Host owns the form and always closes the tracker and the form
 * afterwards. Place sets where the video window goes, Camera picks a camera entry by frame width,
 * and Record makes the short AVI that the preview and transcribe tests read back. Results are
 * checked through events, Tracker state and the raw bytes of the files written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelriTix.PositionSense.DirectShow;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    /// <summary>
    /// Tracker's jobs as the dialogs call them, in a host window of the tests' own.
    /// </summary>
    public class TrackerTests
    {
        static readonly string Temp = Path.GetTempPath();

        /// <summary>
        /// Runs the script with a shown host window holding a panel for the video.
        /// </summary>
        static void Host(Func<Tracker, Panel, Task> script, Tracker tracker = null)
        {
            tracker = tracker ?? new Tracker();
            using (var form = new Form { ClientSize = new Size(700, 520) })
            {
                var panel = new Panel { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                // The finally closes the tracker and then the form, so a script that throws still
                // ends ShowDialog and the test does not hang.
                Ui.Run(() => form.ShowDialog(), async dialog =>
                {
                    try
                    {
                        await script(tracker, panel);
                    }
                    finally
                    {
                        tracker.Close();
                        form.Close();
                    }
                });
            }
        }

        static void Place(Tracker tracker, int width, int height)
        {
            // Only right and bottom are set, so the video window sits at the origin with this
            // width and height, as the bounds checks expect.
            tracker.HostPosition = new Win32.RECT { right = width, bottom = height };
        }

        static ITrackerCameraId Camera(Tracker tracker, int width)
        {
            // Width limits of 0 and 0 still list the 320-wide entry that GetSystemCameraIds leaves
            // out. First throws if no entry has the asked width.
            return ((ITracker2)tracker).GetSystemCameraIds2(0, 0).First(c => c.FrameSize.Width == width);
        }

        /// <summary>
        /// Records about a second of the test camera into an uncompressed AVI.
        /// </summary>
        static async Task<string> Record(Tracker tracker, Panel panel)
        {
            string file = Path.Combine(Temp, Guid.NewGuid().ToString("N") + ".avi");
            tracker.Capture(panel.Handle);
            tracker.StartSave(file);
            // The wait is counted from the frame number at the start, so it lasts about a second
            // at the test camera's 30 frames per second.
            long start = tracker.ReportFrameNumber;
            await Ui.Until(() => tracker.ReportFrameNumber >= start + 30, "30 frames");
            tracker.Close();
            return file;
        }

        /// <summary>
        /// AVI chunk and codec tags are stored as four ASCII bytes, read here from the given
        /// offset.
        /// </summary>
        static string FourCC(byte[] avi, int offset)
        {
            return Encoding.ASCII.GetString(avi, offset, 4);
        }

        [Fact]
        public void CameraIdsListTheTestCameraSizesWithinTheWidthLimits()
        {
            var tracker = new Tracker();

            ITrackerCameraId[] wide = tracker.GetSystemCameraIds();
            ITrackerCameraId[] narrow = ((ITracker2)tracker).GetSystemCameraIds2(300, 640);

            // The plain call lists 640 and 800. Limits of 300 and 640 drop 800 and add 320, so a
            // width equal to the upper limit is kept.
            Assert.Equal(new[] { 640, 800 }, wide.Select(c => c.FrameSize.Width).OrderBy(w => w));
            Assert.Equal(new[] { 320, 640 }, narrow.Select(c => c.FrameSize.Width).OrderBy(w => w));
            Assert.All(wide, c => Assert.Equal(30, c.FrameRate));
            Assert.All(wide, c => Assert.Equal("Test Camera", c.DisplayName));
        }

        [Fact]
        public void CaptureShowsLiveFramesAndReportsClicksInFramePixels()
        {
            Host(async (tracker, panel) =>
            {
                var frames = new List<long>();
                var clicks = new List<Point>();
                tracker.FrameComplete += (s, e) => frames.Add(tracker.ReportFrameNumber);
                tracker.MouseClick += (x, y) => clicks.Add(new Point(x, y));
                tracker.CameraId = Camera(tracker, 320);
                Place(tracker, 640, 480);

                tracker.Capture(panel.Handle);
                await Ui.Until(() => frames.Count >= 10, "10 frames");
                // The video window is 640 wide for a 320-wide frame, a factor of two. A press at
                // 200,100 in the window is therefore reported as 100,50 in frame pixels.
                Ui.MouseDown(Ui.Video(panel), new Point(200, 100));

                Assert.True(tracker.IsRunning);
                Assert.Equal(TrackerState.Running, tracker.State);
                Assert.True(frames.Zip(frames.Skip(1), (a, b) => b > a).All(rising => rising));
                Assert.Equal(new Rectangle(0, 0, 640, 480), Ui.Video(panel).Bounds);
                Assert.Equal(new[] { new Point(100, 50) }, clicks);

                // The first delay lets frames already in flight arrive. The count taken then must
                // not grow over the second delay, which shows that Close stops delivery and
                // removes the video window.
                tracker.Close();
                await Task.Delay(300);
                int count = frames.Count;
                await Task.Delay(300);
                Assert.False(tracker.IsRunning);
                Assert.Null(Ui.Video(panel));
                Assert.Equal(count, frames.Count);
            });
        }

        [Fact]
        public void CameraPropertiesSetInTheDialogEndUpInTheSavedConfiguration()
        {
            Host(async (tracker, panel) =>
            {
                tracker.CameraId = Camera(tracker, 640);
                tracker.Capture(panel.Handle);
                // The answering task is started before ShowCameraProperties, so it is already
                // waiting for the property dialog that the call opens. It sets Zoom to 250 and
                // presses OK.
                Func<Task> answer = async () =>
                {
                    Form frame = await Ui.Dialog("PropertyFrame");
                    Ui.Find<NumericUpDown>(frame, "Zoom").Value = 250;
                    Ui.Click(frame, "okButton");
                };
                Task answered = answer();

                tracker.ShowCameraProperties(panel.Handle);
                await answered;

                // SaveConfiguration returns Base64 of a BinaryFormatter-serialized Tracker.Config,
                // which is read back directly here.
                var saved = (Tracker.Config)new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(tracker.SaveConfiguration())));
                // CameraSettings is a flat list in which each property id is followed by its
                // value, so the value is read at the index after Zoom's id.
                int zoom = saved.CameraSettings.IndexOf((int)CameraControlProperty.Zoom);
                Assert.Equal(250, saved.CameraSettings[zoom + 1]);
            });
        }

        [Fact]
        public void StartSaveRecordsUncompressedAndStartSave2BelowOneRecordsMjpg()
        {
            Host(async (tracker, panel) =>
            {
                tracker.CameraId = Camera(tracker, 320);
                string plain = await Record(tracker, panel);
                string mjpg = Path.Combine(Temp, Guid.NewGuid().ToString("N") + ".avi");
                tracker.Capture(panel.Handle);
                ((ITracker2)tracker).StartSave2(mjpg, 0.5);
                await Ui.Until(() => tracker.ReportFrameNumber >= 30, "30 frames");
                tracker.Close();

                byte[] a = File.ReadAllBytes(plain), b = File.ReadAllBytes(mjpg);
                // In the plain file the int at 188 is 0 where the other file has the MJPG tag. The
                // int at 192 equals 320*240*3 = 230400, one frame at three bytes a pixel.
                Assert.Equal("RIFF", FourCC(a, 0));
                Assert.Equal("AVI ", FourCC(a, 8));
                Assert.Equal(0, BitConverter.ToInt32(a, 188));
                Assert.Equal(320 * 240 * 3, BitConverter.ToInt32(a, 192));
                Assert.True(BitConverter.ToInt32(a, 48) >= 20);
                Assert.Equal("MJPG", FourCC(b, 188));
                // For about the same length of capture, the MJPG file must be under a quarter of
                // the uncompressed size.
                Assert.True(b.Length < a.Length / 4);
                File.Delete(plain);
                File.Delete(mjpg);
            });
        }

        [Fact]
        public void APreviewedFileSeeksRunsToAPositionAndPauses()
        {
            Host(async (tracker, panel) =>
            {
                tracker.CameraId = Camera(tracker, 320);
                string file = await Record(tracker, panel);
                bool complete = false;
                tracker.RunComplete += (s, e) => complete = true;

                long first, last;
                // Preview opens the file paused and reports its frame range, numbered from 1. The
                // last frame is checked loosely because Record waits for at least 30 frames rather
                // than exactly 30.
                tracker.PreviewFile(file, panel.Handle, out first, out last);
                Assert.Equal(1, first);
                Assert.True(last >= 20);
                Assert.Equal(TrackerState.Paused, tracker.State);

                // Position changes as soon as SeekFile returns, but the shown frame arrives later,
                // so the reported number is awaited.
                tracker.SeekFile(10);
                Assert.Equal(10, tracker.Position);
                await Ui.Until(() => tracker.ReportFrameNumber == 10, "frame 10 shown");

                // RunFile plays up to frame 20 and raises RunComplete there. PauseFile afterwards
                // leaves the position at 20.
                tracker.RunFile(20);
                Assert.Equal(TrackerState.Running, tracker.State);
                await Ui.Until(() => complete, "RunComplete");
                Assert.Equal(20, tracker.Position);
                await Ui.Until(() => tracker.ReportFrameNumber == 20, "frame 20 reported");

                tracker.PauseFile();
                Assert.Equal(TrackerState.Paused, tracker.State);
                Assert.Equal(20, tracker.Position);
                File.Delete(file);
            });
        }

        [Fact]
        public void TranscribeFileWritesTheSelectedFramesResizedAndALinePerFrame()
        {
            // The tracker is built and given the Dots configuration before Host, so the recording
            // uses that camera and profile. The same object is passed to Host, and the script's
            // own parameter is not used.
            using (new StillScene())
            {
                var tracker = new Tracker();
                tracker.LoadConfiguration(StillScene.Configuration(TrackerMode.Dots));
                Host(async (t, panel) =>
                {
                    string recording = await Record(tracker, panel);
                    string video = Path.Combine(Temp, Guid.NewGuid().ToString("N") + ".avi");
                    string output = Path.GetTempFileName();
                    bool complete = false;
                    tracker.RunComplete += (s, e) => complete = true;

                    // Frames 5 to 12 inclusive make eight frames, giving eight output lines and a
                    // last frame of 8 when previewed. A width of 160 gives 160 by 120 output, and
                    // 0.7, below one, gives MJPG.
                    tracker.TranscribeFile(recording, video, output, 160, 5, 12, 0.7);
                    await Ui.Until(() => complete, "RunComplete");
                    tracker.Close();

                    // The scene does not move, so every transcribed frame yields the same line.
                    Assert.Equal(Enumerable.Repeat("160,120,480,360", 8), File.ReadAllLines(output));
                    byte[] avi = File.ReadAllBytes(video);
                    Assert.Equal("MJPG", FourCC(avi, 188));
                    Assert.Equal(160, BitConverter.ToInt32(avi, 176));
                    Assert.Equal(120, BitConverter.ToInt32(avi, 180));
                    long first, last;
                    tracker.PreviewFile(video, panel.Handle, out first, out last);
                    Assert.Equal(8, last);
                    File.Delete(recording);
                    File.Delete(output);
                }, tracker);
            }
        }

        [Fact]
        public void GrabWritesTheFrameAsAJpegTurnedByTheCaptureAngle()
        {
            using (new StillScene())
            {
                Host(async (tracker, panel) =>
                {
                    tracker.CameraId = Camera(tracker, 640);
                    // These are the expected red-dot pixels for each angle. At 0 the photo stays
                    // 640 by 480, while 90 and -90 turn it to 480 by 640, so the same dot lands at
                    // different coordinates.
                    var expected = new Dictionary<int, Point> { { 0, new Point(160, 120) }, { 90, new Point(120, 479) }, { -90, new Point(359, 160) } };
                    foreach (var angle in expected)
                    {
                        string file = Path.Combine(Temp, Guid.NewGuid().ToString("N") + ".jpg");
                        ((ITracker2)tracker).CaptureForGrab(panel.Handle, angle.Key);
                        // The half-second wait gives the capture time to deliver a frame before
                        // Grab takes it.
                        await Task.Delay(500);
                        ((ITracker2)tracker).Grab(file);
                        tracker.Close();

                        using (var photo = new Bitmap(file))
                        {
                            Assert.Equal(angle.Key == 0 ? new Size(640, 480) : new Size(480, 640), photo.Size);
                            Color dot = photo.GetPixel(angle.Value.X, Math.Min(angle.Value.Y, photo.Height - 5));
                            Assert.True(dot.R > 150 && dot.G < 100, "red dot at " + angle.Value + " for " + angle.Key);
                        }
                        File.Delete(file);
                    }

                    // With the capture closed, Grab writes no file.
                    string afterClose = Path.Combine(Temp, Guid.NewGuid().ToString("N") + ".jpg");
                    ((ITracker2)tracker).Grab(afterClose);
                    Assert.False(File.Exists(afterClose));
                    // Capturing again after the grabs must still place the video window at the
                    // host position.
                    Place(tracker, 640, 480);
                    tracker.Capture(panel.Handle);
                    Assert.Equal(new Rectangle(0, 0, 640, 480), Ui.Video(panel).Bounds);
                });
            }
        }
    }
}
