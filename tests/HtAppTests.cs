/*
 * Runs HtApp against a StillScene; the app writes the tracked dot positions of each trial to a
 * text file. The tests check the lines written, the cancel path, and the exceptions raised for a
 * missing or invalid configuration. Started waits for the status text that appears once the camera
 * is running, and every script clicks Start only after it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    public class HtAppTests
    {
        static Task Started(Form dialog)
        {
            Label status = Ui.Find<Label>(dialog, "statusLabel");
            return Ui.Until(() => status.Text == "Press Start to begin...", "the camera");
        }

        [Fact]
        public void HtAppRecordsTheDotsOfEachTrial()
        {
            using (new StillScene())
            {
                // Two trials give the header line and then one line per trial, holding the x and y
                // of each dot in turn.
                var app = new HtApp { Configuration = StillScene.Configuration(TrackerMode.Dots), OutputFilename = Path.GetTempFileName(), Trials = 2 };

                bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
                {
                    await Started(dialog);
                    Ui.Click(dialog, "startButton");
                    Label status = Ui.Find<Label>(dialog, "statusLabel");
                    await Ui.Until(() => status.Text == "Test complete; press Close or Esc...", "the end of the test");
                    Ui.Click(dialog, "cancelButton");
                });

                Assert.True(ok);
                Assert.Equal(new[] { "640,480,30", "160,120,480,360", "160,120,480,360" }, File.ReadAllLines(app.OutputFilename));
                File.Delete(app.OutputFilename);
            }
        }

        [Fact]
        public void EscCancelsATrialThatWaitsForDotsAndTheDialogThenReturnsFalse()
        {
            using (new StillScene())
            {
                // DotsToTrack is 3 while the scene shows only two dots, so the trial keeps waiting
                // until it is cancelled.
                var app = new HtApp { Configuration = StillScene.Configuration(TrackerMode.Dots), OutputFilename = Path.GetTempFileName(), Trials = 1, DotsToTrack = 3 };

                bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
                {
                    await Started(dialog);
                    Ui.Click(dialog, "startButton");
                    await Task.Delay(500);
                    // Cancel during a trial stops the test but leaves the dialog open; a second
                    // Cancel closes it, and Show then returns false.
                    Ui.Click(dialog, "cancelButton");
                    Label status = Ui.Find<Label>(dialog, "statusLabel");
                    await Ui.Until(() => status.Text == "Test canceled; press Close or Esc...", "the cancel");
                    Assert.True(dialog.Visible);
                    Ui.Click(dialog, "cancelButton");
                });

                Assert.False(ok);
                // Only the header was written, because no trial finished.
                Assert.Equal(new[] { "640,480,30" }, File.ReadAllLines(app.OutputFilename));
                File.Delete(app.OutputFilename);
            }
        }

        [Fact]
        public void AMissingOrInvalidConfigurationRaisesItsApplicationException()
        {
            // Ui.Raised captures the exception that Show throws for a missing and for a non-base64
            // configuration; both messages come from Strings.Default.
            Exception missing = Ui.Raised(() => new HtApp().Show(IntPtr.Zero));
            Exception invalid = Ui.Raised(() => new HtApp { Configuration = "not base64!" }.Show(IntPtr.Zero));

            Assert.Equal(Strings.Default[StringId.ApplicationException_AppMustHaveConfig], missing.Message);
            Assert.Equal(Strings.Default[StringId.ApplicationException_TrackerConfigInvalid], invalid.Message);
        }
    }
}
