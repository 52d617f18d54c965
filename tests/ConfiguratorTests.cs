/*
 * Exercises the dialogs that build a tracker configuration string: the dot Configurator and the
 * LineConfigurator, both run against a StillScene. Profile replays the user's profiling steps on
 * an open ConfigurationForm, and the ROM tests share it. Each test reads what the dialog shows,
 * clicks OK or Cancel, and loads the resulting Configuration into a new Tracker. It then checks
 * the tracker's mode, its completeness and the colours it learned. The given-configuration test
 * opens no StillScene; it checks only what the dialog displays and that Cancel hands back the same
 * string.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    public class ConfiguratorTests
    {
        /// <summary>
        /// Profiles in an open ConfigurationForm as a user does: Begin Profiling, a click on the
        /// target in the preview, Finish Profiling.
        /// </summary>
        internal static async Task Profile(Form dialog, Point target)
        {
            Control panel = Ui.Find<Panel>(dialog, "videoPanel");
            await Ui.Until(() => Ui.Video(panel) != null && Ui.Video(panel).Visible, "the preview");
            Label instruction = Ui.Find<Label>(dialog, "instructionLabel");
            string noProfile = instruction.Text;
            Ui.Click(dialog, "clearProfileButton");
            Control video = Ui.Video(panel);
            // Targets are given in 640-wide frame pixels and scaled to the preview's width; with a
            // 320-pixel preview, (265, 262) becomes (133, 131) after rounding up.
            double scale = video.Width / 640.0;
            Ui.MouseDown(video, new Point((int)Math.Ceiling(target.X * scale), (int)Math.Ceiling(target.Y * scale)));
            // clearProfileButton serves as both Begin and Finish Profiling; the second click is
            // made only once its caption reads Finish Profiling.
            await Ui.Until(() => Ui.Find<Button>(dialog, "clearProfileButton").Text == "Finish Profiling", "the profiling targets");
            Ui.Click(dialog, "clearProfileButton");
            Assert.Equal("Profile Complete", Ui.Find<Label>(dialog, "profilingLabel").Text);
        }

        [Fact]
        public void ConfiguratorProfilesDotsAndReturnsTheConfigurationOnOk()
        {
            using (new StillScene())
            {
                var configurator = new Configurator();
                string detections = null;

                // The second Show argument is appended to the dialog title after a dash.
                bool ok = Ui.Run(() => configurator.Show(IntPtr.Zero, "Left knee"), async dialog =>
                {
                    Assert.Equal("PositionSense Configuration - Left knee", dialog.Text);
                    await Profile(dialog, StillScene.Dots[0]);
                    // The label starts with a parenthesis once points are detected and lists each
                    // dot as (x, y), here the still scene's two dots.
                    await Ui.Until(() => Ui.Find<Label>(dialog, "detectionsLabel").Text.StartsWith("("), "the detections");
                    detections = Ui.Find<Label>(dialog, "detectionsLabel").Text;
                    Ui.Click(dialog, "okButton");
                });

                Assert.True(ok);
                Assert.Equal("(160, 120)  (480, 360)", detections.Trim());
                var tracker = new Tracker();
                Assert.True(tracker.LoadConfiguration(configurator.Configuration));
                Assert.True(tracker.IsFullyConfigured);
                Assert.Equal(TrackerMode.Dots, tracker.DetectionMode);
                // Profiling from the first dot alone must have taught the tracker the red that the
                // saved configuration carries.
                Assert.Contains(StillScene.Red, tracker.Colors);
            }
        }

        [Fact]
        public void LineConfiguratorProfilesTheBandAndShowsItsAngle()
        {
            using (new StillScene())
            {
                var configurator = new LineConfigurator();
                string angle = null;
                Color profileColor = Color.Empty;

                bool ok = Ui.Run(() => configurator.Show(IntPtr.Zero), async dialog =>
                {
                    // (265, 262) lies on the still scene's band; RomTests uses the same point as
                    // BandMiddle.
                    await Profile(dialog, new Point(265, 262));
                    // Sampled from the profile picture drawn after profiling; a blue band must
                    // show there as mostly blue with little red.
                    profileColor = ((Bitmap)Ui.Find<PictureBox>(dialog, "profilePicture").Image).GetPixel(90, 35);
                    await Ui.Until(() => Ui.Find<Label>(dialog, "detectionsLabel").Text.Contains("°"), "the angle");
                    angle = Ui.Find<Label>(dialog, "detectionsLabel").Text;
                    Ui.Click(dialog, "okButton");
                });

                Assert.True(ok);
                // The label gives the band's angle in whole degrees followed by a degree sign; the
                // still band is expected near -30.
                Assert.InRange(int.Parse(angle.Trim().TrimEnd('°')), -31, -28);
                Assert.True(profileColor.B > 150 && profileColor.R < 100, "the blue band's profile is drawn " + profileColor);
                var tracker = new Tracker();
                tracker.LoadConfiguration(configurator.Configuration);
                Assert.Equal(TrackerMode.Line, tracker.DetectionMode);
                Assert.True(tracker.IsFullyConfigured);
            }
        }

        [Fact]
        public void AGivenConfigurationShowsAsCompleteAndCancelKeepsIt()
        {
            string given = StillScene.Configuration(TrackerMode.Dots);
            // Setting Configuration before Show makes the dialog open already profiled on the
            // saved camera.
            var configurator = new Configurator { Configuration = given };

            bool ok = Ui.Run(() => configurator.Show(IntPtr.Zero), async dialog =>
            {
                await Ui.Until(() => Ui.Video(Ui.Find<Panel>(dialog, "videoPanel")) != null, "the preview");
                Assert.Equal("Profile Complete", Ui.Find<Label>(dialog, "profilingLabel").Text);
                Assert.StartsWith("Test Camera, 640 x 480", Ui.Find<ComboBox>(dialog, "cameraList").Text);
                // Clearing changes only the dialog's state; Cancel afterwards must still hand back
                // the very same string instance.
                Ui.Click(dialog, "clearProfileButton");
                Assert.Equal("No Profile", Ui.Find<Label>(dialog, "profilingLabel").Text);
                Ui.Click(dialog, "cancelButton");
            });

            Assert.False(ok);
            Assert.Same(given, configurator.Configuration);
        }
    }
}
