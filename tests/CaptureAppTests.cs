/*
 * Drives the movie and photo capture dialogs the way a user would and then checks the files they
 * leave on disk and the value Show returns. Each test builds an app object and passes Ui.Run two
 * things: a lambda that shows the app, and an async script that acts on the open dialog. Once the
 * dialog has closed, the test reads the bool result. Every script first awaits Preview, so no
 * capture button is clicked until the video control inside videoPanel exists and is visible.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PelriTix.PositionSense.Tests
{
    public class CaptureAppTests
    {
        /// <summary>
        /// Completes once videoPanel holds a visible video control; each capture button is clicked
        /// only after this.
        /// </summary>
        static Task Preview(Form dialog)
        {
            Panel panel = Ui.Find<Panel>(dialog, "videoPanel");
            return Ui.Until(() => Ui.Video(panel) != null && Ui.Video(panel).Visible, "the preview");
        }

        [Fact]
        public void TakeMovieRecordsUntilStopAndReturnsTrue()
        {
            // A unique name that does not exist yet, unlike Path.GetTempFileName, which creates an
            // empty file.
            var app = new TakeMovieApp { OutputFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".avi") };

            bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
            {
                Assert.Equal("Take Movie", dialog.Text);
                await Preview(dialog);
                Ui.Click(dialog, "recordButton");
                // The first click starts recording and relabels the same button Stop; the second
                // click, a second later, ends the recording, after which Show returns true.
                Assert.Equal("Stop", Ui.Find<Button>(dialog, "recordButton").Text);
                await Task.Delay(1000);
                Ui.Click(dialog, "recordButton");
            });

            Assert.True(ok);
            byte[] avi = File.ReadAllBytes(app.OutputFilename);
            // In the RIFF file the form type sits at byte 8, and the AVI main header's total-frame
            // count sits at byte 48; about one second of recording should give 15 to 90 frames.
            Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
            Assert.InRange(BitConverter.ToInt32(avi, 48), 15, 90);
            File.Delete(app.OutputFilename);
        }

        [Fact]
        public void TakeMovieCancelReturnsFalse()
        {
            var app = new TakeMovieApp { OutputFilename = Path.GetTempFileName() };

            bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
            {
                await Preview(dialog);
                Ui.Click(dialog, "cancelButton");
            });

            Assert.False(ok);
        }

        [Fact]
        public void TakePhotosCountsUpTurnsAndClosesWithOkAfterTheLastPhoto()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var app = new TakePhotosApp { OutputFolderName = folder, PhotosToTake = 2 };

            bool ok = Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
            {
                // PhotoCountLabel shows the number of the next photo over the total: 1/2 before
                // any shot and 2/2 after the first.
                Label count = Ui.Find<Label>(dialog, "PhotoCountLabel");
                Assert.True(Ui.Find<ComboBox>(dialog, "cameraList").Items.Count == 3);
                await Preview(dialog);
                Assert.Equal("1/2", count.Text);
                await Task.Delay(300);
                Ui.Click(dialog, "TakePictureButton");
                Assert.Equal("2/2", count.Text);

                // The answer is set up before the click that raises the Take Photos question;
                // answering No leaves the dialog open with one photo taken.
                Task answer = Ui.Answer("Take Photos", "No");
                Ui.Click(dialog, "cancelButton");
                await answer;
                Assert.True(dialog.Visible);

                // Rotating restarts the preview, so the preview is awaited again before the second
                // and last shot, which closes the dialog and makes Show return true.
                Ui.Click(dialog, "RotateLeftButton");
                await Preview(dialog);
                await Task.Delay(300);
                Ui.Click(dialog, "TakePictureButton");
            });

            Assert.True(ok);
            using (Image first = Image.FromFile(Path.Combine(folder, "img1.jpg")))
            using (Image second = Image.FromFile(Path.Combine(folder, "img2.jpg")))
            {
                // The first photo is landscape and the rotated second has its sides swapped, so a
                // W x H first photo gives an H x W second.
                Assert.True(first.Width > first.Height);
                Assert.Equal(new Size(first.Height, first.Width), second.Size);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TakePhotosIntoAFolderThatCannotBeWrittenRaisesAnIOExceptionNamingTheFile()
        {
            // The folder does not exist, so saving the first photo fails; the IOException comes
            // out of Ui.Run, and its message must carry the full target path ending in img1.jpg.
            var app = new TakePhotosApp { OutputFolderName = "/no/such/folder", PhotosToTake = 1 };

            IOException raised = Assert.Throws<IOException>(() => Ui.Run(() => app.Show(IntPtr.Zero), async dialog =>
            {
                await Preview(dialog);
                Ui.Click(dialog, "TakePictureButton");
            }));

            Assert.Contains("/no/such/folder/img1.jpg", raised.Message);
        }
    }
}
