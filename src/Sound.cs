using System.Media;
using System.Threading.Tasks;

namespace PelriTix.PositionSense
{
    /// <summary>
    /// Plays the WAV sounds of the HT and RoM tests.
    /// </summary>
    internal static class Sound
    {
        /// <summary>
        /// Plays the file to its end on a worker thread; a null or empty name plays nothing.
        /// </summary>
        public static Task Play(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return Task.CompletedTask;
            return Task.Run(() =>
            {
                using (SoundPlayer player = new SoundPlayer(filename))
                {
                    player.PlaySync();
                }
            });
        }
    }
}
