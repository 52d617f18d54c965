using System;

namespace PelriTix.PositionSense
{
  /// <summary>
  /// One camera of the RoM configuration: whether its test runs, and the camera's tracker
  /// configuration (Tracker.SaveConfiguration), null until it is configured.
  /// </summary>
  [Serializable]
  internal class AtCameraConfiguration
  {
    public bool Enabled;
    public string Configuration;
  }
}
