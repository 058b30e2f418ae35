/*
 * Builds a small frozen bitmap of a version string, which XorCodec decodes from the string table,
 * drawn as 12-unit bold italic white text.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using App.Text;

namespace Carousel;

/// <summary>
/// 渲染版本水印。
/// </summary>
public static class WatermarkRenderer
{
    public static BitmapSource CreateWatermark()
    {
        // XOR 解码版本号
        var version = XorCodec.DecodeText(StringTable.LookupString960());

        // Render FormattedText to BitmapSource
        DrawingVisual drawingVisual = new DrawingVisual();
        FormattedText formattedText;
        using (DrawingContext ctx = drawingVisual.RenderOpen())
        {
            formattedText = new FormattedText(
                version,
                System.Globalization.CultureInfo.GetCultureInfo(StringTable.LookupString961()),
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily(StringTable.StringAt71()), FontStyles.Italic,
                    FontWeights.Bold, FontStretches.Normal),
                12,
                Brushes.White,
                1.0);
            // The text sits 2 units in from the top-left. The bitmap adds 8 to the text width and
            // 5 to its height, leaving margin on the right and bottom.
            ctx.DrawText(formattedText, new System.Windows.Point(2, 2));
        }
        int wmWidth = (int)formattedText.Width + 8;
        int wmHeight = (int)formattedText.Height + 5;
        if (wmWidth < 1) wmWidth = 1;
        if (wmHeight < 1) wmHeight = 1;
        // At 96 DPI one device-independent unit maps to one pixel, so the measured text size is
        // used directly as the pixel size.
        RenderTargetBitmap rtb = new RenderTargetBitmap(wmWidth, wmHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
        rtb.Render(drawingVisual);
        // Freezing makes the bitmap read-only, so it can be used from threads other than the one
        // that rendered it.
        rtb.Freeze();
        return rtb;
    }
}
