/*
 * Converts a path string into a small frozen BitmapImage for bindings. Decoded images are kept in
 * one static dictionary keyed by the resolved path, shared by every converter instance and guarded
 * by a lock. ClearCache empties it.
 */
using Carousel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// 图片路径转换器，用于绑定时将本地图片路径转为BitmapImage（带角色头像缓存）
    /// </summary>
    public class PathToImageConverter : IValueConverter
    {
        // 角色头像缓存：Key=图片路径，Value=已加载好的BitmapImage
        private static readonly Dictionary<string, BitmapImage> _avatarCache = new Dictionary<string, BitmapImage>();
        private static readonly object _cacheLock = new object();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 将路径解析为绝对路径
            var path = value as string;
            if (!string.IsNullOrEmpty(path))
            {
                // The resolved path is used for both the file check and the cache key.
                path = PathResolver.ResolvePath(path);
            }

            // A missing file gives null and is not cached, so it is tried again on the next
            // conversion.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            // 优先从缓存取
            lock (_cacheLock)
            {
                // The lock is released before decoding, so two threads may decode the same path at
                // once; the later one's image is the one stored.
                if (_avatarCache.TryGetValue(path, out var cached))
                    return cached;
            }

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path);
                // With both width and height set, the image is decoded to 50x35 whatever its
                // aspect ratio.
                image.DecodePixelWidth = 50;
                image.DecodePixelHeight = 35;
                // OnLoad reads the whole file during EndInit, so the file is not kept open
                // afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze(); // 冻结后可跨线程使用

                // 存入缓存
                lock (_cacheLock)
                {
                    _avatarCache[path] = image;
                }

                return image;
            }
            catch
            {
                // A failed decode returns null and is not cached.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only; ConvertBack always returns null.
            return null;
        }

        /// <summary>清空头像缓存</summary>
        public static void ClearCache()
        {
            lock (_cacheLock)
            {
                _avatarCache.Clear();
            }
        }
    }
}
