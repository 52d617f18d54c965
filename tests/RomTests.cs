/*
 * Tests the range-of-motion pieces, starting with RomConfiguration. It packs three camera rows
 * (Rear, Side and Top) into one string, each row holding an enabled flag and a tracker
 * configuration. RomConfigurator is the dialog that edits those rows, and RomApp runs the angle
 * tests of the enabled rows. Rom builds such a string from six arguments, so each test can state
 * its rows in one call. The configurator test reuses ConfiguratorTests.Profile on the per-row
 * ConfigurationForm. The RomApp tests check the order and content of the lines written, the
 * messages shown when nothing is enabled or a row is incomplete, and how trial sounds are stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    public class RomTests
    {
        /// <summary>
        /// A point on StillScene's band, in 640 x 480 frame pixels, used as the profiling target.
        /// </summary>
        static readonly System.Drawing.Point BandMiddle = new System.Drawing.Point(265, 262);

        static string Rom(bool rear, string rearConfiguration, bool side, string sideConfiguration, bool top, string topConfiguration)
        {
            var config = new RomConfiguration();
            config.Rear.Enabled = rear;
            config.Rear.Configuration = rearConfiguration;
            config.Side.Enabled = side;
            config.Side.Configuration = sideConfiguration;
            config.Top.Enabled = top;
            config.Top.Configuration = topConfiguration;
            // Returns the string that RomConfiguration.Load reads back, as the round-trip test
            // checks.
            return RomConfiguration.Save(config);
        }

        [Fact]
        public void RomConfiguratorConfiguresARowAndKeepsOkFromClosingOnAnEnabledRowWithoutCamera()
        {
            using (new StillScene())
            {
                var configurator = new RomConfigurator();

                bool ok = Ui.Run(() => configurator.Show(IntPtr.Zero), async dialog =>
                {
                    Label rear = Ui.Find<Label>(dialog, "rearStatusLabel");
                    Assert.Equal("(Not configured)", rear.Text);
                    Func<Task> configure = async () =>
                    {
                        // Started before the click that opens the row's ConfigurationForm, so the
                        // form is found and driven while it is open.
                        Form form = await Ui.Dialog("ConfigurationForm");
                        Assert.Equal("PositionSense Configuration - Rear (Lateral Flexion)", form.Text);
                        await ConfiguratorTests.Profile(form, BandMiddle);
                        Ui.Click(form, "okButton");
                    };
                    Task configured = configure();
                    Ui.Click(dialog, "rearConfigureButton");
                    await configured;
                    // Once the row is configured, its status label shows the camera name instead
                    // of (Not configured).
                    Assert.Equal("Test Camera", rear.Text);

                    Ui.Find<CheckBox>(dialog, "rearEnableCheckBox").Checked = true;
                    Ui.Find<CheckBox>(dialog, "sideEnableCheckBox").Checked = true;
                    // An enabled Side row with no camera makes OK show Incomplete Configuration
                    // and keeps the dialog open.
                    Task answered = Ui.Answer("Incomplete Configuration", "OK");
                    Ui.Click(dialog, "okButton");
                    await answered;
                    Assert.True(dialog.Visible);

                    Ui.Find<CheckBox>(dialog, "sideEnableCheckBox").Checked = false;
                    Ui.Click(dialog, "okButton");
                });

                Assert.True(ok);
                RomConfiguration saved = RomConfiguration.Load(configurator.Configuration);
                Assert.True(saved.Rear.Enabled);
                Assert.False(saved.Side.Enabled);
                // A disabled row that was never configured is saved with a null configuration.
                Assert.Null(saved.Side.Configuration);
                var tracker = new Tracker();
                Assert.True(tracker.LoadConfiguration(saved.Rear.Configuration));
                Assert.Equal(TrackerMode.Line, tracker.DetectionMode);
                Assert.True(tracker.IsFullyConfigured);
            }
        }

        [Fact]
        public void AGivenRomConfigurationFillsTheRowsAndCancelKeepsIt()
        {
            string given = Rom(false, null, true, StillScene.Configuration(TrackerMode.Line), false, null);
            var configurator = new RomConfigurator { Configuration = given };

            bool ok = Ui.Run(() => configurator.Show(IntPtr.Zero), async dialog =>
            {
                // The rows are filled from the given string: only Side is enabled, and it shows
                // its camera's name.
                Assert.True(Ui.Find<CheckBox>(dialog, "sideEnableCheckBox").Checked);
                Assert.False(Ui.Find<CheckBox>(dialog, "rearEnableCheckBox").Checked);
                Assert.Equal("Test Camera", Ui.Find<Label>(dialog, "sideStatusLabel").Text);
                Ui.Click(dialog, "cancelButton");
            });

            Assert.False(ok);
            Assert.Same(given, configurator.Configuration);
        }

        [Fact]
        public void RomConfigurationLoadsWhatSaveWroteAndNullForEmptyMalformedOrDisallowedInput()
        {
            string disallowed;
            using (var stream = new MemoryStream())
            {
                // Serializes a Uri, a type that Load must reject; the string is valid base64, so
                // only the type check turns it away.
                new BinaryFormatter().Serialize(stream, new Uri("http://localhost/"));
                disallowed = Convert.ToBase64String(stream.ToArray());
            }

            RomConfiguration loaded = RomConfiguration.Load(Rom(true, "rear", false, null, true, "top"));

            Assert.True(loaded.Rear.Enabled);
            Assert.Equal("rear", loaded.Rear.Configuration);
            Assert.False(loaded.Side.Enabled);
            Assert.Equal("top", loaded.Top.Configuration);
            // Null, empty, malformed base64 and disallowed content all give null rather than an
            // exception.
            Assert.Null(RomConfiguration.Load(null));
            Assert.Null(RomConfiguration.Load(""));
            Assert.Null(RomConfiguration.Load("not base64!"));
            Assert.Null(RomConfiguration.Load(disallowed));
        }

        [Fact]
        public void RomAppRunsTheEnabledTestsInOrderAndWritesALinePerTestAndTrial()
        {
            using (new StillScene())
            {
                string line = StillScene.Configuration(TrackerMode.Line);
                // Rear and Top are enabled and Side is off, with one trial each, all on the same
                // band configuration.
                var app = new RomApp { Configuration = Rom(true, line, false, null, true, line), OutputFilename = Path.GetTempFileName(), Trials = 1 };

                bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
                {
                    Label status = Ui.Find<Label>(dialog, "statusLabel");
                    await Ui.Until(() => status.Text == "Press Start to begin...", "the camera");
                    Ui.Click(dialog, "startButton");
                    // The status changes at once on Start, before any trial has run.
                    Assert.Equal("Testing in progress; press Esc to cancel...", status.Text);
                    await Ui.Until(() => status.Text == "Test complete; press Close or Esc...", "the end of the test", 60);
                    Ui.Click(dialog, "cancelButton");
                });

                Assert.True(ok);
                string[] lines = File.ReadAllLines(app.OutputFilename);
                // Each line starts with the row name and the trial number, in Rear then Top order,
                // with Side skipped.
                Assert.Equal(new[] { "Rear,1", "Top,1" }, lines.Select(l => string.Join(",", l.Split(',').Take(2))));
                // The still band lies at -29.98 degrees, which rounds to -30 (not toward zero to -29).
                Assert.All(lines.SelectMany(l => l.Split(',').Skip(2)), angle => Assert.Equal("-30", angle));
                File.Delete(app.OutputFilename);
            }
        }

        [Fact]
        public void RomAppWithNoTestEnabledSaysSoAndReturnsFalse()
        {
            var app = new RomApp { Configuration = Rom(false, null, false, null, false, null) };

            // The message box appears on Show without any click, so the script only answers it.
            bool ok = Ui.Run(() => app.Show(IntPtr.Zero), dialog => Ui.Answer("Nothing To Do", "OK"));

            Assert.False(ok);
        }

        [Fact]
        public void RomAppRaisesTheApplicationExceptionNamingACameraThatIsNotComplete()
        {
            var tracker = new Tracker();
            tracker.LoadConfiguration(StillScene.Configuration(TrackerMode.Line));
            tracker.ClearProfile();
            var app = new RomApp { Configuration = Rom(false, null, true, tracker.SaveConfiguration(), false, null) };

            Exception raised = Ui.Raised(() => app.Show(IntPtr.Zero));

            Assert.IsType<ApplicationException>(raised);
            // The message names the row by its display name, Side (Flexion/Extension).
            Assert.Equal("The tracker configuration for 'Side (Flexion/Extension)' is not complete. Please complete the configuration and try again.", raised.Message);
        }

        [Fact]
        public void SetTrialSoundsTakesACopyOfNineNamesOrNineEmptySlotsForNull()
        {
            var app = new RomApp();
            string[] nine = Enumerable.Range(1, 9).Select(i => i + ".wav").ToArray();
            string[] none = null;
            string[] eight = new string[8];

            // The nine names are copied, so changing the caller's array afterwards leaves
            // TrialSounds as it was.
            app.SetTrialSounds(ref nine);
            nine[0] = "changed.wav";
            Assert.Equal("1.wav", app.TrialSounds[(int)RomSoundIndexes.RearInit]);
            Assert.Equal("9.wav", app.TrialSounds[(int)RomSoundIndexes.Top2]);

            // Eight entries are rejected with an ArgumentException, and the previous nine names
            // stay in place.
            Assert.Throws<ArgumentException>(() => app.SetTrialSounds(ref eight));
            Assert.Equal("9.wav", app.TrialSounds[8]);

            // Null resets TrialSounds to nine null entries.
            app.SetTrialSounds(ref none);
            Assert.Equal(new string[9], app.TrialSounds);
        }
    }
}
