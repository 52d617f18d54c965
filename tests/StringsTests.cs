/*
 * Checks how Strings reads a text file of one string per line in StringId order, that Save and
 * Load round-trip, and that an absent or null path returns the shared Default object itself.
 */
using System.IO;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    public class StringsTests
    {
        [Fact]
        public void LoadTakesLineNForStringIdNAndFallsBackOnBlankOrMissingLines()
        {
            string file = Path.GetTempFileName();
            // Line one fills OK and line three fills Close. The blank second line makes Cancel
            // fall back to its default, and so does Start, which has no line at all.
            File.WriteAllLines(file, new[] { "D'accord", "", "Fermer" });

            Strings strings = Strings.Load(file);

            Assert.Equal("D'accord", strings[StringId.OK]);
            Assert.Equal("Cancel", strings[StringId.Cancel]);
            Assert.Equal("Fermer", strings[StringId.Close]);
            Assert.Equal("Start", strings[StringId.Start]);
            File.Delete(file);
        }

        [Fact]
        public void SaveWritesWhatLoadReadsBack()
        {
            string file = Path.GetTempFileName();
            Strings.Symbols.Save(file);

            Strings loaded = Strings.Load(file);

            Assert.Equal("TM_Record", loaded[StringId.TM_Record]);
            Assert.Equal("OK", loaded[StringId.OK]);
            File.Delete(file);
        }

        [Fact]
        public void AMissingFileGivesTheDefaults()
        {
            Assert.Same(Strings.Default, Strings.Load(Path.Combine(Path.GetTempPath(), "no-such-strings.txt")));
            Assert.Same(Strings.Default, Strings.Load(null));
            Assert.Equal("Take Movie", Strings.Default[StringId.TM_Title]);
        }
    }
}
