/*
 * Holds, for each integer type from 0 to 7, a list of parameter definitions with ranges and string
 * defaults, and stores each type's chosen values as one JSON object in SettingsDatabase.
 * LoadPreset starts from the definitions' defaults and lets stored values override them.
 * SavePreset fills keys the caller left out with defaults before writing, and ResetPreset
 * overwrites the stored entry. The Get helpers read single values from such a dictionary and fall
 * back when a key is missing, empty or unparseable.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using App.Text;

namespace Carousel
{
    /// <summary>
    /// One editable parameter. Only Key and Default are read in this file: LoadPreset and
    /// SavePreset copy Default, unparsed, into the value dictionary, while Label, Type, Min, Max
    /// and Advanced are carried for other readers.
    /// </summary>
    public class SettingDefinition
    {
        /// <summary>
        /// Dictionary key for the value, and also the property name in the stored JSON snapshot.
        /// </summary>
        public string Key { get; set; } = StringTable.StringAt4();

        public string Label { get; set; } = StringTable.StringAt4();

        /// <summary>
        /// In presets, every Status.Done entry has no range and a StringAt1 or StringAt2 default,
        /// the two strings GetBool maps to false and true. Idle entries all have whole-number
        /// bounds, while Running entries include fractional ones such as 0.4 to 0.85.
        /// </summary>
        public Status Type { get; set; }

        /// <summary>
        /// Left at 0 for entries that set no range. Nothing here clamps a stored value into Min and
        /// Max.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }

        /// <summary>默认值(字符串形式)</summary>
        public string Default { get; set; } = StringTable.StringAt4();

        /// <summary>
        /// Set to true only on some entries and false otherwise.
        /// </summary>
        public bool Advanced { get; set; }
    }

    public static class PresetStore
    {
        /// <summary>
        /// Indexed by type number. Within one list each key comes from a different lookup, but the
        /// same key can recur across types with other bounds or defaults: LookupString1024 ranges
        /// from 200 to 2000 in type 1 and from 300 to 3000 in types 2 to 5. A type with no list
        /// here gets no defaults from LoadPreset or SavePreset, only stored values.
        /// </summary>
        public static readonly Dictionary<int, List<SettingDefinition>> presets = new()
        {
            [0] = new()
            {
                new() { Key = StringTable.LookupString1008(), Label = StringTable.LookupString1009(), Type = Status.Idle, Min = 30, Max = 200, Default = StringTable.LookupString1010() },
                new() { Key = StringTable.LookupString1011(), Label = StringTable.LookupString1012(), Type = Status.Done, Default = StringTable.StringAt1() },
                new() { Key = StringTable.LookupString1013(), Label = StringTable.LookupString1014(), Type = Status.Idle, Min = 200, Max = 2000, Default = StringTable.LookupString1015(), Advanced = true },
            },
            [1] = new()
            {
                new() { Key = StringTable.LookupString1016(), Label = StringTable.LookupString1017(), Type = Status.Idle, Min = 0, Max = 8, Default = StringTable.StringAt25() },
                new() { Key = StringTable.LookupString1018(), Label = StringTable.LookupString1019(), Type = Status.Idle, Min = 1, Max = 9, Default = StringTable.StringAt26() },
                new() { Key = StringTable.LookupString1011(), Label = StringTable.LookupString1020(), Type = Status.Done, Default = StringTable.StringAt1() },
                new() { Key = StringTable.LookupString1021(), Label = StringTable.LookupString1022(), Type = Status.Running, Min = 0.5, Max = 3, Default = StringTable.LookupString1023() },
                new() { Key = StringTable.LookupString1024(), Label = StringTable.LookupString1025(), Type = Status.Idle, Min = 200, Max = 2000, Default = StringTable.LookupString1026(), Advanced = true },
                new() { Key = StringTable.LookupString1027(), Label = StringTable.LookupString1028(), Type = Status.Idle, Min = 80, Max = 240, Default = StringTable.LookupString1029() },
            },
            [2] = new()
            {
                new() { Key = StringTable.LookupString1030(), Label = StringTable.LookupString1031(), Type = Status.Running, Min = 0.5, Max = 3, Default = StringTable.LookupString1023() },
                new() { Key = StringTable.LookupString1032(), Label = StringTable.LookupString1033(), Type = Status.Running, Min = 0.4, Max = 0.85, Default = StringTable.LookupString1034() },
                new() { Key = StringTable.LookupString1035(), Label = StringTable.LookupString1036(), Type = Status.Idle, Min = 800, Max = 4000, Default = StringTable.LookupString1037(), Advanced = true },
                new() { Key = StringTable.LookupString1038(), Label = StringTable.LookupString1039(), Type = Status.Done, Default = StringTable.StringAt2() },
                new() { Key = StringTable.LookupString1040(), Label = StringTable.LookupString1041(), Type = Status.Running, Min = 0.5, Max = 4, Default = StringTable.LookupString1042(), Advanced = true },
                new() { Key = StringTable.LookupString1024(), Label = StringTable.LookupString1025(), Type = Status.Idle, Min = 300, Max = 3000, Default = StringTable.LookupString1043(), Advanced = true },
            },
            [3] = new()
            {
                new() { Key = StringTable.LookupString1030(), Label = StringTable.LookupString1031(), Type = Status.Running, Min = 0.5, Max = 3, Default = StringTable.LookupString1023() },
                new() { Key = StringTable.LookupString1044(), Label = StringTable.LookupString1045(), Type = Status.Running, Min = 50, Max = 115, Default = StringTable.LookupString1046() },
                new() { Key = StringTable.LookupString1047(), Label = StringTable.LookupString1048(), Type = Status.Idle, Min = 2, Max = 5, Default = StringTable.StringAt38() },
                new() { Key = StringTable.LookupString1040(), Label = StringTable.LookupString1041(), Type = Status.Running, Min = 0.5, Max = 4, Default = StringTable.LookupString1042(), Advanced = true },
                new() { Key = StringTable.LookupString1035(), Label = StringTable.LookupString1036(), Type = Status.Idle, Min = 800, Max = 4000, Default = StringTable.LookupString1037(), Advanced = true },
                new() { Key = StringTable.LookupString1038(), Label = StringTable.LookupString1039(), Type = Status.Done, Default = StringTable.StringAt2() },
                new() { Key = StringTable.LookupString1024(), Label = StringTable.LookupString1025(), Type = Status.Idle, Min = 300, Max = 3000, Default = StringTable.LookupString1043(), Advanced = true },
            },
            [4] = new()
            {
                new() { Key = StringTable.LookupString1030(), Label = StringTable.LookupString1049(), Type = Status.Running, Min = 0.5, Max = 3, Default = StringTable.LookupString1050() },
                new() { Key = StringTable.LookupString1051(), Label = StringTable.LookupString1052(), Type = Status.Idle, Min = 10, Max = 100, Default = StringTable.LookupString1053(), Advanced = true },
                new() { Key = StringTable.LookupString1054(), Label = StringTable.LookupString1055(), Type = Status.Running, Min = 50, Max = 200, Default = StringTable.LookupString1056() },
                new() { Key = StringTable.LookupString1040(), Label = StringTable.LookupString1041(), Type = Status.Running, Min = 0.5, Max = 4, Default = StringTable.LookupString1057(), Advanced = true },
                new() { Key = StringTable.LookupString1024(), Label = StringTable.LookupString1025(), Type = Status.Idle, Min = 300, Max = 3000, Default = StringTable.LookupString1043(), Advanced = true },
            },
            [5] = new()
            {
                new() { Key = StringTable.LookupString1058(), Label = StringTable.LookupString1059(), Type = Status.Idle, Min = 20, Max = 200, Default = StringTable.LookupString1056() },
                new() { Key = StringTable.LookupString1060(), Label = StringTable.LookupString1061(), Type = Status.Idle, Min = 2, Max = 20, Default = StringTable.StringAt38() },
                new() { Key = StringTable.LookupString1062(), Label = StringTable.LookupString1063(), Type = Status.Idle, Min = 40, Max = 120, Default = StringTable.LookupString838() },
                new() { Key = StringTable.LookupString1064(), Label = StringTable.LookupString1065(), Type = Status.Running, Min = 0.5, Max = 3, Default = StringTable.LookupString1023(), Advanced = true },
                new() { Key = StringTable.LookupString1066(), Label = StringTable.LookupString1067(), Type = Status.Running, Min = 0.5, Max = 3, Default = StringTable.LookupString1023(), Advanced = true },
                new() { Key = StringTable.LookupString1040(), Label = StringTable.LookupString1041(), Type = Status.Running, Min = 0.5, Max = 4, Default = StringTable.LookupString1057(), Advanced = true },
                new() { Key = StringTable.LookupString1024(), Label = StringTable.LookupString1025(), Type = Status.Idle, Min = 300, Max = 3000, Default = StringTable.LookupString1043(), Advanced = true },
            },
            [6] = new()
            {
                new() { Key = StringTable.LookupString1068(), Label = StringTable.LookupString1069(), Type = Status.Idle, Min = 20, Max = 300, Default = StringTable.LookupString1010() },
                new() { Key = StringTable.LookupString1070(), Label = StringTable.LookupString1071(), Type = Status.Idle, Min = 200, Max = 3000, Default = StringTable.LookupString1072(), Advanced = true },
                new() { Key = StringTable.LookupString1011(), Label = StringTable.LookupString1012(), Type = Status.Done, Default = StringTable.StringAt1() },
                new() { Key = StringTable.LookupString1073(), Label = StringTable.LookupString1074(), Type = Status.Done, Default = StringTable.StringAt2() },
                new() { Key = StringTable.LookupString1075(), Label = StringTable.LookupString1076(), Type = Status.Done, Default = StringTable.StringAt2() },
            },
            [7] = new()
            {
                new() { Key = StringTable.LookupString1077(), Label = StringTable.LookupString1078(), Type = Status.Idle, Min = 0, Max = 100, Default = StringTable.StringAt25() },
                new() { Key = StringTable.LookupString1079(), Label = StringTable.LookupString1080(), Type = Status.Idle, Min = 100, Max = 3000, Default = StringTable.LookupString1081() },
                new() { Key = StringTable.LookupString1082(), Label = StringTable.LookupString1083(), Type = Status.Idle, Min = 10, Max = 100, Default = StringTable.LookupString1084(), Advanced = true },
                new() { Key = StringTable.LookupString1085(), Label = StringTable.LookupString1086(), Type = Status.Idle, Min = 200, Max = 2000, Default = StringTable.LookupString1015(), Advanced = true },
                new() { Key = StringTable.LookupString1087(), Label = StringTable.LookupString1088(), Type = Status.Done, Default = StringTable.StringAt2() },
                new() { Key = StringTable.LookupString1089(), Label = StringTable.LookupString1090(), Type = Status.Done, Default = StringTable.StringAt1() },
                new() { Key = StringTable.LookupString1091(), Label = StringTable.LookupString1092(), Type = Status.Done, Default = StringTable.StringAt2() },
            },
        };

        public static string GetPresetName(int lotteryType)
            => LabelTable.GetLabel(lotteryType);

        /// <summary>
        /// Gives one database entry per type: the LookupString1007 prefix followed by the number,
        /// e.g. that prefix plus "3" for type 3.
        /// </summary>
        public static string PresetKey(int lotteryType)
            => $"{StringTable.LookupString1007()}{lotteryType}";

        /// <summary>
        /// 读 lotteryType 对应的参数 dict（默认值 + 持久化值 override）
        /// </summary>
        public static Dictionary<string, string> LoadPreset(int lotteryType)
        {
            // A type with no definitions starts empty, so the result then holds only what was
            // stored.
            var defaults = new Dictionary<string, string>();
            if (presets.TryGetValue(lotteryType, out var defs))
                foreach (var d in defs) defaults[d.Key] = d.Default;

            // Stored values win over defaults, and keys absent from the definitions are kept too.
            // If the JSON is malformed, Deserialize throws before any overlay and the plain
            // defaults are returned.
            try
            {
                var json = SettingsDatabase.Instance.GetSetting(PresetKey(lotteryType), StringTable.StringAt4());
                if (!string.IsNullOrEmpty(json))
                {
                    var snap = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                    if (snap != null)
                        foreach (var kv in snap) defaults[kv.Key] = kv.Value;
                }
            }
            catch { }

            // A new dictionary is built on each call, so callers may change it without touching
            // presets.
            return defaults;
        }

        public static void SavePreset(int lotteryType, Dictionary<string, string> values)
        {
            // Copies values, so the caller's dictionary is left unchanged. A null values argument
            // throws here, outside the try.
            var merged = new Dictionary<string, string>(values);
            // Only missing keys are filled, and a key the caller set keeps its value even if that
            // value is empty. Example: saving just one of type 0's three keys stores all three,
            // the other two at their defaults.
            if (presets.TryGetValue(lotteryType, out var defs))
                foreach (var d in defs)
                    if (!merged.ContainsKey(d.Key)) merged[d.Key] = d.Default;

            // Serialization or write failures are ignored, and the caller gets no signal.
            try
            {
                SettingsDatabase.Instance.SetSetting(PresetKey(lotteryType),
                    JsonSerializer.Serialize(merged));
            }
            catch { }
        }

        /// <summary>重置 → 清除 DB 里的持久化 JSON，回落到默认值</summary>
        public static void ResetPreset(int lotteryType)
        {
            // Unlike LoadPreset and SavePreset, this call has no try, so a database exception
            // reaches the caller.
            SettingsDatabase.Instance.SetSetting(PresetKey(lotteryType), StringTable.StringAt4());
        }

        /// <summary>按 key + 类型取值（缺失或解析失败则返回默认）</summary>
        public static double GetDouble(Dictionary<string, string> dict, string key, double fallback)
        { return double.TryParse(GetString(dict, key, fallback.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture, out var v) ? v : fallback; }

        /// <summary>
        /// The fallback goes through ToString and is parsed back when the key is missing. A stored
        /// "1.5" fails integer parsing and yields fallback. This parses with the current culture;
        /// GetDouble parses with the invariant one, the form of the defaults.
        /// </summary>
        public static int GetInt(Dictionary<string, string> dict, string key, int fallback)
        { return int.TryParse(GetString(dict, key, fallback.ToString()), out var v) ? v : fallback; }

        /// <summary>
        /// A missing or empty key yields StringAt4 through GetString. Only an exact, case-sensitive
        /// match with StringAt2 gives true and with StringAt1 gives false; any other text returns
        /// fallback.
        /// </summary>
        public static bool GetBool(Dictionary<string, string> dict, string key, bool fallback)
        {
            var v = GetString(dict, key, StringTable.StringAt4());
            if (v == StringTable.StringAt2()) return true;
            if (v == StringTable.StringAt1()) return false;
            return fallback;
        }

        /// <summary>
        /// An empty stored string counts as missing, e.g. a value of "" with fallback "x" returns
        /// "x". A null dict throws.
        /// </summary>
        public static string GetString(Dictionary<string, string> dict, string key, string fallback)
        {
            return dict.TryGetValue(key, out var raw) && !string.IsNullOrEmpty(raw) ? raw : fallback;
        }
    }
}
