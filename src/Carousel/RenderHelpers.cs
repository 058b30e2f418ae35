/*
 * Loads and caches frozen bitmaps by resolved path, maps ids to a fixed color palette, reads two
 * display settings, and builds clip geometry. Settings reads fall back to fixed results when the
 * settings store throws. GetAspectRatio goes through LoadImage, so measuring an image also caches
 * it, and ComputeFrameSize builds on that ratio. CreateShape asks UseRoundPhotos on every call, so
 * a settings change affects the next shape built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using App.Text;

namespace Carousel
{
    internal static class RenderHelpers
    {
        /// <summary>
        /// Keys are resolved paths compared without regard to case. A failed decode stores null,
        /// and TryGetValue then finds that null entry, so the file is never decoded again.
        /// </summary>
        private static readonly Dictionary<string, BitmapImage> imageCache =
            new Dictionary<string, BitmapImage>(StringComparer.OrdinalIgnoreCase);

        public static readonly Color[] palette =
        {
            Color.FromRgb(255, 96, 96),
            Color.FromRgb(102, 255, 128),
            Color.FromRgb(96, 160, 255),
            Color.FromRgb(255, 224, 96),
            Color.FromRgb(255, 96, 224),
            Color.FromRgb(96, 240, 255),
            Color.FromRgb(255, 160, 64),
            Color.FromRgb(176, 255, 96)
        };

        public static BitmapImage LoadImage(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;

            path = PathResolver.ResolvePath(path);
            // A missing file returns null without creating a cache entry, so it is loaded if it
            // appears later.
            if (!File.Exists(path)) return null;

            BitmapImage cached;
            if (imageCache.TryGetValue(path, out cached)) return cached;

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole file inside EndInit, so decode errors land in the catch
                // below. Freeze lets the single cached instance be shared by every caller.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.None;
                image.UriSource = new Uri(path, UriKind.Absolute);
                image.EndInit();
                image.Freeze();
                imageCache[path] = image;
                return image;
            }
            catch
            {
                imageCache[path] = null;
                return null;
            }
        }

        public static Color PaletteColor(int id)
        {
            // Negative ids map by magnitude: -11 gives 11 % 8 = 3, which is the fourth color.
            int index = Math.Abs(id) % palette.Length;
            return palette[index];
        }

        public static bool UseRoundPhotos()
        {
            try
            {
                // The same string is both the default and the value compared against, so an unset
                // setting counts as true, and so does any exception.
                return SettingsDatabase.Instance.GetSetting(StringTable.Text559(), StringTable.StringAt2()) == StringTable.StringAt2();
            }
            catch
            {
                return true;
            }
        }

        public static double GetAspectRatio(string path)
        {
            try
            {
                BitmapImage image = LoadImage(path);
                if (image == null || image.PixelWidth <= 0 || image.PixelHeight <= 0)
                    return 1.0;
                return (double)image.PixelWidth / image.PixelHeight;
            }
            catch
            {
                return 1.0;
            }
        }

        public static (double, double) ComputeFrameSize(string path, double size)
        {
            double ratio = GetAspectRatio(path);
            if (double.IsNaN(ratio) || ratio <= 0) ratio = 1.0;
            // The longer side gets size. Ratio 2.0 with size 200 gives (200, 100); ratio 0.5 gives
            // (100, 200).
            if (ratio >= 1.0)
                return (size, size / ratio);
            return (size * ratio, size);
        }

        public static Geometry CreateShape(double size)
        {
            return CreateShape(size, size);
        }

        public static Geometry CreateShape(double width, double height)
        {
            double w = Math.Max(1.0, width);
            double h = Math.Max(1.0, height);
            if (UseRoundPhotos())
            {
                // In round mode a non-square box gets a circle of the shorter side, centered in
                // the box.
                double diameter = Math.Min(w, h);
                return new EllipseGeometry(new Point(w / 2, h / 2), diameter / 2, diameter / 2);
            }
            // Otherwise corners are rounded by 14% of the shorter side, which is 30.8 for a 220
            // square.
            double cornerRadius = Math.Min(w, h) * 0.14;
            return new RectangleGeometry(new Rect(0, 0, w, h), cornerRadius, cornerRadius);
        }

        public static Mode GetRenderMode()
        {
            try
            {
                int value;
                // Any value that is not an integer naming a defined Mode member falls back to
                // default(Mode), as does an exception.
                return int.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.StringAt24(), StringTable.StringAt25()), out value)
                       && Enum.IsDefined(typeof(Mode), value)
                    ? (Mode)value
                    : default(Mode);
            }
            catch
            {
                return default(Mode);
            }
        }
    }
}
