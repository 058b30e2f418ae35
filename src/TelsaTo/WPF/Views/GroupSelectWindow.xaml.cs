/*
 * Lets the user limit a draw to chosen groups or leave it global. One checkbox is built for each
 * non-empty Effect2_Param value in Lottery_Red_Mode, and the boxes are pre-checked from the
 * incoming scope string. The all-groups box and the group boxes exclude each other through two
 * Checked handlers. Confirm stores DrawScope as either StringAt212 or the checked names joined by
 * commas.
 */
using App.Text;
using Carousel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Views
{
    public partial class GroupSelectWindow : Window
    {
        /// <summary>
        /// One box per group in query order; ConfirmButton_Click reads the group names back from
        /// their Content.
        /// </summary>
        private readonly List<CheckBox> _groupCheckBoxes = new List<CheckBox>();
        /// <summary>
        /// StringAt212 means every group. Any other value is a comma-joined list of group names.
        /// </summary>
        public string DrawScope { get; private set; } = StringTable.StringAt212();

        /// <summary>
        /// A null existingScope is treated as global.
        /// </summary>
        public GroupSelectWindow( string? existingScope)
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            LoadPoolOptions();
            LoadCurrentScope(existingScope);
        }

        /// <summary>
        /// 加载奖池配置选项
        /// </summary>
        private void LoadPoolOptions()
        {
            var db = SettingsDatabase.Instance;
            try
            {
                // The query is run without parameters.
                var dt = db.QueryDataTable("SELECT Effect2_Param FROM Lottery_Red_Mode", null);
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    // Values are trimmed, so empty or whitespace-only cells produce no checkbox.
                    var poolName = row["Effect2_Param"]?.ToString()?.Trim() ?? "未命名分组";
                    if (!string.IsNullOrEmpty(poolName))
                    {
                        var cb = new CheckBox
                        {
                            Content = poolName,
                            FontSize = 13,
                            Margin = new Thickness(0, 5, 0, 5),
                            Foreground = Brushes.Black
                        };
                        // Only Checked is handled, so unchecking every group does not re-check the
                        // all-groups box; Confirm treats that case as global instead.
                        cb.Checked += OnAnyChecked;
                        _groupCheckBoxes.Add(cb);
                        GroupsPanel.Children.Add(cb);
                    }
                }
            }
            catch
            {
                // 数据库读取失败则显示默认选项. Confirming is turned off, so the saved scope is not
                // replaced by global for want of the group boxes; closing keeps it.
                OkButton.IsEnabled = false;
            }

            // 无分组时显示提示
            if (_groupCheckBoxes.Count == 0)
            {
                // The hint is shown both when the query fails and when it returns no usable names.
                GroupsPanel.Children.Add(new TextBlock
                {
                    Text = "暂无配置选项，将按全局概率绘制",
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = Brushes.Gray,
                    FontSize = 12
                });
            }
        }

        /// <summary>
        /// 加载当前作用范围
        /// </summary>
        private void LoadCurrentScope(string? currentScope)
        {
            // 解析当前已选中的分组
            var selectedScopes = (currentScope ?? StringTable.StringAt212()).Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

            // 如果当前作用范围是"全局"，勾选全局
            if (currentScope == StringTable.StringAt212() || selectedScopes.Count == 0)
            {
                // Null, StringAt212, and text made only of commas or spaces all mean global.
                AllGroupsBox.IsChecked = true;
                // A global scope clears any group boxes.
                foreach (var cb in _groupCheckBoxes)
                {
                    cb.IsChecked = false;
                }
            }
            else
            {
                // 解除全局勾选
                AllGroupsBox.IsChecked = false;

                // 根据当前已选中的分组勾选对应奖池
                foreach (var cb in _groupCheckBoxes)
                {
                    string poolName = cb.Content?.ToString() ?? "";
                    // Matching is exact and case-sensitive, and scope names with no matching box
                    // are ignored; with only an "A" box, "A,B" checks just A.
                    cb.IsChecked = selectedScopes.Contains(poolName);
                }
            }
        }

        /// <summary>
        /// Unchecking group boxes here does not raise their Checked event, so OnAnyChecked does not
        /// undo the global choice.
        /// </summary>
        private void GlobalCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // 选中"全局"时，取消所有其他选项
            if (AllGroupsBox.IsChecked == true)
            {
                foreach (var cb in _groupCheckBoxes)
                {
                    cb.IsChecked = false;
                }
            }
        }

        private void OnAnyChecked(object sender, RoutedEventArgs e)
        {
            // 选中任意分组时，取消"全局"勾选
            if (AllGroupsBox.IsChecked == true)
            {
                // Setting the box to false raises Unchecked rather than Checked, so
                // GlobalCheckBox_Checked does not run and the group just chosen stays checked.
                AllGroupsBox.IsChecked = false;
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (AllGroupsBox.IsChecked == true)
            {
                DrawScope = StringTable.StringAt212();
            }
            else
            {
                var selected = _groupCheckBoxes
                    .Where(cb => cb.IsChecked == true)
                    .Select(cb => cb.Content?.ToString() ?? "")
                    .Where(s => s.Length > 0)
                    .ToList();
                // If nothing is checked the scope becomes global; with A and C checked it becomes
                // "A,C".
                DrawScope = selected.Count > 0
                    ? string.Join(",", selected)
                    : StringTable.StringAt212();
            }
            DialogResult = true;
            Close();
        }
    }
}
