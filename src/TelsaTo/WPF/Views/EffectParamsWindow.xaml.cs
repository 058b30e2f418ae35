/*
 * Edits parameter presets for effect types 0 to 7. Choosing a type rebuilds the rows from that
 * type's definitions in PresetStore.presets, filled with the stored preset or each definition's
 * Default. Each input control built is also kept in _controlCache under its type and key. Confirm
 * walks that cache and saves one preset per type that was shown at least once, so types never
 * opened are not written. Reset restores the stored defaults for the current type and rebuilds its
 * rows.
 */
using Carousel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TelsaTo.WPF.Views
{
    public partial class EffectParamsWindow : Window
    {
        /// <summary>
        /// Index of the type whose rows are on screen; it is kept within 0..7 and is used both as
        /// the cache key and as the PresetStore id.
        /// </summary>
        private int _currentEffectId = 0;

        // 各效果类型的输入控件缓存（效果类型 → Key → 控件）
        private readonly Dictionary<int, Dictionary<string, FrameworkElement>> _controlCache = new Dictionary<int, Dictionary<string, FrameworkElement>>();

        public EffectParamsWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            LoadEffectTypes();
        }

        /// <summary>
        /// 加载效果类型下拉列表
        /// </summary>
        private void LoadEffectTypes()
        {
            EffectSelector.Items.Clear();
            // Eight labels are added for ids 0..7 in order, so a combo index equals the effect id.
            for (int i = 0; i <= 7; i++)
            {
                EffectSelector.Items.Add(LabelTable.GetLabel(i));
            }
            EffectSelector.SelectedIndex = 0;
        }

        /// <summary>
        /// 切换选择效果类型
        /// </summary>
        private void EffectTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after the items are
            // cleared, and there is then no type to build.
            if (EffectSelector.SelectedIndex < 0) return;
            // Clamped to 0..7 so that PresetStore is never indexed outside the eight types; an
            // index of 9 would become 7.
            _currentEffectId = Math.Max(0, Math.Min(7, EffectSelector.SelectedIndex));
            BuildParamControls();
        }

        /// <summary>
        /// 构建当前效果类型的参数控件
        /// </summary>
        private void BuildParamControls()
        {
            ParamsPanel.Children.Clear();

            // A type's control dictionary is created the first time it is shown and reused
            // afterwards; rebuilding overwrites its entries by key, so they always point at the
            // controls now on screen.
            if (!_controlCache.TryGetValue(_currentEffectId, out var cache))
            {
                cache = new Dictionary<string, FrameworkElement>();
                _controlCache[_currentEffectId] = cache;
            }

            var paramDefs = PresetStore.presets[_currentEffectId];
            // Values are read from the stored preset on every rebuild, so text typed for a type
            // and then left by switching away is replaced by the stored value when the user
            // returns.
            var currentParams = PresetStore.LoadPreset(_currentEffectId);

            foreach (var def in paramDefs)
            {
                var element = CreateParamRow(def, currentParams, cache);
                ParamsPanel.Children.Add(element);
            }
        }

        /// <summary>
        /// 创建单个参数行（标签 + 输入控件）
        /// </summary>
        private StackPanel CreateParamRow(SettingDefinition param, Dictionary<string, string> currentParams, Dictionary<string, FrameworkElement> cache)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };

            // 标签
            var label = new TextBlock
            {
                Text = param.Label + "：",
                Width = 230,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(40, 45, 50))
            };
            row.Children.Add(label);

            FrameworkElement control;
            // A key missing from the stored preset falls back to the definition's Default.
            var currentValue = currentParams.TryGetValue(param.Key, out string? cv) ? cv : param.Default;

            // Definitions whose Type is Status.Done get a checkbox, and every other Type gets a
            // text box.
            if (param.Type == Status.Done)
            {
                var cb = new CheckBox
                {
                     VerticalAlignment = VerticalAlignment.Center,
                     Margin = new Thickness(6, 0, 0, 0)
                };
                // Only the exact lowercase string "true" checks the box; "True" or "1" leave it
                // unchecked.
                cb.IsChecked = currentValue == "true";
                control = cb;
            }
            else
            {
                var tb = new TextBox
                {
                    Width = 90,
                    Height = 26,
                    VerticalAlignment = VerticalAlignment.Center
                };
                tb.Text = currentValue;
                control = tb;
            }

            row.Children.Add(control);
            // Controls are stored under param.Key; if two definitions share a key, the later
            // control replaces the earlier one and only its value is saved.
            cache[param.Key] = control;
            return row;
        }

        /// <summary>
        /// 恢复当前效果类型的默认值
        /// </summary>
        private void ResetDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // The store is reset first so that the rebuild below reads the default values rather
            // than the old ones.
            PresetStore.ResetPreset(_currentEffectId);
            // 清空该类型的控件缓存后重建
            if (_controlCache.ContainsKey(_currentEffectId))
            {
                // The cache is emptied before the rebuild refills it with the new controls.
                _controlCache[_currentEffectId].Clear();
            }
            BuildParamControls();
        }

        /// <summary>
        /// 确定
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            CollectAllParams();
            // Setting DialogResult on a modal window closes it; Cancel does the same with false
            // and saves nothing.
            DialogResult = true;
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// 从控件收集所有效果类型的参数并保存
        /// </summary>
        private void CollectAllParams()
        {
            // The cache holds only the types that were displayed, so only those presets are saved.
            foreach (var kv in _controlCache)
            {
                var newParams = new Dictionary<string, string>();
                foreach (var ctrl in kv.Value)
                {
                    if (ctrl.Value is TextBox tb)
                    {
                        // Blank text is saved as "0" and other text is trimmed, so " 12 " becomes
                        // "12".
                        newParams[ctrl.Key] = string.IsNullOrWhiteSpace(tb.Text) ? "0" : tb.Text.Trim();
                    }
                    else if (ctrl.Value is CheckBox cb)
                    {
                        // bool.ToString gives "True" or "False", and lowering it yields "true" or
                        // "false", the form the checkbox test reads back; an indeterminate (null)
                        // state is saved as "false".
                        newParams[ctrl.Key] = (cb.IsChecked ?? false).ToString().ToLower();
                    }
                }
                PresetStore.SavePreset(kv.Key, newParams);
            }
        }
    }
}
