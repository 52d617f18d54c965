/*
 * COM-exposed entry point that holds settings from the caller and shows a modal MForm over the
 * caller's native window. The settings reach the form through its App property, and Show returns
 * true only when the form closes with OK.
 */
using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("AAE39A14-9009-4C81-8CAB-77688C2EF64E")]
    public class MApp : IMApp
    {
        public string StringsFilename { get; set; }

        public string Configuration { get; set; }
        public string OutputFilename { get; set; }
        public string VideoFilename { get; set; }
        public int VideoWidth { get; set; }
        public double VideoQuality { get; set; }

        /// <summary>
        /// Width 160 and quality 0.8 apply until the caller sets other values.
        /// </summary>
        public MApp()
        {
            VideoWidth = 160;
            VideoQuality = 0.8;
        }

        public bool Show(IntPtr ownerWindow)
        {
            using (var form = new MForm(Strings.Load(StringsFilename)))
            {
                form.App = this;
                return System.Windows.Forms.DialogResult.OK == form.ShowDialog(new Win32Window(ownerWindow));
            }
        }
    }
}
