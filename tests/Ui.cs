using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PelriTix.PositionSense.Tests
{
    /// <summary>
    /// Drives the library's modal dialogs from inside their own message loop, as a user would.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Calls show, which opens a modal dialog, and runs the script on that dialog once it is
        /// shown; a failing script closes the dialogs and its exception is rethrown.
        /// </summary>
        public static T Run<T>(Func<T> show, Func<Form, Task> script)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ExceptionDispatchInfo failure = null;
            bool started = false;
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += async (s, e) =>
                {
                    Form dialog = Dialogs().FirstOrDefault();
                    if (started || dialog == null)
                        return;
                    started = true;
                    timer.Stop();
                    try
                    {
                        await script(dialog);
                    }
                    catch (Exception ex)
                    {
                        failure = ExceptionDispatchInfo.Capture(ex);
                        foreach (Form open in Dialogs().Reverse())
                        {
                            open.Enabled = true;
                            open.Close();
                        }
                    }
                };
                timer.Start();
                T result = show();
                if (failure != null)
                    failure.Throw();
                return result;
            }
        }

        static Form[] Dialogs()
        {
            return Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToArray();
        }

        /// <summary>
        /// The newest modal dialog once it has the given name.
        /// </summary>
        public static async Task<Form> Dialog(string name)
        {
            Form found = null;
            await Until(() => (found = Dialogs().LastOrDefault(f => f.Name == name)) != null, "dialog " + name);
            return found;
        }

        /// <summary>
        /// Answers the message box with that caption by its button.
        /// </summary>
        public static async Task Answer(string caption, string button)
        {
            Button answer = null;
            await Until(() => (answer = Dialogs().Where(f => f.Text == caption).SelectMany(f => f.Controls.OfType<Button>())
                .FirstOrDefault(b => b.Text.Replace("&", "") == button)) != null, "message box " + caption);
            answer.PerformClick();
        }

        /// <summary>
        /// The exception that the dialog raised on its thread while show ran; the dialog is then
        /// closed.
        /// </summary>
        public static Exception Raised(Func<bool> show)
        {
            Exception raised = null;
            ThreadExceptionEventHandler handler = (s, e) => raised = e.Exception;
            Application.ThreadException += handler;
            try
            {
                Run(show, async dialog =>
                {
                    await Until(() => raised != null, "an exception");
                    dialog.Enabled = true;
                    dialog.Close();
                });
            }
            finally
            {
                Application.ThreadException -= handler;
            }
            return raised;
        }

        public static async Task Until(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Waited in vain for " + what);
                await Task.Delay(50);
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return root.Controls.Find(name, true).OfType<T>().First();
        }

        public static void Click(Control root, string name)
        {
            Find<Button>(root, name).PerformClick();
        }

        /// <summary>
        /// The video window that the graph put into the host control.
        /// </summary>
        public static Control Video(Control host)
        {
            return host.Controls.Cast<Control>().FirstOrDefault(c => c.GetType().Name == "VideoSurface");
        }

        public static void MouseDown(Control control, Point at)
        {
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
        }
    }

    /// <summary>
    /// A still scene for the test camera: while it lives, POSITIONSENSE_CAMERA names a folder of
    /// 640x480 frames with red dots at Dots and a blue band from BandEnds[0] to BandEnds[1].
    /// </summary>
    class StillScene : IDisposable
    {
        public static readonly Point[] Dots = { new Point(160, 120), new Point(480, 360) };
        public static readonly Point[] BandEnds = { new Point(200, 300), new Point(330, 225) };
        public const short Red = (27 << 10) | (5 << 5) | 5;
        public const short Blue = (5 << 10) | (10 << 5) | 27;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "scene-" + Guid.NewGuid().ToString("N"));

        public StillScene(int dotRadius = 10, int frames = 2)
        {
            Directory.CreateDirectory(Folder);
            for (int i = 0; i < frames; i++)
            {
                using (var bmp = new Bitmap(640, 480, PixelFormat.Format24bppRgb))
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.FromArgb(128, 128, 128));
                    using (var pen = new Pen(Color.FromArgb(40, 80, 220), 8))
                        g.DrawLine(pen, BandEnds[0], BandEnds[1]);
                    foreach (Point d in Dots)
                        g.FillEllipse(new SolidBrush(Color.FromArgb(220, 40, 40)), d.X - dotRadius, d.Y - dotRadius, 2 * dotRadius + 1, 2 * dotRadius + 1);
                    bmp.Save(Path.Combine(Folder, string.Format("frame{0:D3}.png", i)), ImageFormat.Png);
                }
            }
            Environment.SetEnvironmentVariable("POSITIONSENSE_CAMERA", Folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("POSITIONSENSE_CAMERA", null);
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// A complete tracker configuration for the 640x480 test camera.
        /// </summary>
        public static string Configuration(TrackerMode mode)
        {
            var tracker = new Tracker();
            tracker.DetectionMode = mode;
            tracker.CameraId = tracker.GetSystemCameraIds().First(c => c.FrameSize.Width == 640);
            tracker.Colors = new[] { mode == TrackerMode.Dots ? Red : Blue };
            tracker.MaxDotDiameter = mode == TrackerMode.Dots ? 0.04 : 0.3;
            tracker.MinDotDiameter = mode == TrackerMode.Dots ? 0.025 : 0.18;
            return tracker.SaveConfiguration();
        }
    }
}
