/*
 * A button the user can drag around its Canvas parent, with its position, visibility, size and
 * font persisted per ElementName in the settings database. A mouse press captures the pointer and
 * each move places the button under it. On release, a real drag saves the position and suppresses
 * Click; anything else falls through to a normal click. Positions are saved in screen-resolution
 * coordinates alongside the screen size as a base, and RestorePosition scales them by the
 * actual-window-to-base ratio. The context menu hides the button or passes a restore-all request
 * to an injected handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Controls;

/// <summary>
/// 可拖动的按钮
/// </summary>
public class DraggableButton : System.Windows.Controls.Button
{
    /// <summary>
    /// This fallback position is used when stored values do not parse. It is taken from the Canvas
    /// position the first time that happens and then kept.
    /// </summary>
    private double? _layoutLeft;
    private double? _layoutTop;
    /// <summary>
    /// The layout size and font size, captured once like the position, so each restore (a resize,
    /// the next prize) scales them afresh rather than the values an earlier restore scaled.
    /// </summary>
    private double? _layoutFontSize;
    private double _layoutWidth;
    private double _layoutHeight;
    private Point _dragStart;
    /// <summary>
    /// _dragStart is the grab offset inside the button, while _pressPoint is the press position in
    /// the parent, used only for the threshold test.
    /// </summary>
    private Point _pressPoint;
    private bool _isDragging;
    private bool _hasDragMoved;
    private string _elementName;
    private ContextMenu _menu;
    private Action _restoreAllHandler;

    public string ElementName
    {
        get => _elementName;
        set
        {
            // Setting the name rebuilds the context menu, replacing the one made in the
            // constructor. With a null or empty name, every save and restore method returns at
            // once.
            _elementName = value;
            InitializeMenu();
        }
    }

    /// <summary>
    /// 外部注入的"全部恢复默认"处理器。
    /// 由容器（主窗口）统一管理所有可拖动控件的恢复，避免每个控件重复实现。
    /// </summary>
    public Action RestoreAllHandler
    {
        get => _restoreAllHandler;
        set => _restoreAllHandler = value;
    }

    public DraggableButton()
    {
        InitializeMenu();
    }

    private void InitializeMenu()
    {
        _menu = new ContextMenu();
        var restoreItem = new MenuItem { Header = "恢复设置" };
        restoreItem.Click += RestoreItem_Click;
        _menu.Items.Add(restoreItem);

        var restoreAllItem = new MenuItem { Header = "全部恢复默认" };
        restoreAllItem.Click += RestoreAllItem_Click;
        _menu.Items.Add(restoreAllItem);

        ContextMenu = _menu;
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        _isDragging = true;
        _hasDragMoved = false;
        _dragStart = e.GetPosition(this);
        _pressPoint = e.GetPosition(Parent as IInputElement);
        // Capture keeps move and release events coming here even after the pointer leaves the
        // button. Marking the event handled stops it from bubbling to the parent.
        CaptureMouse();
        e.Handled = true;
    }

    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        base.OnMouseMove(e);

        if (_isDragging)
        {
            var pos = e.GetPosition(Parent as IInputElement);
            var dx = pos.X - _dragStart.X;
            var dy = pos.Y - _dragStart.Y;

            // The button follows the pointer from the first move. The system drag threshold, measured
            // from the press point, only decides whether the release counts as a drag or a click.
            if (!_hasDragMoved)
            {
                if (Math.Abs(pos.X - _pressPoint.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(pos.Y - _pressPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    _hasDragMoved = true;
                }
            }

            if (Parent is Canvas)
            {
                // Subtracting the grab offset keeps the grabbed point under the pointer. For
                // example, pressing at 30,10 inside the button and moving to 230,110 on the Canvas
                // puts its top-left at 200,100.
                Canvas.SetLeft(this, dx);
                Canvas.SetTop(this, dy);
            }
        }
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (_isDragging && _hasDragMoved)
        {
            _isDragging = false;
            ReleaseMouseCapture();
            // The viewport check runs before saving, so the stored coordinates are the ones it
            // leaves in place.
            ViewportGuard.CenterIfOutOfView(this);
            SavePosition();

            // 阻止拖动结束后触发Click事件
            e.Handled = true;
            return;
        }

        // A press and release that never crossed the threshold reaches the base Button handler,
        // which raises Click as usual.
        _isDragging = false;
        base.OnMouseLeftButtonUp(e);
        ReleaseMouseCapture();
    }

    protected override void OnLostMouseCapture(System.Windows.Input.MouseEventArgs e)
    {
        base.OnLostMouseCapture(e);
        // A capture lost before the release (another window takes focus) ends the drag.
        _isDragging = false;
    }

    /// <summary>
    /// 将位置重置到原点并保存
    /// </summary>
    private void ResetPosition()
    {
        if (Parent is Canvas)
        {
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
            SavePosition();
        }
    }

    /// <summary>
    /// 显示按钮，并保存可见状态和位置
    /// </summary>
    public void Show()
    {
        Visibility = Visibility.Visible;
        SaveVisibility();
        SavePosition();
    }

    /// <summary>
    /// 整个布局的拉伸比例（实际窗口/基准分辨率），取宽高的最小值。
    /// </summary>
    private double ComputeLayoutScale()
    {
        // Taking the smaller ratio keeps proportions. For example, a 1280 x 1080 window against a
        // 1920 x 1080 base gives min(0.667, 1.0) = 0.667.
        return Math.Min(ComputeScaleX(), ComputeScaleY());
    }

    private double ComputeScaleX()
    {
        var window = Window.GetWindow(this);
        if (window == null)
        {
            return 1.0;
        }

        // Before the first layout pass ActualWidth is 0, so the declared Width is used instead. A
        // base that is unparsable or not positive falls back to 1920, so a 960-wide window then
        // yields 0.5.
        var actualW = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
        var baseW = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.LookupString829(), StringTable.LookupString830()), out var bw) && bw > 0
            ? bw
            : 1920.0;

        if (actualW <= 0 || baseW <= 0)
        {
            return 1.0;
        }

        return actualW / baseW;
    }

    private double ComputeScaleY()
    {
        var window = Window.GetWindow(this);
        if (window == null)
        {
            return 1.0;
        }

        var actualH = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
        var baseH = double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.Text671(), StringTable.Text672()), out var bh) && bh > 0
            ? bh
            : 1080.0;

        if (actualH <= 0 || baseH <= 0)
        {
            return 1.0;
        }

        return actualH / baseH;
    }

    /// <summary>
    /// 获取窗口所在的显示器对象，用于读取真实屏幕分辨率
    /// </summary>
    private System.Windows.Forms.Screen GetCurrentScreen(Window window)
    {
        // Any failure here yields null, and SavePosition then falls back to the primary screen
        // size.
        try
        {
            if (window == null) return null;
            var hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            return System.Windows.Forms.Screen.FromHandle(hwnd);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// 持久化按钮当前位置。
    /// </summary>
    private void SavePosition()
    {
        if (string.IsNullOrEmpty(_elementName))
        {
            return;
        }

        var settingManager = SettingsDatabase.Instance;
        var x = Parent is Canvas ? Canvas.GetLeft(this) : 0;
        var y = Parent is Canvas ? Canvas.GetTop(this) : 0;

        // 先将视觉绝对位置反向处理：去掉窗口等比缩放
        var window = Window.GetWindow(this);
        var actualWidth = window != null && window.ActualWidth > 0 ? window.ActualWidth : window?.Width ?? 0;
        var actualHeight = window != null && window.ActualHeight > 0 ? window.ActualHeight : window?.Height ?? 0;

        var currentScreen = GetCurrentScreen(window);
        var screenWidth = currentScreen?.Bounds.Width ?? SystemParameters.PrimaryScreenWidth;
        var screenHeight = currentScreen?.Bounds.Height ?? SystemParameters.PrimaryScreenHeight;

        // 换算到屏幕分辨率坐标（屏幕 / 实际窗口）
        if (actualWidth > 0 && actualHeight > 0 && screenWidth > 0 && screenHeight > 0)
        {
            // As a round trip: left 100 in a 960-wide window on a 1920-wide screen is stored as
            // 200 with a base of 1920. RestorePosition then computes 200 x 960 / 1920 = 100.
            x = x * screenWidth / actualWidth;
            y = y * screenHeight / actualHeight;

            // 同步更新基准分辨率
            settingManager.SetSetting(StringTable.LookupString829(), screenWidth.ToString(StringTable.StringAt25()));
            settingManager.SetSetting(StringTable.Text671(), screenHeight.ToString(StringTable.StringAt25()));
        }

        // Each key joins the element name between fixed parts, one key per coordinate, and
        // RestorePosition reads back the same keys.
        settingManager.SetSetting($"{StringTable.Text673()}{_elementName}{StringTable.Text674()}", x.ToString());
        settingManager.SetSetting($"{StringTable.Text673()}{_elementName}{StringTable.Text675()}", y.ToString());
    }

    /// <summary>
    /// 保存可见状态到设置
    /// </summary>
    private void SaveVisibility()
    {
        if (string.IsNullOrEmpty(_elementName))
        {
            return;
        }

        var settingManager = SettingsDatabase.Instance;
        settingManager.SetSetting($"{StringTable.Text673()}{_elementName}{StringTable.LookupString1119()}",
            Visibility == Visibility.Visible ? StringTable.StringAt2() : StringTable.StringAt1());
    }

    /// <summary>
    /// 从设置加载位置和可见状态
    /// </summary>
    public void RestorePosition()
    {
        if (string.IsNullOrEmpty(_elementName))
        {
            return;
        }

        var settingManager = SettingsDatabase.Instance;
        var leftStr = settingManager.GetSetting($"{StringTable.Text673()}{_elementName}{StringTable.Text674()}", StringTable.StringAt4());
        var topStr = settingManager.GetSetting($"{StringTable.Text673()}{_elementName}{StringTable.Text675()}", StringTable.StringAt4());

        double left, top;
        // If either coordinate fails to parse, both fall back to the layout position. An unset
        // Canvas value (NaN) counts as 0.
        if (!double.TryParse(leftStr, out left) || !double.TryParse(topStr, out top))
        {
            if (_layoutLeft == null)
            {
                _layoutLeft = Parent is Canvas ? Canvas.GetLeft(this) : 0;
                _layoutTop = Parent is Canvas ? Canvas.GetTop(this) : 0;
                if (double.IsNaN(_layoutLeft.Value)) _layoutLeft = 0;
                if (double.IsNaN(_layoutTop.Value)) _layoutTop = 0;
            }

            left = _layoutLeft.Value;
            top = _layoutTop.Value;
        }

        // Each axis is scaled by its own ratio here, unlike the size below, which uses the smaller
        // ratio for both.
        if (Parent is Canvas)
        {
            // 读取时按实际窗口与基准分辨率的比例换算
            Canvas.SetLeft(this, left * ComputeScaleX());
            Canvas.SetTop(this, top * ComputeScaleY());
        }

        var visibility = settingManager.GetSetting($"{StringTable.Text673()}{_elementName}{StringTable.LookupString1119()}", StringTable.StringAt2());
        // The default passed to GetSetting equals the visible marker, so an element with no stored
        // state is shown.
        Visibility = visibility == StringTable.StringAt2() ? Visibility.Visible : Visibility.Collapsed;

        var factor = ComputeLayoutScale();
        // Sizes are captured on the first restore only. For example, font 16 at factor 0.5 is
        // raised to the floor of 12, and a later restore at factor 1 returns it to 16.
        if (_layoutFontSize == null)
        {
            _layoutWidth = Width;
            _layoutHeight = Height;
            _layoutFontSize = FontSize;
        }

        // 应用缩放：对宽高和字体尺寸进行等比缩放。
        // 拉伸时给底限保护：高度不低于 36，宽度不低于 60，字体不低于 12，保证显示清晰。
        if (factor > 0 && System.Math.Abs(factor - 1.0) > 0.001)
        {
            // Sizes scale by the smaller axis ratio, with floors. For example, a factor of 0.5 on
            // a width of 100 gives 60, not 50. Ratios within 0.001 of 1 keep the layout sizes.
            Width = System.Math.Max(60, _layoutWidth * factor);
            Height = System.Math.Max(36, _layoutHeight * factor);
            FontSize = System.Math.Max(12, _layoutFontSize.Value * factor);
        }
        else
        {
            Width = _layoutWidth;
            Height = _layoutHeight;
            FontSize = _layoutFontSize.Value;
        }

        // 布局完成后再检查一次视口，位置被修正时保存。
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (ViewportGuard.CenterIfOutOfView(this))
            {
                SavePosition();
            }
        }), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>
    /// 隐藏按钮并保存可见状态
    /// </summary>
    private void RestoreItem_Click(object sender, RoutedEventArgs e)
    {
        // Only the visibility changes and is stored; position and size stay as they are, and later
        // restores keep the button collapsed.
        Visibility = Visibility.Collapsed;
        SaveVisibility();
    }

    /// <summary>
    /// 全部恢复默认
    /// </summary>
    private void RestoreAllItem_Click(object sender, RoutedEventArgs e)
    {
        // Without an injected handler only this button resets. On a Canvas it moves to 0,0 and
        // that position is saved; outside a Canvas nothing changes.
        if (RestoreAllHandler != null)
        {
            RestoreAllHandler();
        }
        else
        {
            // 兜底：未被注入时退化为单元素重置（保证独立使用时不报错）
            ResetPosition();
        }
    }
}
