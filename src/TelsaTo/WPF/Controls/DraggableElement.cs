/*
 * Lets a content control be dragged around a parent Canvas with the left mouse button and keeps
 * its position in SettingsDatabase. A press records the grab point, movement beyond a small
 * threshold captures the mouse and moves the element, and the release keeps it in view and saves.
 * SavePosition stores coordinates in units of the current screen's resolution and records that
 * resolution as the base, and RestorePosition multiplies by window size over that base. Both paths
 * share the pressing, dragging and mouseCaptured flags, so a release only acts after a press seen
 * by the same path's checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Controls
{
    public class DraggableElement : ContentControl
    {
        /// <summary>
        /// Segment of the settings key. The Scope setter turns null back into this same default, so
        /// scope is never null.
        /// </summary>
        private string scope = StringTable.StringAt4();
        /// <summary>
        /// Press point relative to the element itself. Subtracting it from the parent-relative
        /// mouse position keeps the grabbed spot under the cursor.
        /// </summary>
        private Point dragStart;
        /// <summary>
        /// pressing means the button went down here, dragging means the threshold was crossed, and
        /// mouseCaptured tracks whether CaptureMouse was called and must be undone on release.
        /// </summary>
        private bool pressing = false;
        private bool dragging = false;
        private bool mouseCaptured = false;
        private bool enablePreviewDrag = false;
        /// <summary>
        /// NaN marks "not captured yet". The first restore without saved values fills these from
        /// the layout position and reuses them afterwards.
        /// </summary>
        private double defaultLeft = double.NaN;
        private double defaultTop = double.NaN;

        public string Scope
        {
            get { return scope; }
            set { scope = value ?? StringTable.StringAt4(); }
        }

        public bool EnablePreviewDrag
            { get { return enablePreviewDrag; } set { enablePreviewDrag = value; } }
        /// <summary>
        /// With a non-empty scope the key is a fixed prefix plus the scope, otherwise one fixed
        /// key. Elements sharing a scope therefore share one saved position.
        /// </summary>
        private string KeyPrefix { get { return (!string.IsNullOrEmpty(scope)) ? (StringTable.Text673() + scope) : StringTable.GetString1167(); } }

        public DraggableElement()
        {
            // The third argument (handledEventsToo) makes these run even when child content has
            // already marked the mouse event handled. They do nothing unless EnablePreviewDrag is
            // set.
            this.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandlePreviewDown), true);
            this.AddHandler(MouseMoveEvent, new MouseEventHandler(HandlePreviewMove), true);
            this.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(HandlePreviewUp), true);
        }

        private void HandlePreviewDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.EnablePreviewDrag) return;
            pressing = true;
            dragging = false;
            mouseCaptured = false;
            // Resetting dragging and mouseCaptured here means a new press never inherits the state
            // of a drag that ended without a release.
            dragStart = e.GetPosition(this);
        }

        private void HandlePreviewMove(object sender, MouseEventArgs e)
        {
            if (!this.EnablePreviewDrag || !pressing) return;

            Point pos = e.GetPosition(this);
            // A drag starts only after more than 3 units of movement on either axis. For example,
            // with dragStart (10,10), a move to (12,14) gives dy = 4 and starts it, while (12,12)
            // leaves a plain click.
            if (Math.Abs(pos.X - dragStart.X) > 3 || Math.Abs(pos.Y - dragStart.Y) > 3)
            {
                dragging = true;
                if (!mouseCaptured)
                {
                    mouseCaptured = true;
                    // Capture keeps move and up events arriving when the cursor leaves the element
                    // during a fast drag; the flag keeps CaptureMouse from being called again on
                    // every move.
                    this.CaptureMouse();
                }
            }

            // Position is computed against the parent, but Canvas.Left/Top only take effect when
            // that parent is a Canvas.
            if (dragging && this.Parent is UIElement parent)
            {
                Point currentPos = e.GetPosition(parent);
                this.SetValue(Canvas.LeftProperty, currentPos.X - dragStart.X);
                this.SetValue(Canvas.TopProperty, currentPos.Y - dragStart.Y);
            }
        }

        private void HandlePreviewUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.EnablePreviewDrag || !pressing) return;
            pressing = false;
            if (mouseCaptured)
            {
                mouseCaptured = false;
                this.ReleaseMouseCapture();
            }
            if (dragging)
            {
                // Bringing the element back into view comes before the save, so the stored
                // position is the corrected one.
                ViewportGuard.CenterIfOutOfView(this);
                SavePosition();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            pressing = true;
            dragging = false;
            mouseCaptured = false;
            dragStart = e.GetPosition(this);
            // Marking the press handled stops it bubbling to ancestors, which could otherwise
            // start their own drag or selection.
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!pressing) return;

            Point pos = e.GetPosition(this);
            if (Math.Abs(pos.X - dragStart.X) > 3 || Math.Abs(pos.Y - dragStart.Y) > 3)
            {
                dragging = true;
                if (!mouseCaptured)
                {
                    mouseCaptured = true;
                    this.CaptureMouse();
                }
            }

            if (dragging && this.Parent is UIElement parent)
            {
                Point currentPos = e.GetPosition(parent);
                this.SetValue(Canvas.LeftProperty, currentPos.X - dragStart.X);
                this.SetValue(Canvas.TopProperty, currentPos.Y - dragStart.Y);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (pressing)
            {
                pressing = false;
                if (mouseCaptured)
                {
                    mouseCaptured = false;
                    this.ReleaseMouseCapture();
                }
                if (dragging)
                {
                    ViewportGuard.CenterIfOutOfView(this);
                    // Same release path as HandlePreviewUp: recentre if needed, then persist.
                    SavePosition();
                }
            }
        }

        /// <summary>
        /// Ratio of the window's width to the base width saved by SavePosition. Before layout
        /// ActualWidth is 0, so the declared Width is used. An unparseable or non-positive stored
        /// base falls back to 1920.
        /// </summary>
        private double GetScaleX()
        {
            Window window = Window.GetWindow(this);
            // Not yet in a window: no scaling.
            if (window == null) return 1.000;
            double actualWidth = window.ActualWidth > 0.000 ? window.ActualWidth : window.Width;
            string nativeWidthStr = SettingsDatabase.Instance.GetSetting(StringTable.LookupString829(), StringTable.LookupString830());
            double nativeWidth;
            if (!double.TryParse(nativeWidthStr, out nativeWidth) || nativeWidth <= 0.000) nativeWidth = 1920.000;
            if (actualWidth <= 0.000 || nativeWidth <= 0.000) return 1.000;
            return actualWidth / nativeWidth;
        }

        private double GetScaleY()
        {
            Window window = Window.GetWindow(this);
            if (window == null) return 1.000;
            double actualHeight = window.ActualHeight > 0.000 ? window.ActualHeight : window.Height;
            string nativeHeightStr = SettingsDatabase.Instance.GetSetting(StringTable.Text671(), StringTable.Text672());
            double nativeHeight;
            if (!double.TryParse(nativeHeightStr, out nativeHeight) || nativeHeight <= 0.000) nativeHeight = 1080.000;
            if (actualHeight <= 0.000 || nativeHeight <= 0.000) return 1.000;
            // Same as GetScaleX, with a fallback base of 1080.
            return actualHeight / nativeHeight;
        }

        /// <summary>
        /// Finds the WinForms screen holding the window through its HWND. Any exception gives null,
        /// and callers then fall back to the primary screen size.
        /// </summary>
        private System.Windows.Forms.Screen GetCurrentScreen()
        {
            try
            {
                Window w = Window.GetWindow(this);
                if (w == null) return null;
                var hwnd = new WindowInteropHelper(w).Handle;
                return System.Windows.Forms.Screen.FromHandle(hwnd);
            }
            catch { return null; }
        }

        /// <summary>
        /// Converts the Canvas position from window units to screen units before storing it. For
        /// example, a 960-wide window on a 1920-wide screen with Left 100 stores 200 and a base
        /// width of 1920; a later restore in that window multiplies by 960/1920 and gets 100 back.
        /// </summary>
        public void SavePosition()
        {
            SettingsDatabase setting = SettingsDatabase.Instance;
            double currentX = (this.Parent is Canvas) ? Canvas.GetLeft(this) : 0.000;
            double currentY = (this.Parent is Canvas) ? Canvas.GetTop(this) : 0.000;
            Window w = Window.GetWindow(this);
            double actualW = ((w != null && w.ActualWidth > 0.000) ? w.ActualWidth : (w != null ? w.Width : 0.000));
            double actualH = ((w != null && w.ActualHeight > 0.000) ? w.ActualHeight : (w != null ? w.Height : 0.000));
            System.Windows.Forms.Screen s = GetCurrentScreen();
            double targetW = (s != null) ? s.Bounds.Width : System.Windows.SystemParameters.PrimaryScreenWidth;
            double targetH = (s != null) ? s.Bounds.Height : System.Windows.SystemParameters.PrimaryScreenHeight;
            // Rescaling and rewriting the base resolution happen only when all four sizes are
            // positive. Otherwise the raw Canvas coordinates are stored and the previous base
            // stays.
            bool writeNativeRes = actualW > 0.000 && actualH > 0.000 && targetW > 0.000 && targetH > 0.000;
            if (writeNativeRes)
            {
                currentX = currentX * targetW / actualW;
                currentY = currentY * targetH / actualH;
                setting.SetSetting(StringTable.LookupString829(), targetW.ToString(StringTable.StringAt25()));
                setting.SetSetting(StringTable.Text671(), targetH.ToString(StringTable.StringAt25()));
            }
            setting.SetSetting(KeyPrefix + StringTable.Text674(), currentX.ToString());
            setting.SetSetting(KeyPrefix + StringTable.Text675(), currentY.ToString());
        }

        public void RestorePosition()
        {
            SettingsDatabase setting = SettingsDatabase.Instance;
            string xStr = setting.GetSetting(KeyPrefix + StringTable.Text674(), StringTable.StringAt4());
            string yStr = setting.GetSetting(KeyPrefix + StringTable.Text675(), StringTable.StringAt4());
            double x, y;
            // A missing or unparseable value for either axis discards both and falls back to the
            // layout default.
            if (!double.TryParse(xStr, out x) || !double.TryParse(yStr, out y))
            {
                if (double.IsNaN(defaultLeft))
                {
                    defaultLeft = (this.Parent is Canvas) ? Canvas.GetLeft(this) : 0.000;
                    defaultTop = (this.Parent is Canvas) ? Canvas.GetTop(this) : 0.000;
                    // Canvas.GetLeft returns NaN when Left was never set, so an unset position
                    // becomes 0.
                    if (double.IsNaN(defaultLeft)) defaultLeft = 0.000;
                    if (double.IsNaN(defaultTop)) defaultTop = 0.000;
                }
                x = defaultLeft;
                y = defaultTop;
            }
            if (this.Parent is Canvas)
            {
                // Applies window size over saved base, which reverses the conversion done by
                // SavePosition.
                this.SetValue(Canvas.LeftProperty, x * GetScaleX());
                this.SetValue(Canvas.TopProperty, y * GetScaleY());
            }
            // Deferred to Loaded priority so layout has run and the element's real size and
            // position are known before the viewport check.
            this.Dispatcher.BeginInvoke(new Action(EnsureInView), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void EnsureInView()
        {
            // CenterIfOutOfView returns true when it moved the element; only then is the corrected
            // position stored.
            if (ViewportGuard.CenterIfOutOfView(this)) SavePosition();
        }
    }
}
