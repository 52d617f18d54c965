/*
 * Exposes the tracking dialog to COM clients as a settings object. The client sets file names,
 * sound names, trial count and dot count, then calls Show, which opens HtForm with this object as
 * its App and with strings loaded from StringsFilename.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PelriTix.PositionSense
{
  [Guid("AAE39A13-9009-4c81-8CAB-77688C2EF64E")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  public class HtApp : IHtApp
  {
    #region IHtApp Members
    public string StringsFilename
    {
      get; set;
    }

    public string Configuration
    {
      get;
      set;
    }

    public string OutputFilename
    {
      get;
      set;
    }

    public int Trials
    {
      get;
      set;
    }

    public string InitialSound
    {
      get;
      set;
    }

    public string[] TrialSounds
    {
      get; private set;
    }

    /// <summary>
    /// Clones the array, so later edits by the caller to its own array don't change the stored
    /// list. A null argument stores an empty array.
    /// </summary>
    public void SetTrialSounds(ref string[] filenames)
    {
      if (filenames == null)
      {
        this.TrialSounds = new string[0];
      }
      else
      {
        this.TrialSounds = (string[])filenames.Clone();
      }
    }

    public string FinalSound
    {
      get;
      set;
    }

    public string CanceledSound
    {
      get;
      set;
    }

    public string TrialCompleteSound
    {
      get;
      set;
    }

    public string TrialFailedSound
    {
      get;
      set;
    }

    public int DotsToTrack
    {
      get;
      set;
    }
    #endregion

    /// <summary>
    /// Passing null to SetTrialSounds leaves TrialSounds as an empty array rather than null before
    /// any client call. DotsToTrack starts at 2.
    /// </summary>
    public HtApp()
    {
      string[] filenames = null;
      this.SetTrialSounds(ref filenames);
      this.DotsToTrack = 2;
    }

    public bool Show(IntPtr ownerWindow)
    {
      using (HtForm dlg = new HtForm(Strings.Load(this.StringsFilename)))
      {
        dlg.App = this;

        // Show returns true only when the dialog closes with OK, and any other result gives false.
        // The owner handle is wrapped so the dialog is modal to the client's window.
        return (DialogResult.OK == dlg.ShowDialog(new Win32Window(ownerWindow)));
      }
    }
  }
}
