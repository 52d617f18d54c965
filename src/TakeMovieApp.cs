/*
 * COM-exposed entry point that loads the text table named by StringsFilename and shows a modal
 * TakeMovieForm owned by the caller's window. It returns true only if the form closes with OK.
 */
using System;
using System.Runtime.InteropServices;

namespace PelriTix.PositionSense
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F2C90F14-C65F-460A-8E64-ECEDCE1610A5")]
    public class TakeMovieApp : ITakeMovieApp
    {
        public string StringsFilename { get; set; }
        public string OutputFilename { get; set; }

        public bool Show(IntPtr ownerWindow)
        {
            using (var form = new TakeMovieForm(Strings.Load(StringsFilename)))
            {
                form.App = this;
                return System.Windows.Forms.DialogResult.OK == form.ShowDialog(new Win32Window(ownerWindow));
            }
        }
    }
}
