using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Controls
{
    /// <summary>
    /// The canvas a draw effect paints on. It can be dragged inside its Canvas parent, and its
    /// position and size are saved per StorageScope in screen-resolution units, the same way as
    /// the other draggable controls. Its context menu writes the per-scope settings the effects
    /// read (spacing, columns, zoom, font ratio) and raises FontSettings.Changed.
    /// </summary>
    public class DraggableCanvas : Canvas
    {
        private string _storageScope = StringTable.StringAt4();
        private Point _dragStart;
        private bool _pressing;
        private bool _dragging;

        /// <summary>
        /// Scope of every saved value, one per prize and effect. Empty means nothing is saved.
        /// </summary>
        public string StorageScope
        {
            get => _storageScope;
            set => _storageScope = value ?? StringTable.StringAt4();
        }

        /// <summary>
        /// The part of the position keys between Text673 and Text674/Text675. Effects read it to
        /// tell whether a position was saved; FontSettings.MigrateScope copies the same keys.
        /// </summary>
        public string ScopeKey => _storageScope;

        public Category EffectType { get; set; }
        public bool ShowSpacingMenu { get; set; }
        /// <summary>Base of the per-scope column key; empty hides the columns menu.</summary>
        public string ColumnsMenuPrefix { get; set; } = StringTable.StringAt4();
        /// <summary>The effect sizes the canvas itself, so no saved size is applied.</summary>
        public bool AutoSizeCanvas { get; set; }
        /// <summary>The canvas fills its parent and is not dragged.</summary>
        public bool IsFillEffect { get; set; }
        public double DefaultWidth { get; set; } = 1280;
        public double DefaultHeight { get; set; } = 400;

        public DraggableCanvas()
        {
            // A transparent background makes the empty parts of the canvas take the mouse, so it
            // can be dragged and its menu opened anywhere inside it.
            Background = Brushes.Transparent;
            ContextMenu = new ContextMenu();
        }

        private string Key(string subKey) => StringTable.Text673() + ScopeKey + subKey;

        /// <summary>
        /// Per-scope key as FontSettings builds it: base key, separator, scope. The effects read
        /// the column keys as GetString1226/GetString1213 + scope, which hold the base and separator.
        /// </summary>
        private string Scoped(string baseKey) => baseKey + StringTable.LookupString966() + _storageScope;

        // ---------------- 拖动 ----------------

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (IsFillEffect) return;
            _pressing = true;
            _dragging = false;
            _dragStart = e.GetPosition(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_pressing) return;
            Point pos = e.GetPosition(this);
            // The same 3-DIP threshold as DraggableElement, so a click on a card inside the
            // canvas stays a click and the mouse is captured only for a real drag.
            if (!_dragging && (Math.Abs(pos.X - _dragStart.X) > 3 || Math.Abs(pos.Y - _dragStart.Y) > 3))
            {
                _dragging = true;
                CaptureMouse();
            }
            if (_dragging && Parent is Canvas parent)
            {
                Point p = e.GetPosition(parent);
                SetLeft(this, p.X - _dragStart.X);
                SetTop(this, p.Y - _dragStart.Y);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!_pressing) return;
            _pressing = false;
            if (!_dragging) return;
            _dragging = false;
            ReleaseMouseCapture();
            ViewportGuard.CenterIfOutOfView(this);
            SavePosition();
            e.Handled = true;
        }

        // ---------------- 尺寸与位置 ----------------

        private double GetScaleX()
        {
            Window w = Window.GetWindow(this);
            if (w == null) return 1.0;
            double actualW = w.ActualWidth > 0 ? w.ActualWidth : w.Width;
            double nativeW = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.LookupString829(), StringTable.LookupString830()), out var v) && v > 0 ? v : 1920;
            return actualW > 0 ? actualW / nativeW : 1.0;
        }

        private double GetScaleY()
        {
            Window w = Window.GetWindow(this);
            if (w == null) return 1.0;
            double actualH = w.ActualHeight > 0 ? w.ActualHeight : w.Height;
            double nativeH = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.Text671(), StringTable.Text672()), out var v) && v > 0 ? v : 1080;
            return actualH > 0 ? actualH / nativeH : 1.0;
        }

        /// <summary>
        /// Window-to-screen factors for saving, as in DraggableElement.SavePosition. Returns false
        /// when a size is unknown; the values are then saved unscaled.
        /// </summary>
        private bool GetSaveFactors(out double fx, out double fy)
        {
            fx = fy = 1.0;
            Window w = Window.GetWindow(this);
            double actualW = w == null ? 0 : (w.ActualWidth > 0 ? w.ActualWidth : w.Width);
            double actualH = w == null ? 0 : (w.ActualHeight > 0 ? w.ActualHeight : w.Height);
            System.Windows.Forms.Screen s = null;
            try { if (w != null) s = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w).Handle); } catch { }
            double targetW = s != null ? s.Bounds.Width : SystemParameters.PrimaryScreenWidth;
            double targetH = s != null ? s.Bounds.Height : SystemParameters.PrimaryScreenHeight;
            if (!(actualW > 0 && actualH > 0 && targetW > 0 && targetH > 0)) return false;
            fx = targetW / actualW;
            fy = targetH / actualH;
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString829(), targetW.ToString(StringTable.StringAt25()));
            SettingsDatabase.Instance.SetSetting(StringTable.Text671(), targetH.ToString(StringTable.StringAt25()));
            return true;
        }

        public void SavePosition()
        {
            if (string.IsNullOrEmpty(ScopeKey) || IsFillEffect) return;
            double x = GetLeft(this), y = GetTop(this);
            if (double.IsNaN(x)) x = 0;
            if (double.IsNaN(y)) y = 0;
            GetSaveFactors(out double fx, out double fy);
            SettingsDatabase.Instance.SetSetting(Key(StringTable.Text674()), (x * fx).ToString());
            SettingsDatabase.Instance.SetSetting(Key(StringTable.Text675()), (y * fy).ToString());
        }

        private void SaveSize()
        {
            if (string.IsNullOrEmpty(ScopeKey)) return;
            GetSaveFactors(out double fx, out double fy);
            SettingsDatabase.Instance.SetSetting(Key(StringTable.LookupString1098()), (Width * fx).ToString());
            SettingsDatabase.Instance.SetSetting(Key(StringTable.LookupString1099()), (Height * fy).ToString());
        }

        /// <summary>Fills the parent canvas, or takes the default size before it is laid out.</summary>
        public void FitToParent()
        {
            var parent = Parent as FrameworkElement;
            Width = parent != null && parent.ActualWidth > 0 ? parent.ActualWidth : DefaultWidth;
            Height = parent != null && parent.ActualHeight > 0 ? parent.ActualHeight : DefaultHeight;
            SetLeft(this, 0);
            SetTop(this, 0);
        }

        /// <summary>
        /// Applies the saved size scaled to the window, or the default size, whose height is in the
        /// same base-resolution units and is scaled too, so the default band keeps clear of the
        /// window's other parts. Fill effects fit their parent, and other auto-sized effects keep
        /// the size they set themselves.
        /// </summary>
        public void LoadSize()
        {
            if (IsFillEffect) { FitToParent(); return; }
            if (AutoSizeCanvas) return;
            var db = SettingsDatabase.Instance;
            if (!string.IsNullOrEmpty(ScopeKey)
                && double.TryParse(db.GetSetting(Key(StringTable.LookupString1098()), StringTable.StringAt4()), out double w)
                && double.TryParse(db.GetSetting(Key(StringTable.LookupString1099()), StringTable.StringAt4()), out double h))
            {
                Width = Math.Max(1, w * GetScaleX());
                Height = Math.Max(1, h * GetScaleY());
            }
            else
            {
                Width = DefaultWidth;
                Height = DefaultHeight * GetScaleY();
            }
        }

        /// <summary>
        /// Applies the saved position scaled to the window. Without one, a canvas of known size is
        /// centred in its parent; auto-sized effects centre themselves.
        /// </summary>
        public void RestorePosition()
        {
            if (!(Parent is Canvas parent)) return;
            if (IsFillEffect) { FitToParent(); return; }
            var db = SettingsDatabase.Instance;
            if (!string.IsNullOrEmpty(ScopeKey)
                && double.TryParse(db.GetSetting(Key(StringTable.Text674()), StringTable.StringAt4()), out double x)
                && double.TryParse(db.GetSetting(Key(StringTable.Text675()), StringTable.StringAt4()), out double y))
            {
                SetLeft(this, x * GetScaleX());
                SetTop(this, y * GetScaleY());
            }
            else if (!AutoSizeCanvas && parent.ActualWidth > 0)
            {
                SetLeft(this, Math.Max(0, (parent.ActualWidth - Width) / 2));
                SetTop(this, Math.Max(0, (parent.ActualHeight - Height) / 2));
            }
            Dispatcher.BeginInvoke(new Action(EnsureInView), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void EnsureInView()
        {
            if (ViewportGuard.CenterIfOutOfView(this)) SavePosition();
        }

        // ---------------- 右键菜单 ----------------

        /// <summary>
        /// The menu is rebuilt on every opening, so it follows the properties the window set for
        /// the current effect.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            var menu = ContextMenu ?? (ContextMenu = new ContextMenu());
            menu.Items.Clear();
            if (ShowSpacingMenu)
                AddItem(menu, StringTable.GetString1157(), OnSpacingClick);
            if (!string.IsNullOrEmpty(ColumnsMenuPrefix))
                menu.Items.Add(BuildColumnsMenu());
            if (!AutoSizeCanvas)
                AddItem(menu, StringTable.GetString1160(), OnCanvasSizeClick);
            AddItem(menu, StringTable.GetString1161(), OnZoomClick);
            AddItem(menu, StringTable.GetString1164(), OnFontRatioClick);
        }

        private static void AddItem(ItemsControl menu, string header, RoutedEventHandler click)
        {
            var item = new MenuItem { Header = header };
            item.Click += click;
            menu.Items.Add(item);
        }

        private MenuItem BuildColumnsMenu()
        {
            var root = new MenuItem { Header = StringTable.GetString1158() };
            string key = Scoped(ColumnsMenuPrefix);
            int.TryParse(SettingsDatabase.Instance.GetSetting(key, StringTable.StringAt25()), out int current);
            // 0 lets the effect choose the column count.
            for (int i = 0; i <= 10; i++)
            {
                int columns = i;
                var item = new MenuItem { Header = i == 0 ? StringTable.GetString1159() : i.ToString(), IsCheckable = true, IsChecked = i == current };
                item.Click += (s, e) =>
                {
                    SettingsDatabase.Instance.SetSetting(key, columns.ToString());
                    FontSettings.RaiseChanged();
                };
                root.Items.Add(item);
            }
            return root;
        }

        private Window OwnerWindow => Window.GetWindow(this);

        private void OnSpacingClick(object sender, RoutedEventArgs e)
        {
            // The effects read GetString1155 + scope (RevealEffect.LoadSpacing).
            string key = StringTable.GetString1155() + _storageScope;
            string[] parts = SettingsDatabase.Instance.GetSetting(key, StringTable.GetString1156()).Split(',');
            double.TryParse(parts[0], out double col);
            double row = 0;
            if (parts.Length > 1) double.TryParse(parts[1], out row);
            var dialog = new SpacingInputDialog(col, row) { Owner = OwnerWindow };
            if (dialog.ShowDialog() != true) return;
            SettingsDatabase.Instance.SetSetting(key, string.Join(',', dialog.ColumnSpacing, dialog.RowSpacing));
            FontSettings.RaiseChanged();
        }

        private void OnCanvasSizeClick(object sender, RoutedEventArgs e)
        {
            var dialog = new CanvasSizeDialog(ActualWidth > 0 ? ActualWidth : Width, ActualHeight > 0 ? ActualHeight : Height) { Owner = OwnerWindow };
            if (dialog.ShowDialog() != true) return;
            if (dialog.ResetRequested)
            {
                // An empty value reads as missing, so LoadSize falls back to the default size.
                SettingsDatabase.Instance.SetSetting(Key(StringTable.LookupString1098()), StringTable.StringAt4());
                SettingsDatabase.Instance.SetSetting(Key(StringTable.LookupString1099()), StringTable.StringAt4());
                LoadSize();
            }
            else
            {
                Width = dialog.CanvasWidth;
                Height = dialog.CanvasHeight;
                SaveSize();
            }
            ViewportGuard.CenterIfOutOfView(this);
            FontSettings.RaiseChanged();
        }

        private void OnZoomClick(object sender, RoutedEventArgs e)
        {
            double max = FontSettings.GetMaxZoom();
            var dialog = new ImageScaleDialog(FontSettings.GetZoomRatio(), StringTable.GetString1162(), StringTable.GetString1163() + max, max) { Owner = OwnerWindow };
            if (dialog.ShowDialog() != true) return;
            SettingsDatabase.Instance.SetSetting(StringTable.LookupString1101() + _storageScope, dialog.Scale.ToString(StringTable.LookupString1100()));
            FontSettings.RaiseChanged();
        }

        private void OnFontRatioClick(object sender, RoutedEventArgs e)
        {
            var dialog = new FontScaleDialog(FontSettings.FontRatio) { Owner = OwnerWindow };
            // SetFontRatio stores the ratio under the current scope and raises Changed.
            if (dialog.ShowDialog() == true) FontSettings.SetFontRatio(dialog.Scale);
        }
    }
}
