/*
 * Implements a TextBlock that the user drags around a Canvas with the left mouse button and styles
 * through a right-click menu offering font, colour, shadow and gradient, centring, hiding and
 * restoring. Every setting is written to SettingsDatabase.Instance under a key built from
 * StringTable.Text673(), ElementName and a suffix, so nothing is saved or loaded while ElementName
 * is null or empty. Position and font size are stored in base-resolution units. SavePosition
 * scales canvas coordinates by screen size over window size and records that screen size as the
 * base. LoadSettings multiplies by window size over that base to map them back. LoadSettings is
 * public and expects ElementName to be set and the control to already sit in a Canvas.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Controls
{
    /// <summary>
    /// Drag state, shadow parameters and the remembered solid colour live in instance fields shared
    /// between the mouse overrides, the menu handlers and LoadSettings.
    /// </summary>
    public class DraggableTextBlock : TextBlock
    {
        /// <summary>
        /// Pointer offset inside this control at mouse-down; OnMouseMove subtracts it so the text
        /// keeps its grab point instead of snapping its top-left corner to the pointer.
        /// </summary>
        private Point _clickPosition;
        /// <summary>
        /// Set on left-button down and cleared on release or lost capture; OnMouseMove moves the
        /// control only while it is true.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// NaN marks "not captured yet". The first LoadSettings with no stored position records the
        /// layout position here, so later reloads reuse that original spot rather than a dragged
        /// one.
        /// </summary>
        private double _initialLeft = double.NaN;
        private double _initialTop = double.NaN;
        
        // 隨影相關屬性
        private string _shadowStyle = StringTable.StringAt4();
        /// <summary>
        /// These four values feed ApplyShadow for the style named by StringTable.GetString1177().
        /// The dialog overwrites them, and LoadSettings reloads them from the settings.
        /// </summary>
        private Color _shadowColor = Colors.Black;
        private double _shadowOpacity = 0.5;
        private double _shadowDepth = 3;
        private double _shadowBlur = 5;

        // 標識名稱，用於保存位置
        private string _elementName;
        /// <summary>
        /// Setting the name rebuilds the context menu from scratch, so the previous ContextMenu
        /// instance and its item handlers are replaced, not added to.
        /// </summary>
        public string ElementName
        {
            get => _elementName;
            set
            {
                _elementName = value;
                InitializeContextMenu();
            }
        }

        // 右鍵菜單
        private ContextMenu _contextMenu;

        // 漸層相關屬性
        private SolidColorBrush _savedSolidColor;

        /// <summary>還原全部視窗位置（由外部指定）。</summary>
        public Action RestoreAllHandler { get; set; }
        /// <summary>退出視窗（由外部指定）。</summary>
        public Action ExitWindowHandler { get; set; }

        /// <summary>
        /// The menu is built here so right-click works before ElementName is assigned; the save
        /// helpers simply return early until a name exists.
        /// </summary>
        public DraggableTextBlock()
        {
            InitializeContextMenu();
        }

        /// <summary>
        /// Creates a new ContextMenu each call and assigns it to this.ContextMenu at the end; the
        /// items appear in the order they are added here.
        /// </summary>
        private void InitializeContextMenu()
        {
            _contextMenu = new ContextMenu();
            
            // 字體設置菜單項
            MenuItem fontMenuItem = new MenuItem { Header = StringTable.GetString1171() };
            fontMenuItem.Click += FontMenuItem_Click;
            _contextMenu.Items.Add(fontMenuItem);

            // 顏色設置菜單項
            MenuItem colorMenuItem = new MenuItem { Header = StringTable.GetString1172() };
            colorMenuItem.Click += ColorMenuItem_Click;
            _contextMenu.Items.Add(colorMenuItem);

            // 隨影漸層菜單項
            MenuItem shadowGradientMenuItem = new MenuItem { Header = StringTable.GetString1173() };
            shadowGradientMenuItem.Click += ShadowGradientMenuItem_Click;
            _contextMenu.Items.Add(shadowGradientMenuItem);

            _contextMenu.Items.Add(new Separator());

            // 置中菜單項
            MenuItem centerMenuItem = new MenuItem { Header = StringTable.GetString1174() };
            centerMenuItem.Click += CenterMenuItem_Click;
            _contextMenu.Items.Add(centerMenuItem);

            // 隱藏菜單項
            MenuItem hideMenuItem = new MenuItem { Header = StringTable.LookupString1117() };
            hideMenuItem.Click += HideMenuItem_Click;
            _contextMenu.Items.Add(hideMenuItem);

            MenuItem restoreAllMenuItem = new MenuItem { Header = StringTable.LookupString1118() };
            restoreAllMenuItem.Click += RestoreAllMenuItem_Click;
            _contextMenu.Items.Add(restoreAllMenuItem);

            _contextMenu.Items.Add(new Separator());

            // 指定右鍵選單
            this.ContextMenu = _contextMenu;
        }


        /// <summary>
        /// Capturing the mouse keeps move and up events arriving even when a fast drag leaves the
        /// text's bounds. Marking the event handled stops it bubbling to parent handlers.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            _isDragging = true;
            _clickPosition = e.GetPosition(this);
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_isDragging)
            {
                // Coordinates are taken relative to the parent so they can be written straight to
                // Canvas.Left/Top. Example: grabbed at (10,5) inside the text with the pointer at
                // (200,100) in the canvas gives Left 190, Top 95.
                Point currentPosition = e.GetPosition(Parent as UIElement);
                double newLeft = currentPosition.X - _clickPosition.X;
                double newTop = currentPosition.Y - _clickPosition.Y;

                // 直接設置位置，沒有限制
                if (Parent is Canvas canvas)
                {
                    Canvas.SetLeft(this, newLeft);
                    Canvas.SetTop(this, newTop);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (_isDragging)
            {
                _isDragging = false;
                ReleaseMouseCapture();
                // The viewport check runs before SavePosition, so whatever position it leaves is
                // the one persisted.
                ViewportGuard.CenterIfOutOfView(this);
                // 保存位置
                SavePosition();
            }
        }

        /// <summary>
        /// ReleaseMouseCapture in OnMouseLeftButtonUp also raises this event; by then the flag is
        /// already false, so clearing it again is harmless.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // A capture lost before the release (another window takes focus) ends the drag.
            _isDragging = false;
        }

        /// <summary>
        /// Converts WPF weight and style into System.Drawing.FontStyle flags so the WinForms dialog
        /// opens on the current font. Only exact Bold counts as bold, and Oblique is shown as
        /// Italic. The size number passes unchanged in both directions.
        /// </summary>
        private void FontMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // 使用Windows窗體的Font對話框獲取字體
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if (FontWeight == System.Windows.FontWeights.Bold)
                fontStyle |= System.Drawing.FontStyle.Bold;
            if (FontStyle == System.Windows.FontStyles.Italic || FontStyle == System.Windows.FontStyles.Oblique)
                fontStyle |= System.Drawing.FontStyle.Italic;

            using System.Drawing.Font currentFont = new System.Drawing.Font(FontFamily.Source, (float)FontSize, fontStyle);
            using System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog
            {
                Font = currentFont
            };

            // Cancelling leaves every property untouched and saves nothing.
            if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FontFamily = new System.Windows.Media.FontFamily(fontDialog.Font.FontFamily.Name);
                FontSize = fontDialog.Font.Size;
                FontWeight = fontDialog.Font.Bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                FontStyle = fontDialog.Font.Italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
                // Its values have already been copied into WPF properties, so the System.Drawing
                // font is no longer needed.
                fontDialog.Font.Dispose();
                // SaveFontSettings also calls SavePosition, so changing the font rewrites the
                // position and base resolution too.
                SaveFontSettings();
            }
        }

        /// <summary>
        /// The dialog is seeded from the solid colour or the first gradient stop, with white as
        /// fallback. Alpha is dropped both ways: FromArgb with three components and Color.FromRgb
        /// both yield opaque colours.
        /// </summary>
        private void ColorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // 使用Windows窗體的ColorDialog選擇顏色
            Color currentColor = Colors.White;
            bool hasGradient = false;

            if (Foreground is SolidColorBrush solidBrush)
            {
                currentColor = solidBrush.Color;
            }
            else if (Foreground is LinearGradientBrush gradientBrush && gradientBrush.GradientStops.Count > 0)
            {
                // hasGradient records that a gradient was showing when the dialog opened, so that
                // only its first stop is recoloured afterwards.
                currentColor = gradientBrush.GradientStops[0].Color;
                hasGradient = true;
            }

            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog
            {
                Color = System.Drawing.Color.FromArgb(currentColor.R, currentColor.G, currentColor.B)
            };

            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Color selectedColor = Color.FromRgb(colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
                
                // 如果當前有漸層，更新第一個顏色
                if (hasGradient && Foreground is LinearGradientBrush foregroundGradient && foregroundGradient.GradientStops.Count > 0)
                {
                    // Only the first stop is replaced; its offset is kept, and the other stops and
                    // the brush geometry stay as they were.
                    foregroundGradient.GradientStops[0] = new GradientStop(selectedColor, foregroundGradient.GradientStops[0].Offset);
                    
                    // 保存漸層設置
                    Color endColor = foregroundGradient.GradientStops.Count > 1 ? 
                        foregroundGradient.GradientStops[foregroundGradient.GradientStops.Count - 1].Color : selectedColor;
                    
                    // A LinearGradientBrush built from an angle keeps only start and end points,
                    // so the angle is re-read from the settings, defaulting to 90 when it does not
                    // parse.
                    double angle = 90;
                    if (double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1175(), StringTable.StringAt45()), out double parsedAngle))
                        angle = parsedAngle;
                    
                    SaveGradientSettings(true, selectedColor, endColor, angle);
                }
                else
                {
                    Foreground = new SolidColorBrush(selectedColor);
                }
                
                // 更新保存的純色
                _savedSolidColor = new SolidColorBrush(selectedColor);
                SaveColorSettings();
            }
        }

        /// <summary>
        /// Measuring with unbounded size puts the text's natural width in DesiredSize. Example:
        /// parent 800 wide and text 200 wide gives Left 300. If the text is wider than the parent,
        /// left is clamped to 0. Top is left unchanged.
        /// </summary>
        private void CenterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // 置中此項：於父元素中水平置中
            if (Parent is not FrameworkElement parentElement) return;
            try
            {
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double left = (parentElement.ActualWidth - DesiredSize.Width) / 2;
                if (left < 0) left = 0;
                Canvas.SetLeft(this, left);
                SavePosition(); // 保存置中後的位置
            }
            catch { }
        }

        /// <summary>
        /// Fallback used by the restore-all item when no RestoreAllHandler is assigned; outside a
        /// Canvas it does nothing.
        /// </summary>
        private void ResetPosition()
        {
            // 重置位置:回到左上角(對齊視窗左上角)
            if (Parent is Canvas)
            {
                Canvas.SetLeft(this, 0);
                Canvas.SetTop(this, 0);
                SavePosition(); // 保存重置後的位置
            }
        }

        /// <summary>
        /// Public counterpart of the hide item. It also calls SavePosition, which rewrites the
        /// shared base resolution.
        /// </summary>
        public void ShowElement()
        {
            Visibility = Visibility.Visible;
            SaveVisibilityState();
            SavePosition();
        }

        /// <summary>
        /// ApplyShadow treats the style StringTable.GetString1176() as "no effect". Any other
        /// non-empty style therefore counts as an enabled shadow in the dialog.
        /// </summary>
        private void ShadowGradientMenuItem_Click(object sender, RoutedEventArgs e)
        {
            bool hasShadow = !string.IsNullOrEmpty(_shadowStyle) && _shadowStyle != StringTable.GetString1176();
            bool hasGradient = Foreground is System.Windows.Media.LinearGradientBrush;
            
            Color startColor = Colors.White;
            // Default gradient shown when the text is not already a gradient of two or more stops:
            // white to RGB 255,215,0 at 90 degrees.
            Color endColor = Color.FromRgb(255, 215, 0);
            double angle = 90;

            if (Foreground is System.Windows.Media.LinearGradientBrush grad && grad.GradientStops.Count >= 2)
            {
                startColor = grad.GradientStops[0].Color;
                endColor = grad.GradientStops[grad.GradientStops.Count - 1].Color;
                // The brush keeps no angle, so the stored one is shown, as the colour menu reads it.
                if (double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1175(), StringTable.StringAt45()), out double parsedAngle))
                    angle = parsedAngle;
            }

            var dialog = new Views.ShadowGradientDialog
            {
                Owner = Window.GetWindow(this),
                EnableShadow = hasShadow,
                ShadowColor = _shadowColor,
                ShadowOpacity = _shadowOpacity,
                ShadowDepth = _shadowDepth,
                ShadowBlur = _shadowBlur,
                EnableGradient = hasGradient,
                GradientStartColor = startColor,
                GradientEndColor = endColor,
                GradientAngle = (int)angle
            };

            if (dialog.ShowDialog() == true)
            {
                // Shadow fields are assigned before ApplyShadow because ApplyShadow reads them
                // when building the effect for the GetString1177() style.
                _shadowColor = dialog.ShadowColor;
                _shadowOpacity = dialog.ShadowOpacity;
                _shadowDepth = dialog.ShadowDepth;
                _shadowBlur = dialog.ShadowBlur;
                
                ApplyShadow(dialog.EnableShadow ? StringTable.GetString1177() : StringTable.GetString1176());
                // SetGradient(false, …) restores the remembered solid colour only if one is held;
                // otherwise the current brush stays.
                SetGradient(dialog.EnableGradient, dialog.GradientStartColor, dialog.GradientEndColor, dialog.GradientAngle);
                
                SaveShadowSettings(dialog.EnableShadow, dialog.ShadowColor, dialog.ShadowOpacity, 
                                   dialog.ShadowDepth, dialog.ShadowBlur);
                SaveGradientSettings(dialog.EnableGradient, dialog.GradientStartColor, dialog.GradientEndColor, dialog.GradientAngle);
            }
        }


        /// <summary>
        /// 計算 X 方向的縮放比例（1920 為基準）
        /// </summary>
        private double GetCurrentScaleX()
        {
            // Returns 1.0 when the control has no window. Otherwise it divides the window width
            // (ActualWidth once laid out, else Width) by the stored base width, or by 1920 if none
            // parses or it is not positive. Example: a 1280-wide window against base 1920 gives
            // about 0.667.
            var window = Window.GetWindow(this);
            if (window == null) return 1.0;
            double actualWidth = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
            double baseWidth = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.LookupString829(), StringTable.LookupString830()), out var w) && w > 0 ? w : 1920;
            return (actualWidth > 0 && baseWidth > 0) ? actualWidth / baseWidth : 1.0;
        }

        /// <summary>
        /// 計算 Y 方向的縮放比例（1080 為基準）
        /// </summary>
        private double GetCurrentScaleY()
        {
            // Same rule as GetCurrentScaleX on the vertical axis, with 1080 as the fallback base
            // height.
            var window = Window.GetWindow(this);
            if (window == null) return 1.0;
            double actualHeight = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
            double baseHeight = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.Text671(), StringTable.Text672()), out var h) && h > 0 ? h : 1080;
            return (actualHeight > 0 && baseHeight > 0) ? actualHeight / baseHeight : 1.0;
        }

        /// <summary>
        /// The smaller axis is used so a font never grows beyond what the tighter dimension allows.
        /// Example: a 1280x1024 window against 1920x1080 gives min(0.667, 0.948) = 0.667.
        /// </summary>
        private double GetCurrentScale()
        {
            return Math.Min(GetCurrentScaleX(), GetCurrentScaleY());
        }

        /// <summary>
        /// Finds the monitor holding the window so positions are scaled against that screen. It
        /// returns null when there is no window or the lookup throws, and callers then use the
        /// primary screen size.
        /// </summary>
        private System.Windows.Forms.Screen ResolveTargetScreen(Window window)
        {
            try
            {
                if (window is null) return null;
                var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                return System.Windows.Forms.Screen.FromHandle(hwnd);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the canvas position to screen-size units before storing. Example: Left 640 in a
        /// 1280-wide window on a 1920-wide screen is stored as 960 with base width 1920.
        /// LoadSettings in the same window computes 960 × 1280 / 1920 = 640.
        /// </summary>
        private void SavePosition()
        {
            if (string.IsNullOrEmpty(ElementName)) return;
            var settings = SettingsDatabase.Instance;
            double left = Parent is Canvas ? Canvas.GetLeft(this) : 0;
            double top = Parent is Canvas ? Canvas.GetTop(this) : 0;

            // 寫入基準解析度
            var window = Window.GetWindow(this);
            double actualW = window?.ActualWidth > 0 ? window.ActualWidth : (window?.Width ?? 0);
            double actualH = window?.ActualHeight > 0 ? window.ActualHeight : (window?.Height ?? 0);
            var monitor = ResolveTargetScreen(window);
            double curScreenW = monitor?.Bounds.Width ?? SystemParameters.PrimaryScreenWidth;
            double curScreenH = monitor?.Bounds.Height ?? SystemParameters.PrimaryScreenHeight;

            // 換算到目前螢幕尺寸的座標，並記錄該尺寸為基準解析度
            if (actualW > 0 && actualH > 0 && curScreenW > 0 && curScreenH > 0)
            {
                left = left * curScreenW / actualW;
                top = top * curScreenH / actualH;
                // The base-resolution keys carry no ElementName. Every element's stored
                // coordinates and font size are therefore read against the screen size most
                // recently written here by any element.
                settings.SetSetting(StringTable.LookupString829(), curScreenW.ToString(StringTable.StringAt25()));
                settings.SetSetting(StringTable.Text671(), curScreenH.ToString(StringTable.StringAt25()));
            }
            
            // Position values use the default culture formatting; LoadSettings parses them with
            // the default culture too.
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.Text674(), left.ToString());
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.Text675(), top.ToString());
        }

        private void SaveVisibilityState()
        {
            if (string.IsNullOrEmpty(ElementName)) return;
            // LoadSettings treats any stored value other than StringAt2() as collapsed.
            SettingsDatabase.Instance.SetSetting(StringTable.Text673() + ElementName + StringTable.LookupString1119(), Visibility == Visibility.Visible ? StringTable.StringAt2() : StringTable.StringAt1());
        }

        private void SaveFontSettings()
        {
            if (string.IsNullOrEmpty(ElementName)) return;
            var settings = SettingsDatabase.Instance;
            string separator = StringTable.StringAt72();
            // Like the position, the size is stored in base-resolution units: SavePosition first
            // records the screen as the base, and dividing by the scale undoes LoadSettings' scaling.
            SavePosition();
            // Record layout is family, size, bold flag, italic flag, joined by the separator.
            // Example: FontSize 24 at scale 0.5 is stored as 48. Oblique is stored as 0, not as
            // italic.
            string fontSettings = $"{FontFamily.Source}{separator}{FontSize / GetCurrentScale()}{separator}{(FontWeight == FontWeights.Bold ? 1 : 0)}{separator}{(FontStyle == FontStyles.Italic ? 1 : 0)}";
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1178(), fontSettings);
        }

        /// <summary>
        /// Stores R, G and B without alpha. For a gradient this is the first stop's colour, which
        /// is what LoadSettings restores as the solid foreground.
        /// </summary>
        private void SaveColorSettings()
        {
            if (string.IsNullOrEmpty(ElementName)) return;
            var settings = SettingsDatabase.Instance;
            
            Color textColor = Colors.White;
            if (Foreground is SolidColorBrush solidBrush)
                textColor = solidBrush.Color;
            else if (Foreground is LinearGradientBrush gradientBrush && gradientBrush.GradientStops.Count > 0)
                textColor = gradientBrush.GradientStops[0].Color;
                
            string separator = StringTable.StringAt72();
            string colorString = $"{textColor.R}{separator}{textColor.G}{separator}{textColor.B}";
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1179(), colorString);
        }

        /// <summary>
        /// Writes the same key that SaveShadowSettings writes its style into.
        /// </summary>
        private void SaveShadowStyle(string style)
        {
            if (string.IsNullOrEmpty(ElementName)) return;
            SettingsDatabase.Instance.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1180(), style);
        }

        /// <summary>
        /// Convenience overload: white start at 45 degrees.
        /// </summary>
        private void SaveGradientSettings(bool enabled, Color endColor)
        {
            SaveGradientSettings(enabled, Colors.White, endColor, 45);
        }
        
        /// <summary>
        /// When disabled, the colour and angle keys are overwritten with StringAt4(). LoadSettings
        /// reads them only when the enabled key equals StringAt2().
        /// </summary>
        private void SaveGradientSettings(bool enabled, Color start, Color end, double angle)
        {
            if (string.IsNullOrEmpty(ElementName)) return;

            var settings = SettingsDatabase.Instance;
            string separator = StringTable.StringAt72();
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1181(), enabled ? StringTable.StringAt2() : StringTable.StringAt1());
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1182(), enabled ? $"{start.R}{separator}{start.G}{separator}{start.B}" : StringTable.StringAt4());
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1183(), enabled ? $"{end.R}{separator}{end.G}{separator}{end.B}" : StringTable.StringAt4());
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1175(), enabled ? angle.ToString(StringTable.StringAt25()) : StringTable.StringAt4());
        }

        /// <summary>
        /// The style key receives GetString1177() or GetString1176(). LoadSettings reads the
        /// colour, opacity, depth and blur keys back only for GetString1177().
        /// </summary>
        private void SaveShadowSettings(bool enabled, Color shadowColor, double opacity, double depth, double blur)
        {
            if (string.IsNullOrEmpty(ElementName)) return;

            var settings = SettingsDatabase.Instance;
            string separator = StringTable.StringAt72();
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1180(), enabled ? StringTable.GetString1177() : StringTable.GetString1176());
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1184(), $"{shadowColor.R}{separator}{shadowColor.G}{separator}{shadowColor.B}");
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1185(), opacity.ToString(StringTable.LookupString1100()));
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1186(), depth.ToString(StringTable.LookupString1100()));
            settings.SetSetting(StringTable.Text673() + ElementName + StringTable.GetString1187(), blur.ToString(StringTable.LookupString1100()));
        }

        /// <summary>
        /// The style is stored first so the shadow dialog's enabled check reflects it. The
        /// GetString1177() style uses the user's parameters, with Direction 270 placing the shadow
        /// straight below the text.
        /// </summary>
        private void ApplyShadow(string shadowStyle)
        {
            _shadowStyle = shadowStyle;

            if (shadowStyle == StringTable.GetString1176() || string.IsNullOrEmpty(shadowStyle))
            {
                Effect = null;
            }
            else if (shadowStyle == StringTable.GetString1177())
            {
                Effect = new DropShadowEffect
                {
                    Color = _shadowColor,
                    Opacity = _shadowOpacity,
                    ShadowDepth = _shadowDepth,
                    BlurRadius = _shadowBlur,
                    Direction = 270,
                };
            }
            else
            {
                // 其他樣式：黑色光暈
                double blur = shadowStyle == StringTable.GetString1188() ? 4 : (shadowStyle == StringTable.GetString1189() ? 18 : 10);
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    BlurRadius = blur,
                    ShadowDepth = shadowStyle == StringTable.GetString1188() ? 1 : 2,
                    Opacity = 0.8
                };
            }
        }

        /// <summary>
        /// Convenience overload: white start at 45 degrees.
        /// </summary>
        private void SetGradient(bool enabled, Color endColor)
        {
            SetGradient(enabled, Colors.White, endColor, 45);
        }

        /// <summary>
        /// Before a gradient replaces the foreground, the current colour (solid colour or first
        /// stop, else white) is kept in _savedSolidColor. Switching off restores it and then clears
        /// it, so a second switch-off without a saved colour leaves the gradient in place.
        /// </summary>
        private void SetGradient(bool enabled, Color startColor, Color endColor, double angle)
        {
            if (enabled)
            {
                // 在啟用漸層前，儲存當前的純色
                Color currentColor = Colors.White;
                if (Foreground is SolidColorBrush solidBrush)
                {
                    currentColor = solidBrush.Color;
                }
                else if (Foreground is LinearGradientBrush existingGradient && existingGradient.GradientStops.Count > 0)
                {
                    // 如果已經是漸層,保存第一個顏色
                    currentColor = existingGradient.GradientStops[0].Color;
                }
                _savedSolidColor = new SolidColorBrush(currentColor);

                // 創建渐变从起始顏色到結束顏色
                LinearGradientBrush newGradient = new LinearGradientBrush(startColor, endColor, angle);
                Foreground = newGradient;
            }
            else
            {
                // 恢復使用保存的純色
                if (_savedSolidColor != null)
                {
                    Foreground = _savedSolidColor;
                    _savedSolidColor = null;
                }
            }
        }

        /// <summary>
        /// Applies stored settings in this order: position, visibility, font, colour, shadow,
        /// gradient. The gradient comes last so SetGradient captures the just-loaded solid colour
        /// into _savedSolidColor.
        /// </summary>
        public void LoadSettings()
        {
            if (string.IsNullOrEmpty(ElementName)) return;
            var settings = SettingsDatabase.Instance;
            string leftStr = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.Text674(), StringTable.StringAt4());
            string topStr = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.Text675(), StringTable.StringAt4());
            double left, top;
            // If either coordinate is missing or unparsable, both fall back to the first recorded
            // layout position, with 0 for any NaN.
            if (!double.TryParse(leftStr, out left) || !double.TryParse(topStr, out top))
            {
                if (double.IsNaN(_initialLeft))
                {
                    this._initialLeft = Parent is Canvas c ? Canvas.GetLeft(this) : 0;
                    this._initialTop = Parent is Canvas c2 ? Canvas.GetTop(this) : 0;
                    if (double.IsNaN(_initialLeft)) _initialLeft = 0;
                    if (double.IsNaN(_initialTop)) _initialTop = 0;
                }
                left = _initialLeft;
                top = _initialTop;
            }

            if (Parent is Canvas canvas)
            {
                // Stored values are in base units, so they are multiplied back by window size over
                // base size; see the worked example in SavePosition.
                Canvas.SetLeft(this, left * GetCurrentScaleX());
                Canvas.SetTop(this, top * GetCurrentScaleY());
            }

            // Deferred to Loaded priority so the viewport check runs after layout has given the
            // control and window real sizes. It saves the position only if the check moved the
            // control.
            Dispatcher.BeginInvoke(new Action(EnforceViewport), DispatcherPriority.Loaded);

            // A missing key defaults to StringAt2(), so elements with no stored state start
            // visible.
            string visibleStr = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.LookupString1119(), StringTable.StringAt2());
            Visibility = visibleStr == StringTable.StringAt2() ? Visibility.Visible : Visibility.Collapsed;

            // 載入字體設置
            string fontStr = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1178(), StringTable.StringAt4());
            if (!string.IsNullOrEmpty(fontStr))
            {
                // Needs at least family, size and bold; the italic flag is optional. Example: a
                // stored size of 20 at scale 0.5 becomes 10 and is raised to the minimum of 12. A
                // parse failure keeps whatever assignments were already made.
                string[] fontParts = fontStr.Split('|');
                if (fontParts.Length >= 3)
                {
                    try
                    {
                        FontFamily = new System.Windows.Media.FontFamily(fontParts[0]);
                        FontSize = Math.Max(12, double.Parse(fontParts[1]) * GetCurrentScale());
                        FontWeight = int.Parse(fontParts[2]) == 1 ? FontWeights.Bold : FontWeights.Normal;
                        if (fontParts.Length >= 4)
                            FontStyle = int.Parse(fontParts[3]) == 1 ? FontStyles.Italic : FontStyles.Normal;
                    }
                    catch { }
                }
            }

            // 載入顏色設置
            string colorStr = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1179(), StringTable.StringAt4());
            if (!string.IsNullOrEmpty(colorStr))
            {
                string[] colorParts = colorStr.Split('|');
                // Exactly three byte parts are required. Anything else, or a value above 255,
                // leaves Foreground unchanged.
                if (colorParts.Length == 3)
                {
                    try
                    {
                        Color color = Color.FromRgb(
                            byte.Parse(colorParts[0]),
                            byte.Parse(colorParts[1]),
                            byte.Parse(colorParts[2])
                        );
                        Foreground = new SolidColorBrush(color);
                        // 初始化保存的純色
                        _savedSolidColor = new SolidColorBrush(color);
                    }
                    catch { }
                }
            }

            // 載入隨影設置
            string shadowStyle = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1180(), StringTable.StringAt4());
            if (!string.IsNullOrEmpty(shadowStyle))
            {
                // Only this style reads stored parameters; other styles use the fixed glow values
                // in ApplyShadow.
                if (shadowStyle == StringTable.GetString1177())
                {
                    _shadowColor = ParseColor(settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1184(), StringTable.StringAt42()), Colors.Black);
                    _shadowOpacity = ParseDouble(settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1185(), StringTable.StringAt36()), 0.5);
                    _shadowDepth = ParseDouble(settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1186(), StringTable.StringAt38()), 3);
                    _shadowBlur = ParseDouble(settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1187(), StringTable.StringAt40()), 5);
                }
                ApplyShadow(shadowStyle);
            }

            // 載入漸層設置
            bool gradientEnabled = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1181(), StringTable.StringAt4()) == StringTable.StringAt2();
            if (gradientEnabled)
            {
                Color startColor = ParseColor(settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1182(), StringTable.StringAt47()), Colors.White);
                string endColorStr = settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1183(), StringTable.StringAt49());
                double angle = ParseDouble(settings.GetSetting(StringTable.Text673() + ElementName + StringTable.GetString1175(), StringTable.GetString1190()), 45);
                
                string[] parts = endColorStr.Split('|');
                // The gradient is applied only if the end colour parses. The start colour falls
                // back to white and the angle to 45.
                if (parts.Length == 3 && byte.TryParse(parts[0], out byte er) && byte.TryParse(parts[1], out byte eg) && byte.TryParse(parts[2], out byte eb))
                {
                    Color endColor = Color.FromRgb(er, eg, eb);
                    SetGradient(true, startColor, endColor, angle);
                }
            }
        }

        /// <summary>
        /// Expects exactly three '|'-separated bytes. Example: "255|0|0" gives red, while "300|0|0"
        /// or "1|2" returns defaultColor.
        /// </summary>
        private static Color ParseColor(string colorStr, Color defaultColor)
        {
            string[] parts = colorStr.Split('|');
            if (parts.Length == 3 && byte.TryParse(parts[0], out byte r) && byte.TryParse(parts[1], out byte g) && byte.TryParse(parts[2], out byte b))
            {
                return Color.FromRgb(r, g, b);
            }
            return defaultColor;
        }

        private static double ParseDouble(string str, double defaultValue)
        {
            // Uses the current culture, matching how the values were formatted when saved.
            return double.TryParse(str, out double result) ? result : defaultValue;
        }

        /// <summary>
        /// Only the visibility is saved; the position stays stored and ShowElement brings the
        /// element back where it was.
        /// </summary>
        private void HideMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            SaveVisibilityState();
        }

        private void RestoreAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // An outside handler restores every element when one is assigned; otherwise only this
            // element is moved to the canvas origin.
            if (RestoreAllHandler is not null) RestoreAllHandler();
            else ResetPosition();
        }

        /// <summary>
        /// CenterIfOutOfView's boolean result decides whether to save, so an element already in
        /// view keeps its stored coordinates untouched.
        /// </summary>
        private void EnforceViewport()
        {
            if (ViewportGuard.CenterIfOutOfView(this)) SavePosition();
        }
    }
}
