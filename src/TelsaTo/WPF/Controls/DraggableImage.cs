/*
 * Shows an image that can be dragged on a Canvas, drawn with a glow shadow, rounded corners and a
 * painted border. A context menu lets the user set or reset its size, hide it, or ask the host to
 * restore all such images. Position, size and visibility are saved per ElementName in
 * SettingsDatabase; nothing is saved or restored while the name is null or empty. As in
 * DraggableElement, positions are stored in units of the screen resolution and that resolution is
 * recorded as the base. RestoreState scales positions per axis and the square size by the smaller
 * of the two axis ratios.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using App.Text;
using Carousel;
using Rect = System.Windows.Rect;

namespace TelsaTo.WPF.Controls
{
    public class DraggableImage : Image
    {
        private Point dragStart;
        private bool isDragging = false;
        private string elementName;
        /// <summary>
        /// NaN marks "not captured". RestoreState fills these once from the layout so later
        /// restores scale from the original values.
        /// </summary>
        private double defaultLeft = double.NaN;
        private double defaultTop = double.NaN;
        private double defaultWidth = double.NaN;
        private double defaultHeight = double.NaN;
        private ContextMenu contextMenu;
        private Action restoreAllHandler;
        private Action exitWindowHandler;

        public string ElementName
        {
            get { return elementName; }
            // Setting the name rebuilds the context menu, replacing the one created in the
            // constructor.
            set
            {
                elementName = value;
                BuildContextMenu();
            }
        }

        /// <summary>
        /// Called by the Restore All menu item. When null, the item only moves this image back to
        /// the Canvas origin.
        /// </summary>
        public Action RestoreAllHandler
        {
            get { return restoreAllHandler; }
            set { restoreAllHandler = value; }
        }

        public Action ExitWindowHandler
        {
            get { return exitWindowHandler; }
            set { exitWindowHandler = value; }
        }

        public DraggableImage()
        {
            defaultLeft = double.NaN;
            defaultTop = double.NaN;
            BuildContextMenu();
            // Zero ShadowDepth centres the shadow, so it reads as an even glow around every side.
            Effect = new DropShadowEffect { Color = Color.FromRgb(0xFF, 0xC8, 0x3C), BlurRadius = 16, ShadowDepth = 0, Opacity = 0.85 };
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            double r = 12.0;
            if (this.ActualWidth > 0.0 && this.ActualHeight > 0.0)
            {
                // Clips to the new size with 12-unit corner radii so the image content gets
                // rounded corners.
                this.Clip = new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight), r, r);
            }
        }

        private void EnsureClip()
        {
            if (this.ActualWidth <= 0.0 || this.ActualHeight <= 0.0) return;
            var existingClip = this.Clip as RectangleGeometry;
            // Rebuilds the clip only when it is missing or off by more than half a unit. OnRender
            // calls this on every render and would otherwise allocate new geometry each time.
            if (existingClip == null || Math.Abs(existingClip.Rect.Width - this.ActualWidth) > 0.5 || Math.Abs(existingClip.Rect.Height - this.ActualHeight) > 0.5)
            {
                this.Clip = new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight), 12.0, 12.0);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            EnsureClip();
            // Base renders the image first, so the borders below are drawn on top of it.
            base.OnRender(dc);
            double rad = 12.0;
            // Below 4 units the border rectangle would be at most 1 unit wide, so nothing is
            // drawn.
            if (this.ActualWidth < 4.0 || this.ActualHeight < 4.0) return;
            // Inset by half of the 3-unit pen width, so the stroke spans exactly 0 to 3 and stays
            // inside the clip.
            var rect = new Rect(1.5, 1.5, this.ActualWidth - 3, this.ActualHeight - 3);
            var glow = new System.Windows.Media.Pen(new LinearGradientBrush(Color.FromRgb(0xFF, 0xD2, 0x3C), Color.FromRgb(0xFF, 0x96, 0x14), 45), 3.0);
            // Freezing makes the pen read-only, which lets WPF skip change tracking for it.
            glow.Freeze();
            dc.DrawRoundedRectangle(null, glow, rect, rad, rad);
            var inner = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromArgb(110, 255, 255, 255)), 1.0);
            inner.Freeze();
            // A thin translucent white line inset inside the glow. Its radius is the outer 12
            // minus 3, floored at 4, which keeps the two curves roughly parallel.
            dc.DrawRoundedRectangle(null, inner, new Rect(4.5, 4.5, this.ActualWidth - 9, this.ActualHeight - 9), Math.Max(4.0, rad - 3), Math.Max(4.0, rad - 3));
        }

        private void BuildContextMenu()
        {
            // A fresh menu is built on each call, so handlers from the old menu are dropped along
            // with it.
            contextMenu = new ContextMenu();
            var resizeItem = new MenuItem { Header = StringTable.GetString1168() };
            resizeItem.Click += OnResizeClick;
            contextMenu.Items.Add(resizeItem);
            var resetSizeItem = new MenuItem { Header = StringTable.GetString1169() };
            resetSizeItem.Click += OnResetSizeClick;
            contextMenu.Items.Add(resetSizeItem);
            contextMenu.Items.Add(new Separator());
            var hideItem = new MenuItem { Header = StringTable.LookupString1117() };
            hideItem.Click += OnHideClick;
            contextMenu.Items.Add(hideItem);
            var restoreAllItem = new MenuItem { Header = StringTable.LookupString1118() };
            restoreAllItem.Click += OnRestoreAllClick;
            contextMenu.Items.Add(restoreAllItem);
            contextMenu.Items.Add(new Separator());
            ContextMenu = contextMenu;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Unlike DraggableElement there is no movement threshold: a press starts dragging and
            // captures the mouse at once.
            isDragging = true;
            dragStart = e.GetPosition(this);
            this.CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDragging)
            {
                // The grab offset is subtracted from the parent-relative position so the image
                // moves with the cursor without jumping.
                Point pos = e.GetPosition(this.Parent as UIElement);
                double newLeft = pos.X - dragStart.X;
                double newTop = pos.Y - dragStart.Y;

                if (this.Parent is Canvas)
                {
                    Canvas.SetLeft(this, newLeft);
                    Canvas.SetTop(this, newTop);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (isDragging)
            {
                isDragging = false;
                this.ReleaseMouseCapture();
                // Recentres before saving, so an image dropped off-screen is stored at its visible
                // position.
                ViewportGuard.CenterIfOutOfView(this);
                SavePosition();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // A capture lost before the release (another window takes focus) ends the drag.
            isDragging = false;
        }

        private void ShowSizeDialog()
        {
            // Opens modally, owned by the main window so it stays above it. The current Width is
            // passed in as the starting size.
            var dialog = new ImageSizeDialog((int)this.Width, -1) { Owner = Application.Current.MainWindow };
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // The dialog yields one value, applied to both sides so the image stays square.
                this.Width = dialog.ImageSize;
                this.Height = dialog.ImageSize;
                SaveSize();
            }
        }

        /// <summary>
        /// Stored like DraggableElement.SavePosition: Canvas coordinates multiplied by screen size
        /// over window size. The keys combine a fixed prefix, the element name and an axis suffix.
        /// </summary>
        private void SavePosition()
        {
            if (string.IsNullOrEmpty(elementName)) return;
            var settings = SettingsDatabase.Instance;
            double left = (this.Parent is Canvas) ? Canvas.GetLeft(this) : 0.000;
            double top = (this.Parent is Canvas) ? Canvas.GetTop(this) : 0.000;
            var window = Window.GetWindow(this);
            double actualW = ((window != null && window.ActualWidth > 0.000) ? window.ActualWidth : (window != null ? window.Width : 0.000));
            double actualH = ((window != null && window.ActualHeight > 0.000) ? window.ActualHeight : (window != null ? window.Height : 0.000));
            var screen = GetScreen(window);
            double targetW = (screen != null) ? screen.Bounds.Width : System.Windows.SystemParameters.PrimaryScreenWidth;
            double targetH = (screen != null) ? screen.Bounds.Height : System.Windows.SystemParameters.PrimaryScreenHeight;
            // When any size is unknown, the raw coordinates are stored and the previously recorded
            // base resolution is left in place.
            bool writeNativeRes = actualW > 0.000 && actualH > 0.000 && targetW > 0.000 && targetH > 0.000;
            if (writeNativeRes)
            {
                left = left * targetW / actualW;
                top = top * targetH / actualH;
                settings.SetSetting(StringTable.LookupString829(), targetW.ToString(StringTable.StringAt25()));
                settings.SetSetting(StringTable.Text671(), targetH.ToString(StringTable.StringAt25()));
            }
            settings.SetSetting(StringTable.Text673() + elementName + StringTable.Text674(), left.ToString());
            settings.SetSetting(StringTable.Text673() + elementName + StringTable.Text675(), top.ToString());
        }

        private double GetScaleX()
        {
            Window w = Window.GetWindow(this);
            if (w == null) return 1.000;
            double actualW = w.ActualWidth > 0.000 ? w.ActualWidth : w.Width;
            string nativeWidthStr = SettingsDatabase.Instance.GetSetting(StringTable.LookupString829(), StringTable.LookupString830());
            double nativeWidth;
            // An unparseable or non-positive stored base width falls back to 1920.
            if (!double.TryParse(nativeWidthStr, out nativeWidth) || nativeWidth <= 0.000) nativeWidth = 1920.000;
            if (actualW <= 0.000 || nativeWidth <= 0.000) return 1.000;
            return actualW / nativeWidth;
        }

        private double GetScaleY()
        {
            Window w = Window.GetWindow(this);
            if (w == null) return 1.000;
            double actualH = w.ActualHeight > 0.000 ? w.ActualHeight : w.Height;
            string nativeHeightStr = SettingsDatabase.Instance.GetSetting(StringTable.Text671(), StringTable.Text672());
            double nativeHeight;
            if (!double.TryParse(nativeHeightStr, out nativeHeight) || nativeHeight <= 0.000) nativeHeight = 1080.000;
            if (actualH <= 0.000 || nativeHeight <= 0.000) return 1.000;
            return actualH / nativeHeight;
        }

        /// <summary>
        /// The smaller ratio keeps a square image inside both dimensions. For example, a 1280x1080
        /// window on a 1920x1080 base gives 0.667 and 1, so 0.667; a saved size of 150 then shows
        /// as 100.
        /// </summary>
        private double GetSizeScale()
        {
            return Math.Min(GetScaleX(), GetScaleY());
        }

        /// <summary>
        /// Any failure getting the HWND or the screen gives null, and the caller uses the primary
        /// screen size instead.
        /// </summary>
        private System.Windows.Forms.Screen GetScreen(Window w)
        {
            try
            {
                if (w == null) return null;
                var hwnd = new WindowInteropHelper(w).Handle;
                return System.Windows.Forms.Screen.FromHandle(hwnd);
            }
            catch { return null; }
        }

        private void SaveSize()
        {
            if (string.IsNullOrEmpty(elementName)) return;
            var settings = SettingsDatabase.Instance;
            // Only Width is stored, because the menu always keeps width and height equal. Like the
            // position it is stored in base-resolution units: SavePosition first records the screen
            // as the base, and dividing by the size scale undoes the scaling RestoreState applies.
            SavePosition();
            settings.SetSetting(StringTable.Text673() + elementName + StringTable.GetString1170(), (this.Width / GetSizeScale()).ToString());
        }

        private void SaveVisibility()
        {
            if (string.IsNullOrEmpty(elementName)) return;
            var settings = SettingsDatabase.Instance;
            // Writes one of two marker values. RestoreState treats anything other than the visible
            // marker as collapsed.
            settings.SetSetting(StringTable.Text673() + elementName + StringTable.LookupString1119(), this.Visibility == Visibility.Visible ? StringTable.StringAt2() : StringTable.StringAt1());
        }

        private void ResetPosition()
        {
            // The reset happens only inside a Canvas, since Left/Top have no effect elsewhere.
            if (this.Parent is Canvas)
            {
                Canvas.SetLeft(this, 0);
                Canvas.SetTop(this, 0);
                SavePosition();
            }
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
            SaveVisibility();
            // The position is saved along with visibility, which also records the current screen
            // as the base.
            SavePosition();
        }

        public void RestoreState()
        {
            if (string.IsNullOrEmpty(elementName)) return;
            var settings = SettingsDatabase.Instance;
            string left = settings.GetSetting(StringTable.Text673() + elementName + StringTable.Text674(), StringTable.StringAt4());
            string top = settings.GetSetting(StringTable.Text673() + elementName + StringTable.Text675(), StringTable.StringAt4());
            double l, t;
            // Either axis failing to parse discards both and uses the layout default.
            if (!double.TryParse(left, out l) || !double.TryParse(top, out t))
            {
                if (double.IsNaN(defaultLeft))
                {
                    defaultLeft = (this.Parent is Canvas) ? Canvas.GetLeft(this) : 0.000;
                    defaultTop = (this.Parent is Canvas) ? Canvas.GetTop(this) : 0.000;
                    // An unset Canvas.Left reads as NaN and is treated as 0.
                    if (double.IsNaN(defaultLeft)) defaultLeft = 0.000;
                    if (double.IsNaN(defaultTop)) defaultTop = 0.000;
                }
                l = defaultLeft;
                t = defaultTop;
            }
            if (this.Parent is Canvas)
            {
                Canvas.SetLeft(this, l * GetScaleX());
                Canvas.SetTop(this, t * GetScaleY());
            }
            double sizeScale = GetSizeScale();
            // The layout size is captured once, like the position, so a later restore (the next
            // prize, a resize) scales it again rather than the size already scaled.
            if (double.IsNaN(defaultWidth))
            {
                defaultWidth = this.Width;
                defaultHeight = this.Height;
            }
            string savedSizeStr = settings.GetSetting(StringTable.Text673() + elementName + StringTable.GetString1170(), StringTable.StringAt4());
            double savedSize;
            if (double.TryParse(savedSizeStr, out savedSize))
            {
                // The restored size never drops below 40. For example, a saved 50 at scale 0.5
                // gives 25, which becomes 40.
                this.Width = Math.Max(40.000, savedSize * sizeScale);
                this.Height = Math.Max(40.000, savedSize * sizeScale);
            }
            else
            {
                this.Width = Math.Max(40.000, defaultWidth * sizeScale);
                this.Height = Math.Max(40.000, defaultHeight * sizeScale);
            }
            // With no stored value the default is the visible marker, so a new image starts
            // visible.
            string visibility = settings.GetSetting(StringTable.Text673() + elementName + StringTable.LookupString1119(), StringTable.StringAt2());
            this.Visibility = (visibility == StringTable.StringAt2()) ? Visibility.Visible : Visibility.Collapsed;
            // Deferred until layout has run so the viewport check sees the restored size and
            // position.
            this.Dispatcher.BeginInvoke(new Action(EnsureInView), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void OnResizeClick(object sender, RoutedEventArgs e)
        {
            ShowSizeDialog();
        }

        private void OnResetSizeClick(object sender, RoutedEventArgs e)
        {
            // Resets to 200 by 200 in window units. SaveSize stores 200 divided by the current
            // size scale.
            this.Width = 200;
            this.Height = 200;
            SaveSize();
        }

        private void OnHideClick(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            SaveVisibility();
        }

        private void OnRestoreAllClick(object sender, RoutedEventArgs e)
        {
            // The host-supplied handler takes over completely; the local reset runs only when none
            // is set.
            if (restoreAllHandler != null)
            {
                restoreAllHandler();
            }
            else
            {
                ResetPosition();
            }
        }

        private void EnsureInView()
        {
            // Saves only if CenterIfOutOfView actually moved the image.
            if (ViewportGuard.CenterIfOutOfView(this)) SavePosition();
        }
    }
}
