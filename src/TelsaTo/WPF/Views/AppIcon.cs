/*
 * Loads the application icon once, from a file under the base directory, and exposes it as a
 * shared frozen image. A missing file or any load error yields null.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using StringTable = App.Text.StringTable;

namespace TelsaTo.WPF.Views
{
    public static class AppIcon
    {
        public static ImageSource Source { get; } = Load();

        private static ImageSource Load()
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.StringAt20(), StringTable.StringAt21(), StringTable.StringAt22());
                if (!File.Exists(path)) return null;
                var bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open. Freeze
                // lets any thread use the image.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.UriSource = new Uri(path);
                bmp.EndInit();
                bmp.Freeze();
                return bmp;
            }
            catch { return null; }
        }
    }
}
