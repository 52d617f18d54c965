using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelriTix.PositionSense
{
    /// <summary>
    /// A track from Min to Max with a thumb above it for the current position (scrubthumb) and
    /// two below it for the selection (startthumb for SelectedMin, endthumb for SelectedMax).
    /// Dragging a thumb moves it; CurrentChanged is raised only when the user moves the current
    /// thumb, not when code sets Current.
    /// </summary>
    internal class MovieCropper : UserControl
    {
        private const int TrackMargin = 6;
        private const int TrackTop = 13;
        private const int TrackHeight = 5;

        private enum Thumb
        {
            None,
            Current,
            Start,
            End
        }

        private long _min;
        private long _max = 100;
        private long _current;
        private long _selectedMin;
        private long _selectedMax = 100;
        private Thumb _dragging = Thumb.None;

        public event EventHandler CurrentChanged;

        public MovieCropper()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        #region properties

        public long Min
        {
            get { return _min; }
            set
            {
                // A selection that started at the old minimum keeps starting at the minimum.
                if (_selectedMin == _min)
                    _selectedMin = value;
                _min = value;
                _Clamp();
            }
        }

        public long Max
        {
            get { return _max; }
            set
            {
                // A selection that ended at the old maximum keeps ending at the maximum.
                if (_selectedMax == _max)
                    _selectedMax = value;
                _max = value;
                _Clamp();
            }
        }

        public long Current
        {
            get { return _current; }
            set
            {
                _current = value;
                _Clamp();
            }
        }

        public long SelectedMin
        {
            get { return _selectedMin; }
            set
            {
                _selectedMin = value;
                _Clamp();
            }
        }

        public long SelectedMax
        {
            get { return _selectedMax; }
            set
            {
                _selectedMax = value;
                _Clamp();
            }
        }

        #endregion

        /// <summary>
        /// Keeps Min &lt;= SelectedMin &lt;= SelectedMax &lt;= Max and Current within Min..Max,
        /// once Min is not above Max.
        /// </summary>
        private void _Clamp()
        {
            if (_min <= _max)
            {
                _current = Math.Max(_min, Math.Min(_max, _current));
                _selectedMin = Math.Max(_min, Math.Min(_max, _selectedMin));
                _selectedMax = Math.Max(_selectedMin, Math.Min(_max, _selectedMax));
            }
            Invalidate();
        }

        private int _X(long value)
        {
            int width = Width - 2 * TrackMargin;
            if (_max <= _min)
                return TrackMargin;
            return TrackMargin + (int)((value - _min) * width / (_max - _min));
        }

        private long _Value(int x)
        {
            int width = Math.Max(1, Width - 2 * TrackMargin);
            long value = _min + (long)Math.Round((double)(x - TrackMargin) * (_max - _min) / width);
            return Math.Max(_min, Math.Min(_max, value));
        }

        #region painting

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle track = new Rectangle(TrackMargin, TrackTop, Width - 2 * TrackMargin, TrackHeight);
            g.FillRectangle(SystemBrushes.ControlDark, track);
            g.FillRectangle(Enabled ? SystemBrushes.Highlight : SystemBrushes.GrayText,
                _X(_selectedMin), TrackTop, Math.Max(1, _X(_selectedMax) - _X(_selectedMin)), TrackHeight);
            _DrawThumb(g, Properties.Resources.scrubthumb, _X(_current), TrackTop - 1, true);
            _DrawThumb(g, Properties.Resources.startthumb, _X(_selectedMin), TrackTop + TrackHeight + 1, false);
            _DrawThumb(g, Properties.Resources.endthumb, _X(_selectedMax), TrackTop + TrackHeight + 1, false);
        }

        /// <summary>
        /// Draws the thumb image centred on x, ending at y (above the track) or starting there.
        /// </summary>
        private static void _DrawThumb(Graphics g, Image image, int x, int y, bool above)
        {
            g.DrawImage(image, x - image.Width / 2, above ? y - image.Height : y, image.Width, image.Height);
        }

        #endregion

        #region mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            // Above the track's middle is the current thumb; below it, the nearer selection
            // thumb.
            if (e.Y < TrackTop + TrackHeight / 2)
                _dragging = Thumb.Current;
            else if (Math.Abs(e.X - _X(_selectedMin)) <= Math.Abs(e.X - _X(_selectedMax)) && e.X <= _X(_selectedMax))
                _dragging = Thumb.Start;
            else
                _dragging = Thumb.End;
            _Drag(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging != Thumb.None)
                _Drag(e.X);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = Thumb.None;
        }

        private void _Drag(int x)
        {
            long value = _Value(x);
            switch (_dragging)
            {
                case Thumb.Current:
                    if (value != _current)
                    {
                        Current = value;
                        if (CurrentChanged != null)
                            CurrentChanged(this, EventArgs.Empty);
                    }
                    break;
                case Thumb.Start:
                    SelectedMin = Math.Min(value, _selectedMax);
                    break;
                case Thumb.End:
                    SelectedMax = Math.Max(value, _selectedMin);
                    break;
            }
        }

        #endregion
    }
}
