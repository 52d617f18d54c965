/*
 * Holds two data types: a per-frame report with the frame number, detected points, average latency
 * and fps, and a profile-updated flag, plus a camera identity exposed to COM and serialized by
 * hand. The camera identity sets its fields once, either from the public constructor or from the
 * protected deserialization constructor, which reads the keys GetObjectData writes.
 */
using System.Runtime.InteropServices;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace PelriTix.PositionSense {
	class LatestFrameReport {
		public long Frame;
		/// <summary>
		/// Starts as an empty array rather than null, so it can be enumerated before any detections
		/// are assigned.
		/// </summary>
		public Point[] Detections = new Point[0];
		public int AverageLatency;
		public int AverageFps;
		public bool ProfileUpdated;
	}
	
	/// <summary>
	/// ClassInterfaceType.None exposes the class to COM only through ITrackerCameraId.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[Serializable]
    class TrackerCameraId : ITrackerCameraId, ISerializable {
        private string _displayName;
        private System.Drawing.Size _frameSize;
        private int _frameRate;
        private int _orientation;
        private string _moniker;

        public string DisplayName { get { return _displayName; } }
        public System.Drawing.Size FrameSize { get { return _frameSize; } }
        public int FrameRate { get { return _frameRate; } }
        public int Orientation { get { return _orientation; } }
        public string Moniker { get { return _moniker; } }

        /// <summary>
        /// Orientation comes before frameRate here, unlike the field order, so positional int
        /// arguments must follow this order.
        /// </summary>
        public TrackerCameraId(
            string displayName,
            System.Drawing.Size frameSize,
            int orientation,
            int frameRate,
            string moniker) {
            this._displayName = displayName;
            this._frameSize = frameSize;
            this._frameRate = frameRate;
            this._orientation = orientation;
            this._moniker = moniker;
        }

        /// <summary>
        /// Each key must match one written in GetObjectData, or the lookup throws
        /// SerializationException.
        /// </summary>
        protected TrackerCameraId(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) {
            this._displayName = info.GetString("displayName");
            this._frameSize = (System.Drawing.Size)info.GetValue("frameSize", typeof(System.Drawing.Size));
            this._frameRate = info.GetInt32("frameRate");
            this._orientation = info.GetInt32("orientation");
            this._moniker = info.GetString("moniker");
        }

        public void GetObjectData(
            SerializationInfo info,
            StreamingContext context) {
            info.AddValue("displayName", this._displayName);
            info.AddValue("frameSize", this._frameSize);
            info.AddValue("frameRate", this._frameRate);
            info.AddValue("orientation", this._orientation);
            info.AddValue("moniker", this._moniker);
        }
    }
}
