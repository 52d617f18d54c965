/*
 * COM-exposed entry point that loads the text table named by StringsFilename and shows a modal
 * TakePhotosForm owned by the caller's window. The form receives this object through App, and Show
 * returns true only on OK.
 */
using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("ADC2D1AE-1F3C-4CA1-BAE7-537DBF73ADD1")]
    public class TakePhotosApp : ITakePhotosApp
    {
        public string StringsFilename { get; set; }
        public string OutputFolderName { get; set; }
        public int PhotosToTake { get; set; }

        public bool Show(IntPtr ownerWindow)
        {
            using (var form = new TakePhotosForm(Strings.Load(StringsFilename)))
            {
                form.App = this;
                return System.Windows.Forms.DialogResult.OK == form.ShowDialog(new Win32Window(ownerWindow));
            }
        }
    }
}
