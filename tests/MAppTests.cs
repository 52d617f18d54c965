/*
 * Covers MApp and the MovieCropper scrubber it uses. MApp records a clip while tracking, plays it
 * back so the user can pick a span of frames, and writes the dots and a cropped video of that
 * span. The main test clicks Start to record and again to stop. It then drives the scrubber to
 * seek and set the selection, plays the span, and clicks Start a third time to finish. The other
 * tests check the scrubber's clamping rules on their own, the confirmation asked on cancel after a
 * recording, and the exception for an incomplete configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    public class MAppTests
    {
        /// <summary>
        /// The scrubber's point for a frame on its current-position row.
        /// </summary>
        static System.Drawing.Point Above(MovieCropper scrubber, long frame)
        {
            // The track runs from x = 6 to Width - 6, and y = 2 is on the current-position row;
            // for Min 1, Max 101 and Width 112, frame 11 maps to 6 + 10 * 100 / 100 = 16.
            return new System.Drawing.Point(6 + (int)((frame - scrubber.Min) * (scrubber.Width - 12) / (scrubber.Max - scrubber.Min)), 2);
        }

        [Fact]
        public void MAppRecordsCropsAndTranscribesTheSelectedFrames()
        {
            using (new StillScene())
            {
                var app = new MApp
                {
                    Configuration = StillScene.Configuration(TrackerMode.Dots),
                    OutputFilename = Path.GetTempFileName(),
                    VideoFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".avi"),
                    VideoWidth = 160,
                };

                bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
                {
                    Label status = Ui.Find<Label>(dialog, "statusLabel");
                    var scrubber = Ui.Find<MovieCropper>(dialog, "scrubber");
                    await Ui.Until(() => status.Text == "Press Start to begin recording...", "the preview");
                    Ui.Click(dialog, "startButton");
                    await Task.Delay(1500);
                    Ui.Click(dialog, "startButton");
                    await Ui.Until(() => status.Text.StartsWith("Select the portion"), "playback");
                    // Recorded frames are numbered from 1, and the selection starts out covering
                    // the whole recording.
                    Assert.Equal(1, scrubber.Min);
                    Assert.InRange(scrubber.Max, 30, 150);
                    Assert.Equal(scrubber.Max, scrubber.SelectedMax);

                    // A press on the top row seeks, and the test waits until Current reads 10.
                    Ui.MouseDown(scrubber, Above(scrubber, 10));
                    await Ui.Until(() => scrubber.Current == 10, "the seek to frame 10");
                    scrubber.SelectedMin = 5;
                    scrubber.SelectedMax = 12;
                    // Playing the selected span 5 to 12 disables the scrubber until playback stops
                    // on the last selected frame.
                    Ui.Click(dialog, "play");
                    Assert.False(scrubber.Enabled);
                    await Ui.Until(() => scrubber.Enabled, "the end of playback");
                    Assert.Equal(12, scrubber.Current);

                    Ui.Click(dialog, "startButton");
                });

                Assert.True(ok);
                string[] lines = File.ReadAllLines(app.OutputFilename);
                // The header comes first, then one dots line per selected frame: 5 to 12 inclusive
                // is 8 frames.
                Assert.Equal("640,480,30", lines[0]);
                Assert.Equal(Enumerable.Repeat("160,120,480,360", 8), lines.Skip(1));
                byte[] avi = File.ReadAllBytes(app.VideoFilename);
                // The stream's BITMAPINFOHEADER holds the compression code at byte 188 and the
                // width at byte 176, and the main header holds the frame count at byte 48; these
                // must match VideoWidth and the 8 cropped frames.
                Assert.Equal("MJPG", Encoding.ASCII.GetString(avi, 188, 4));
                Assert.Equal(160, BitConverter.ToInt32(avi, 176));
                Assert.Equal(8, BitConverter.ToInt32(avi, 48));
                File.Delete(app.OutputFilename);
                File.Delete(app.VideoFilename);
            }
        }

        [Fact]
        public void MovieCropperKeepsTheSelectionInRangeAndRaisesCurrentChangedOnlyForTheUser()
        {
            // With Width 112 the track is 100 pixels wide, so from Min 1 to Max 101 each pixel is
            // one frame.
            var cropper = new MovieCropper { Width = 112, Min = 0, Max = 1000, SelectedMin = 0, SelectedMax = 1000 };
            int changes = 0;
            cropper.CurrentChanged += (s, e) => changes++;

            cropper.Min = 1;
            cropper.Max = 101;
            cropper.Current = 50;
            // Narrowing Min and Max pulls the selection in to 1..101, and setting Current in code
            // raises no CurrentChanged.
            Assert.Equal(new long[] { 1, 101, 0 }, new[] { cropper.SelectedMin, cropper.SelectedMax, (long)changes });

            // Presses at y = 25 set the selection ends, so 6 + 30 and 6 + 80 give 31 and 81; the
            // press at y = 2 seeks to 11 and is the only one that raises CurrentChanged.
            Ui.MouseDown(cropper, new System.Drawing.Point(6 + 30, 25));
            Ui.MouseDown(cropper, new System.Drawing.Point(6 + 80, 25));
            Ui.MouseDown(cropper, new System.Drawing.Point(6 + 10, 2));
            Assert.Equal(new long[] { 31, 81, 11, 1 }, new[] { cropper.SelectedMin, cropper.SelectedMax, cropper.Current, (long)changes });

            // Lowering Max to 60 drags SelectedMax down with it, and SelectedMin cannot be set
            // above SelectedMax.
            cropper.Max = 60;
            Assert.Equal(60, cropper.SelectedMax);
            cropper.SelectedMin = 90;
            Assert.Equal(60, cropper.SelectedMin);
        }

        [Fact]
        public void CancelAfterARecordingAsksFirst()
        {
            using (new StillScene())
            {
                var app = new MApp { Configuration = StillScene.Configuration(TrackerMode.Dots) };

                bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
                {
                    Label status = Ui.Find<Label>(dialog, "statusLabel");
                    await Ui.Until(() => status.Text == "Press Start to begin recording...", "the preview");
                    Ui.Click(dialog, "startButton");
                    await Task.Delay(300);
                    // After a recording, Cancel asks Confirm Cancel; No keeps the dialog open,
                    // while Yes closes it and makes Show return false.
                    Task answer = Ui.Answer("Confirm Cancel", "No");
                    Ui.Click(dialog, "cancelButton");
                    await answer;
                    Assert.True(dialog.Visible);
                    answer = Ui.Answer("Confirm Cancel", "Yes");
                    Ui.Click(dialog, "cancelButton");
                    await answer;
                });

                Assert.False(ok);
            }
        }

        [Fact]
        public void AnIncompleteConfigurationRaisesItsApplicationException()
        {
            var tracker = new Tracker();
            tracker.LoadConfiguration(StillScene.Configuration(TrackerMode.Dots));
            // Clearing the profile of an otherwise complete configuration leaves it incomplete,
            // which Show rejects with an ApplicationException.
            tracker.ClearProfile();
            var app = new MApp { Configuration = tracker.SaveConfiguration() };

            Exception raised = Ui.Raised(() => app.Show(IntPtr.Zero));

            Assert.IsType<ApplicationException>(raised);
            Assert.Equal(Strings.Default[StringId.ApplicationException_TrackerConfigIncomplete], raised.Message);
        }
    }
}
