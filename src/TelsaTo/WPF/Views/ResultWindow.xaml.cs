/*
 * Shows two query results from the settings database in two tabbed grids, and lets the user export
 * both to one Excel or CSV file or print them. The constructor reads the admin flag first, then
 * fills both grids; column auto-generation hides one column for non-admins. Both exporters read
 * the grids' columns rather than the tables, so a column hidden in the UI is also left out of
 * every file. The Excel and CSV paths share the same rule of matching each visible column to a row
 * value by its header text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Carousel;
using ClosedXML.Excel;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// ResultWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ResultWindow : Window
    {
        /// <summary>
        /// Starts true and stays true if the settings lookup below throws, so a failed lookup shows
        /// the restricted column.
        /// </summary>
        private bool _isAdmin = true;
        
        public ResultWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            
            // 检查是不是管理员
            try
            {
                // Must be set before the grids are loaded, because loading them generates the
                // columns that OnColumnGenerating filters by this flag.
                _isAdmin = SettingsDatabase.Instance.GetSetting(
                    StringTable.StringAt127(), 
                    StringTable.StringAt1()) == StringTable.StringAt2();
            }
            catch
            {
                // 如果出错了，就不管它，继续
            }
            
            LoadAwardResults();
            LoadCollectorResults();
            // The second grid sits on the unselected tab, out of the visual tree, and would make
            // its columns and rows only once that tab is shown. It is laid out here at the
            // window's size, so print and export find its columns and rows.
            SecondGrid.Measure(new Size(Width, Height));
            SecondGrid.Arrange(new Rect(0, 0, Width, Height));
            SecondGrid.UpdateLayout();
        }
        
        /// <summary>
        /// 自动生成列时发生
        /// </summary>
        private void OnColumnGenerating(object? sender, System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs e)
        {
            // Collapsing rather than removing keeps the column in the grid but out of view; the
            // exporters skip collapsed columns, so non-admin exports leave it out too.
            if (!_isAdmin)
            {
                // 检查列标题
                if (e.Column.Header?.ToString() == StringTable.Text690())
                {
                    // 如果是普通用户就把它藏起来
                    e.Column.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        // 加载奖品领取结果
        private void LoadAwardResults()
        {
            var db = SettingsDatabase.Instance;
            var dt = db.QueryDataTable(StringTable.Text691(), null);

            // The DataView is bound, so exporters can read it back by casting ItemsSource.
            FirstGrid.ItemsSource = dt.DefaultView;
            
            // 更新标题显示条数
            FirstTab.Header = $"{StringTable.Text692()}{dt.Rows.Count}{StringTable.StringAt187()}";
        }

        // 加载收集码领取结果
        private void LoadCollectorResults()
        {
            var db = SettingsDatabase.Instance;
            var dt = db.QueryDataTable(StringTable.Text693(), null);

            SecondGrid.ItemsSource = dt.DefaultView;
            
            // 更新标题显示条数
            SecondTab.Header = $"{StringTable.Text694()}{dt.Rows.Count}{StringTable.StringAt187()}";
        }

        //  导出全部数据按钮
        private void ExportButton_Click(object? sender, RoutedEventArgs e)
        {
            // The default name is a prefix, the current time in the table's format and the Excel
            // extension, so an unchanged name takes the Excel branch.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = StringTable.Text695(),
                Title = StringTable.Text696(),
                FileName = $"{StringTable.Text697()}{DateTime.Now.ToString(StringTable.StringAt260())}{StringTable.StringAt269()}"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    var filePath = saveFileDialog.FileName;
                    // Lowercased before being compared with the two table strings; any other
                    // extension, or none, falls to the last branch, which appends the Excel
                    // extension to the whole chosen name.
                    var extension = Path.GetExtension(filePath).ToLower();

                    if (extension == StringTable.StringAt269())
                    {
                        // 导出为Excel格式
                        ExportToExcel(filePath);
                    }
                    else if (extension == StringTable.StringAt261())
                    {
                        // 导出为CSV格式
                        ExportToCsv(filePath);
                    }
                    else
                    {
                        // 其他扩展名默认为Excel，并添加扩展名
                        ExportToExcel(filePath + StringTable.StringAt269());
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from either exporter, including file access and a header
                    // that names no table column; the success message is never shown then, since
                    // it follows the save.
                    MessageBox.Show(StringTable.StringAt266() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// 导出为Excel格式
        /// </summary>
        private void ExportToExcel(string filePath)
        {
            using (var workbook = new XLWorkbook())
            {
                // 创建第一个工作表
                var worksheet1 = workbook.Worksheets.Add(StringTable.Text698());
                // Each grid goes to its own sheet, first grid first, in tab order.
                ExportDataGridToWorksheet(worksheet1, FirstGrid);
                
                // 创建第二个工作表
                var worksheet2 = workbook.Worksheets.Add(StringTable.Text699());
                ExportDataGridToWorksheet(worksheet2, SecondGrid);

                // 格式化工作表
                worksheet1.Columns().AdjustToContents();
                // Widths are fitted after the data is written, so they match the longest written
                // value.
                worksheet2.Columns().AdjustToContents();

                // 添加标题样式
                StyleWorksheetHeaders(worksheet1);
                StyleWorksheetHeaders(worksheet2);

                // Saving inside the using block writes the file before the workbook is disposed.
                workbook.SaveAs(filePath);
            }

            MessageBox.Show(StringTable.Text700() + filePath, StringTable.StringAt265(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 将DataGrid数据导出到工作表
        /// </summary>
        private void ExportDataGridToWorksheet(IXLWorksheet worksheet, DataGrid dataGrid)
        {
            // A grid with no columns leaves its sheet empty, with no header and no placeholder.
            if (dataGrid == null || dataGrid.Columns.Count == 0) return;

            // 获取数据源
            var dataView = dataGrid.ItemsSource as DataView;
            // With no rows, only the placeholder text goes in the first cell and no header is
            // written; the header styling still applies to that row.
            if (dataView == null || dataView.Count == 0)
            {
                worksheet.Cell(1, 1).Value = StringTable.Text701();
                return;
            }

            // 写入表头
            int headerRow = 1;
            int colIndex = 1;
            foreach (var column in dataGrid.Columns)
            {
                // Only visible columns take a sheet column, so with columns A, hidden B and C, A
                // lands in column 1 and C in column 2 with no gap.
                if (column.Visibility != Visibility.Collapsed)
                {
                    worksheet.Cell(headerRow, colIndex).Value = column.Header?.ToString() ?? StringTable.StringAt4();
                    colIndex++;
                }
            }

            // 写入数据
            int dataRow = 2;
            foreach (DataRowView row in dataView)
            {
                colIndex = 1;
                foreach (var column in dataGrid.Columns)
                {
                    if (column.Visibility != Visibility.Collapsed)
                    {
                        var header = column.Header?.ToString() ?? StringTable.StringAt4();
                        var value = row[header]?.ToString() ?? StringTable.StringAt4();
                        worksheet.Cell(dataRow, colIndex).Value = value;
                        colIndex++;
                    }
                }
                dataRow++;
            }
        }

        /// <summary>
        /// 格式化工作表标题行
        /// </summary>
        private void StyleWorksheetHeaders(IXLWorksheet worksheet)
        {
            var headerRow = worksheet.Row(1);
            headerRow.Style.Font.Bold = true;
            headerRow.Style.Font.FontColor = XLColor.White;
            headerRow.Style.Fill.BackgroundColor = XLColor.FromHtml(StringTable.Text702());
            headerRow.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            // Row height is in points.
            headerRow.Height = 25;
        }

        /// <summary>
        /// 导出为CSV格式
        /// </summary>
        private void ExportToCsv(string filePath)
        {
            // Passing false for append overwrites an existing file; the encoding writes no BOM of
            // its own, so the single one written next is not doubled.
            using (var writer = new StreamWriter(filePath, false, new System.Text.UTF8Encoding(false)))
            {
                // 写入BOM标记以支持中文
                writer.Write('\uFEFF');

                // 导出第一个表格
                writer.WriteLine(StringTable.Text703());
                ExportDataGridToCsv(writer, FirstGrid);
                // A blank line separates the two sections, each opened by its own title line.
                writer.WriteLine();

                // 导出第二个表格
                writer.WriteLine(StringTable.Text704());
                ExportDataGridToCsv(writer, SecondGrid);
            }

            MessageBox.Show(StringTable.Text700() + filePath, StringTable.StringAt265(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// 将DataGrid数据导出到CSV
        /// </summary>
        private void ExportDataGridToCsv(StreamWriter writer, DataGrid dataGrid)
        {
            // Unlike the Excel path, an empty view still gets its header line and then no data
            // rows.
            if (dataGrid == null || dataGrid.Columns.Count == 0) return;

            // 写入表头
            var headers = new List<string>();
            foreach (var column in dataGrid.Columns)
            {
                if (column.Visibility != Visibility.Collapsed)
                {
                    var header = column.Header?.ToString() ?? StringTable.StringAt4();
                    // Each header is wrapped on both sides in the same table string that wraps
                    // each value below.
                    headers.Add(StringTable.StringAt262() + header + StringTable.StringAt262());
                }
            }
            writer.WriteLine(string.Join(StringTable.StringAt215(), headers));

            // 获取数据源
            var dataView = dataGrid.ItemsSource as DataView;
            // Reached only after the header is written, so a grid bound to something other than a
            // DataView yields a header-only section.
            if (dataView == null) return;

            // 写入数据
            foreach (DataRowView row in dataView)
            {
                var values = new List<string>();
                foreach (var column in dataGrid.Columns)
                {
                    if (column.Visibility != Visibility.Collapsed)
                    {
                        var header = column.Header?.ToString() ?? StringTable.StringAt4();
                        // Same header-to-column lookup as the Excel path, so the two formats have
                        // the same columns in the same order.
                        var value = row[header]?.ToString() ?? StringTable.StringAt4();
                        // 转义引号
                        value = value.Replace(StringTable.StringAt262(), StringTable.StringAt263());
                        values.Add(StringTable.StringAt262() + value + StringTable.StringAt262());
                    }
                }
                writer.WriteLine(string.Join(StringTable.StringAt215(), values));
            }
        }

        // 打印按钮 - 打印纯数据最整洁
        private void PrintButton_Click(object? sender, RoutedEventArgs e)
        {
            var printDialog = new PrintDialog();
            // Sends two separate print jobs, one per grid, named like the Excel sheets.
            if (printDialog.ShowDialog() == true)
            {
                // 使用可视化打印最整洁只包含数据没有特殊的按钮样式
                printDialog.PrintVisual(FirstGrid, StringTable.Text698());
                // Prints the grid as it is laid out, which for the unselected tab depends on the
                // layout done in the constructor.
                printDialog.PrintVisual(SecondGrid, StringTable.Text699());
            }
        }
    }
}
