/*
 * Keeps a font-size ratio and an optional text colour in memory and stores them in
 * SettingsDatabase under keys that carry the current scope, so each scope has its own pair. The
 * static constructor and SetScope refill the cached pair through Load. SetFontRatio, SetFontColor
 * and Reset change memory, write the database and then raise Changed so subscribers can re-read.
 * Zoom, line height and letter spacing are not cached and are read from the database on each call.
 * CreateTextBlock applies the cached ratio and colour, and MigrateScope copies stored values
 * between scopes without overwriting.
 */
using System;
using System.Windows.Media;
using App.Text;

namespace Carousel
{
    public static class FontSettings
    {
        private const string KeyFontSize  = "EffectFontSize";
        private const string KeyFontColor = "EffectFontColor";

        private static string _scope = StringTable.StringAt4();

        /// <summary>
        /// If an exception escaped a static constructor, every later use of the type would fail
        /// with TypeInitializationException. Failures are therefore swallowed, and the field
        /// initialisers' 1.0 and null stay in place.
        /// </summary>
        static FontSettings()
        {
            try { Load(); } catch { }
        }

        /// <summary>切换 scope —— 派生 key 自动带上后缀，并重读。</summary>
        public static void SetScope(string newScope)
        {
            _scope = newScope ?? StringTable.StringAt4();
            // Reloads so that FontRatio and FontColor match the new scope. Changed is not raised
            // here, so subscribers see the new values only when they read again.
            try { Load(); } catch { }
        }

        public static string Scope => _scope;

        /// <summary>把 sourceScope 的参数复制到 targetScope（目标已有值则不覆盖）。</summary>
        public static void MigrateScope(string sourceScope, string targetScope)
        {
            if (string.IsNullOrEmpty(sourceScope) || sourceScope == targetScope) return;
            // Any exception stops the copying silently, and copies already made stay. The cached
            // ratio and colour are not refreshed here, so when targetScope is the current scope
            // the values reach memory only after Load or SetScope.
            try
            {
                var db = SettingsDatabase.Instance;
                // The second and third suffixes are the base keys Load uses for the ratio and the
                // colour, so those move with the rest. The first suffix carries sub-keys and is
                // handled in its own branch.
                var suffixes = new[]
                {
                    StringTable.LookupString1093(),
                    StringTable.LookupString1094(),
                    StringTable.LookupString1095(),
                    StringTable.LookupString1096(),
                    StringTable.LookupString1097(),
                    StringTable.StringAt347(),
                };
                foreach (var suffix in suffixes)
                {
                    if (suffix == StringTable.LookupString1093())
                    {
                        foreach (var s in new[] {
                            StringTable.Text674(),
                            StringTable.Text675(),
                            StringTable.LookupString1098(),
                            StringTable.LookupString1099()
                        })
                        {
                            // Key layout is suffix, separator, scope, then sub-key. In the other
                            // branch it is the layout Scoped produces: the bare suffix for an empty
                            // scope, except the columns key, which its readers always build with
                            // the separator.
                            var source = suffix + StringTable.LookupString966() + sourceScope + s;
                            var target = suffix + StringTable.LookupString966() + targetScope + s;
                            var val = db.GetSetting(source, StringTable.StringAt4());
                            // Copies only when the source holds something other than the StringAt4
                            // default and the target still reads as that default, so a value
                            // already set in the target scope wins.
                            if (val != StringTable.StringAt4() && db.GetSetting(target, StringTable.StringAt4()) == StringTable.StringAt4()) db.SetSetting(target, val);
                        }
                    }
                    else
                    {
                        var srcKey = suffix + StringTable.LookupString966() + sourceScope;
                        var tgtKey = string.IsNullOrEmpty(targetScope) && suffix != StringTable.StringAt347() ? suffix : suffix + StringTable.LookupString966() + targetScope;
                        var srcVal = db.GetSetting(srcKey, StringTable.StringAt4());
                        if (srcVal != StringTable.StringAt4() && db.GetSetting(tgtKey, StringTable.StringAt4()) == StringTable.StringAt4())
                            db.SetSetting(tgtKey, srcVal);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Example: base key k with scope s gives k, then the LookupString966 separator, then s. A
        /// null or empty scope leaves k bare.
        /// </summary>
        private static string Scoped(string baseKey)
            => string.IsNullOrEmpty(_scope) ? baseKey : $"{baseKey}{StringTable.LookupString966()}{_scope}";

        private static double _fontRatio = 1.0;
        private static Color? _fontColor;
        public static double FontRatio => _fontRatio;

        public static void Load()
        {
            // On any database failure both cached values go back to 1.0 and null together, so a
            // half-loaded pair is never kept.
            try
            {
                var db = SettingsDatabase.Instance;
                var ratioStr = db.GetSetting(Scoped(StringTable.LookupString1094()), StringTable.StringAt26());
                // Parsed with the current culture. Unparseable text gives 1.0, and an out-of-range
                // value is clamped, e.g. "25" becomes 10.0 and "0" becomes 0.1.
                _fontRatio = double.TryParse(ratioStr, out var rv) ? Math.Clamp(rv, 0.1, 10.0) : 1.0;
                _fontColor = ParseColor(db.GetSetting(Scoped(StringTable.LookupString1095()), StringTable.StringAt4()));
            }
            catch { _fontRatio = 1.0; _fontColor = null; }
        }

        public static Color? FontColor      => _fontColor;

        public static void SetFontRatio(double ratio)
        {
            _fontRatio = Math.Clamp(ratio, 0.1, 10.0);
            // A failed write is ignored. The in-memory value and Changed still take effect, so the
            // change lasts only until the next Load reads the old stored value.
            try { SettingsDatabase.Instance.SetSetting(Scoped(StringTable.LookupString1094()), _fontRatio.ToString(StringTable.LookupString1100())); } catch { }
            RaiseChanged();
        }

        public static void SetFontColor(Color? color)
        {
            _fontColor = color;
            try
            {
                var db  = SettingsDatabase.Instance;
                var key = Scoped(StringTable.LookupString1095());
                // Only R, G and B are written, so alpha is lost and ParseColor rebuilds an opaque
                // colour. ParseColor splits on '|' and needs exactly three byte-valued parts.
                db.SetSetting(key, color.HasValue
                    ? $"{color.Value.R}{StringTable.StringAt72()}{color.Value.G}{StringTable.StringAt72()}{color.Value.B}"
                    : StringTable.StringAt4());
            }
            catch { }
            RaiseChanged();
        }

        public static void Reset()
        {
            _fontRatio = 1.0;
            _fontColor = null;
            try
            {
                var db = SettingsDatabase.Instance;
                db.SetSetting(Scoped(StringTable.LookupString1094()), StringTable.StringAt26());
                db.SetSetting(Scoped(StringTable.LookupString1095()), StringTable.StringAt4());
            }
            catch { }
            RaiseChanged();
        }

        private static Color? ParseColor(string value)
        {
            // Examples: "255|128|0" gives that RGB colour. "1|2" has too few parts and "256|0|0"
            // fails the byte parse, so both give null.
            if (string.IsNullOrWhiteSpace(value)) return null;
            var parts = value.Split('|');
            if (parts.Length != 3) return null;
            if (byte.TryParse(parts[0], out var r) && byte.TryParse(parts[1], out var g) && byte.TryParse(parts[2], out var b))
                return Color.FromRgb(r, g, b);
            return null;
        }

        // ---------------- 跨窗口通知（Changed 事件） ----------------
        public static event Action? Changed;

        /// <summary>
        /// Handlers run synchronously on the calling thread, in subscription order.
        /// </summary>
        public static void RaiseChanged() => Changed?.Invoke();

        // -------------------------------------------------
        public static double ScaleFontSize(double baseFontSize)
            => Math.Max(8.0, baseFontSize * _fontRatio);

        /// <summary>
        /// The key is LookupString1101 followed directly by Scope, with no separator as in Scoped.
        /// With a maximum of 3.0, a stored "4" gives 3.0 and "0.2" gives 0.5; unparseable text or a
        /// failure gives 1.0.
        /// </summary>
        public static double GetZoomRatio()
        {
            double ratio = 1.0;
            try
            {
                double r;
                if (double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.LookupString1101() + Scope, StringTable.LookupString1023()), out r))
                    ratio = Math.Max(0.5, Math.Min(GetMaxZoom(), r));
            }
            catch { }
            return ratio;
        }

        public static double GetMaxZoom()
            => GetMaxZoomForLevel(GetScopeKind(Scope));

        public static double GetMaxZoomForLevel(int scopeKind)
        {
            if (scopeKind == 0) return 5.0;
            if (scopeKind == 1) return 3.0;
            return 2.0;
        }

        /// <summary>
        /// Parses the text after the last StringAt345 marker as an int, so a scope ending in the
        /// marker and then "1" gives kind 1. No marker or a non-integer tail gives -1, which
        /// GetMaxZoomForLevel maps to 2.0.
        /// </summary>
        private static int GetScopeKind(string scope)
        {
            if (string.IsNullOrEmpty(scope)) return -1; // -1 = unknown/none
            var idx = scope.LastIndexOf(StringTable.StringAt345(), StringComparison.Ordinal);
            if (idx >= 0 && int.TryParse(scope.Substring(idx + StringTable.StringAt345().Length), out var kind))
                return kind;
            return -1;
        }
        /// <summary>
        /// Follows the GetZoomRatio pattern with its own key, but the upper bound is a fixed 2.0
        /// whatever the scope kind.
        /// </summary>
        public static double GetLineHeight()
        {
            double ratio = 1.0;
            try
            {
                double r;
                if (double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.LookupString1102() + Scope, StringTable.LookupString1023()), out r))
                    ratio = Math.Max(0.5, Math.Min(2.0, r));
            }
            catch { }
            return ratio;
        }

        public static double GetLetterSpacing()
        {
            double ratio = 1.0;
            try
            {
                double r;
                if (double.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.LookupString1103() + Scope, StringTable.LookupString1023()), out r))
                    ratio = Math.Max(0.5, Math.Min(2.0, r));
            }
            catch { }
            return ratio;
        }

        /// <summary>统一样式单元格构造器。
        /// 字体 = max(8, baseFontSize * FontRatio)。</summary>
        public static System.Windows.Controls.TextBlock CreateTextBlock(
            string text, double baseFontSize, System.Windows.Media.Brush fallbackBrush,
            double maxWidth = 0, System.Windows.FontWeight? fontWeight = null,
            System.Windows.TextAlignment alignment = System.Windows.TextAlignment.Center,
            double opacity = 1.0,
            bool applyColor = true)
        {
            var brush = applyColor && FontColor.HasValue
                ? new System.Windows.Media.SolidColorBrush(FontColor.Value)
                : fallbackBrush;
            // The size comes from ScaleFontSize, so base 12 at ratio 0.5 gives 6, which is raised
            // to the 8 minimum. Weight is bold unless one is passed.
            var block = new System.Windows.Controls.TextBlock
            {
                Text = text,
                FontSize = ScaleFontSize(baseFontSize),
                FontWeight = fontWeight ?? System.Windows.FontWeights.Bold,
                Foreground = brush,
                TextAlignment = alignment,
                TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
                TextWrapping = System.Windows.TextWrapping.NoWrap,
                Opacity = opacity
            };
            if (maxWidth > 0)
                block.MaxWidth = maxWidth;
            // The full text is also set as the tooltip, because NoWrap with character ellipsis can
            // cut it off on screen.
            System.Windows.Controls.ToolTipService.SetToolTip(block, text);
            return block;
        }
    }

}
