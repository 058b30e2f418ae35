/*
 * Dialog built entirely in code that asks which worksheet column holds nicknames, optionally which
 * column holds a group, and which row the data starts on. The column choices are labelled from the
 * header text in row 1 and are limited to the first ten columns. After ShowDialog the caller reads
 * NameColumnIndex, GroupColumnIndex and StartRow, which turn combo indexes into 1-based column
 * numbers and parse the row text.
 */
using ClosedXML.Excel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// Excel列选择对话框
    /// </summary>
    public class ExcelColumnSelectionDialog : Window
    {
        private ComboBox _nameColumnComboBox;  // 从1开始：第1列、第2列、第3列...
        private ComboBox _groupColumnComboBox; // 0=不导入分组，其余依次为第2列起
        private TextBox _startRowTextBox;      // 起始行号，默认2
        private bool _isUserType;              // 是否需要显示分组列选项

        /// <summary>
        /// 获取选择的昵称列号（从1开始）
        /// </summary>
        public int NameColumnIndex => _nameColumnComboBox?.SelectedIndex + 1 ?? 1;

        /// <summary>
        /// 获取选择的分组列号（从1开始），0=不导入分组，从1开始表示第1列
        /// </summary>
        public int GroupColumnIndex => _isUserType && _groupColumnComboBox != null && _groupColumnComboBox.SelectedIndex > 0
            ? _groupColumnComboBox.SelectedIndex + 1
            : 0;

        /// <summary>
        /// 获取起始行号
        /// </summary>
        public int StartRow
        {
            get
            {
                // Empty or non-numeric text falls back to 2, and any parsed number is returned
                // unchanged: "abc" gives 2, "5" gives 5 and "-1" gives -1.
                if (!int.TryParse(_startRowTextBox?.Text, out var val))
                    return 2;
                return val;
            }
        }

        /// <summary>
        /// colCount comes from the caller; the worksheet is read only for the row-1 header labels.
        /// </summary>
        public ExcelColumnSelectionDialog(IXLWorksheet worksheet, int colCount, bool isUserType)
        {
            _isUserType = isUserType;
            InitializeDialog(worksheet, colCount);
        }

        private void InitializeDialog(IXLWorksheet worksheet, int colCount)
        {
            Title = "Excel列选择";
            Width = 420;
            // The window is made taller only when the extra group label and combo are added.
            Height = _isUserType ? 300 : 240;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            // 浅色主题背景
            Background = new SolidColorBrush(Color.FromRgb(245, 247, 250));

            StackPanel mainPanel = new StackPanel { Margin = new Thickness(15) };

            // 昵称列选择
            mainPanel.Children.Add(new TextBlock
            {
                Text = "选择昵称列:",
                Margin = new Thickness(0, 5, 0, 5),
                Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50))
            });

            _nameColumnComboBox = new ComboBox
            {
                Height = 28,
                Margin = new Thickness(0, 0, 0, 10)
            };

            // 只显示前10列，从1开始
            int showColumns = Math.Min(colCount, 10);
            // Entry i stands for column i+1, which NameColumnIndex reverses; for example,
            // SelectedIndex 2 gives column 3.
            for (int col = 1; col <= showColumns; col++)
            {
                var cell = worksheet.Cell(1, col);
                // The header cell's text is trimmed, and an empty header shows only the column
                // number.
                string header = cell.GetString().Trim();
                string displayName = !string.IsNullOrEmpty(header)
                    ? $"第{col}列: {header}"
                    : $"第{col}列";
                _nameColumnComboBox.Items.Add(displayName);
            }
            _nameColumnComboBox.SelectedIndex = 0;
            mainPanel.Children.Add(_nameColumnComboBox);

            // 分组列选择（仅用户类型）
            if (_isUserType)
            {
                // 分组列选择
                mainPanel.Children.Add(new TextBlock
                {
                    Text = "选择分组列（可选）:",
                    Margin = new Thickness(0, 5, 0, 5),
                    Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50))
                });

                _groupColumnComboBox = new ComboBox
                {
                    Height = 28,
                    Margin = new Thickness(0, 0, 0, 10)
                };

                // Index 0 means no group. The list then starts at column 2, so index k stands for
                // column k+1 (index 1 is column 2), matching GroupColumnIndex. Column 1 is never
                // offered as a group column.
                _groupColumnComboBox.Items.Add("不导入分组");

                // 只显示前10列，从第2列开始
                for (int col = 2; col <= showColumns; col++)
                {
                    var cell = worksheet.Cell(1, col);
                    string header = cell.GetString().Trim();
                    string displayName = !string.IsNullOrEmpty(header)
                        ? $"第{col}列: {header}"
                        : $"第{col}列";
                    _groupColumnComboBox.Items.Add(displayName);
                }

                _groupColumnComboBox.SelectedIndex = 0;
                mainPanel.Children.Add(_groupColumnComboBox);
            }

            // 起始行号选择
            mainPanel.Children.Add(new TextBlock
            {
                Text = "起始行号（第n行开始导入用户数据）:",
                Margin = new Thickness(0, 5, 0, 5),
                Foreground = new SolidColorBrush(Color.FromRgb(40, 45, 50))
            });

            // The default "2" matches the fallback in StartRow and skips the header row.
            _startRowTextBox = new TextBox
            {
                Text = "2", // 默认从第2行开始（第1行为表头）
                Height = 28,
                Width = 60,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 15)
            };
            mainPanel.Children.Add(_startRowTextBox);

            // 按钮
            StackPanel buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var okButton = new Button
            {
                Content = "确定",
                Width = 100,
                Height = 35,
                Background = new SolidColorBrush(Color.FromRgb(0, 140, 80)),
                Foreground = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(0)
            };
            // Only the OK button sets a true result; every other way of closing leaves it false.
            okButton.Click += OkButton_Click;

            // IsCancel lets Esc or this button close the dialog with a false result.
            var cancelButton = new Button
            {
                Content = "取消",
                Width = 100,
                Height = 35,
                Margin = new Thickness(10, 0, 0, 0),
                IsCancel = true
            };

            buttonPanel.Children.Add(okButton);
            buttonPanel.Children.Add(cancelButton);
            mainPanel.Children.Add(buttonPanel);

            Content = mainPanel;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, and this is what makes
            // ShowDialog return true.
            DialogResult = true;
            Close();
        }
    }
}
