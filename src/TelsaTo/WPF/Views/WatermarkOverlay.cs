/*
 * Draws one watermark image in the top-right corner of the content it overlays, at 60% opacity.
 * The image is created once for the type and shared by every instance; if creating it throws,
 * nothing is drawn. The element ignores input, so clicks reach the content beneath. It redraws on
 * resize and whenever ShowWatermark changes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// 极简烟印水印覆盖层 - 完全自绘实现
    /// </summary>
    public class WatermarkOverlay : FrameworkElement
    {
        public static readonly DependencyProperty ShowWatermarkProperty =
            DependencyProperty.Register(global::App.Text.StringTable.LookupString811(), typeof(bool), typeof(WatermarkOverlay),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly ImageSource? _logoSource = LoadLogo();

        private static ImageSource? LoadLogo()
        {
            try
            {
                return global::Carousel.WatermarkRenderer.CreateWatermark();
            }
            catch { return null; }
        }

        public bool ShowWatermark
        {
            get => (bool)GetValue(ShowWatermarkProperty);
            set => SetValue(ShowWatermarkProperty, value);
        }

        public WatermarkOverlay()
        {
            IsHitTestVisible = false;
            Focusable = false;
            // A change in ActualWidth moves the logo's x position, so a resize must run OnRender
            // again.
            SizeChanged += (s, e) => InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (!ShowWatermark || _logoSource == null) return;

            var w = ActualWidth;
            var h = ActualHeight;
            if (w < 1 || h < 1) return;

            // Logo 尺寸
            var logoW = _logoSource.Width;
            var logoH = _logoSource.Height;
            if (logoW < 1 || logoH < 1) return;

            // 右上角位置：水平靠右、垂直靠上
            const double padding = 14.0;
            const double topMargin = 10.0;
            // For example, a width of 800 and a logo width of 120 give x = 800 - 120 - 14 = 666.
            // An overlay narrower than the logo plus padding gives a negative x, which is clamped
            // to 0.
            double x = w - logoW - padding;
            double y = topMargin;
            if (x < 0) x = 0;

            // 半透明层
            dc.PushOpacity(0.6);
            dc.DrawImage(_logoSource, new Rect(x, y, logoW, logoH));
            // Pop removes the pushed opacity so it does not affect later drawing in this context.
            dc.Pop();
        }
    }
}
