/*
 * Masks a name for display when a setting turns masking on, keeping a configurable number of
 * leading and trailing characters and replacing the middle with asterisks. Any failure, including
 * a settings read error, returns the name unchanged.
 */
using App.Text;

namespace Carousel
{
    public static class NameMasker
    {
        public static string MaskName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name ?? StringTable.StringAt4();
            try
            {
                var settings = SettingsDatabase.Instance;
                if (settings.GetSetting(StringTable.Text556(), StringTable.StringAt1()) != StringTable.StringAt2()) return name;
                int head, tail;
                head = int.TryParse(settings.GetSetting(StringTable.Text557(), StringTable.StringAt38()), out var h) ? h : 3;
                tail = int.TryParse(settings.GetSetting(StringTable.Text558(), StringTable.Text484()), out var t) ? t : 4;
                if (head < 0) head = 0;
                if (tail < 0) tail = 0;
                // With head 3 and tail 4, an 11-character name keeps its first 3 and last 4
                // characters around 4 asterisks, while a name of 7 or fewer characters comes back
                // whole.
                if (name.Length <= head + tail) return name;
                int maskCount = name.Length - head - tail;
                return name.Substring(0, head) + new string('*', maskCount) + name.Substring(name.Length - tail);
            }
            catch
            {
                return name;
            }
        }
    }
}
