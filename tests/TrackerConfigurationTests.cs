/*
 * Tests Tracker's configuration string. StillScene.Configuration builds one for a mode,
 * LoadConfiguration applies it and answers whether it could, and ClearProfile drops the colour
 * profile. Line mode carries the blue colour and Dots mode the red, which lets the second test
 * tell whether a rejected load left the earlier configuration in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    public class TrackerConfigurationTests
    {
        [Fact]
        public void SaveAndLoadKeepCameraAndProfile()
        {
            var loaded = new Tracker();

            Assert.True(loaded.LoadConfiguration(StillScene.Configuration(TrackerMode.Line)));

            Assert.True(loaded.IsFullyConfigured);
            Assert.Equal(TrackerMode.Line, loaded.DetectionMode);
            Assert.Equal(640, loaded.CameraId.FrameSize.Width);
            Assert.Equal("Test Camera", loaded.CameraId.DisplayName);
            Assert.Equal(new[] { StillScene.Blue }, loaded.Colors);
            Assert.Equal(0.18, loaded.MinDotDiameter);
            Assert.Equal(0.3, loaded.MaxDotDiameter);
        }

        [Fact]
        public void BadBase64OrADisallowedTypeAnswersFalseAndKeepsTheOldConfiguration()
        {
            var tracker = new Tracker();
            tracker.LoadConfiguration(StillScene.Configuration(TrackerMode.Dots));
            string disallowed;
            // Serializing a Uri with BinaryFormatter gives text that decodes as Base64 but holds a
            // type other than the configuration's. This is the second kind of input a load must
            // refuse, beside text that is not Base64 at all.
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, new Uri("http://localhost/"));
                disallowed = Convert.ToBase64String(stream.ToArray());
            }

            Assert.False(tracker.LoadConfiguration("not base64!"));
            Assert.False(tracker.LoadConfiguration(disallowed));

            Assert.True(tracker.IsFullyConfigured);
            // Red is the Dots colour loaded first, so neither failed call changed the profile.
            Assert.Equal(new[] { StillScene.Red }, tracker.Colors);
        }

        [Fact]
        public void AfterClearProfileTheTrackerIsNotFullyConfigured()
        {
            var tracker = new Tracker();
            tracker.LoadConfiguration(StillScene.Configuration(TrackerMode.Dots));

            tracker.ClearProfile();

            Assert.False(tracker.IsFullyConfigured);
            Assert.Empty(tracker.Colors);
        }
    }
}
