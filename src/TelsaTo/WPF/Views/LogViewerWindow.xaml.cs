/*
 * Lets the user browse, filter, count, export and clear log entries kept in the settings database.
 * The constructor fills the date choices first, then marks the window ready and runs the first
 * query and count; _isReady keeps the filter and count code idle until then. The grid query and
 * the export query are built from the same four optional conditions: start date, end date, a date
 * chosen in the combo box, and a search text. Each condition appends a SQL fragment and a named
 * parameter. Export writes CSV or an Excel workbook from a fresh query, and clearing reruns the
 * grid query and the count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Carousel;
using ClosedXML.Excel;
using Microsoft.Win32;

namespace TelsaTo.WPF.Views
{
    public partial class LogViewerWindow : Window
    {
        /// <summary>
        /// Stays false until LoadDates has run. ApplyFilter, LoadStats and both change handlers
        /// check it, so none of them queries while the controls are still being set up.
        /// </summary>
        private bool _isReady = false;

        public LogViewerWindow()
        {
            Icon = AppIcon.Source;
            InitializeComponent();
            LoadDates();
            _isReady = true;
            ApplyFilter();
            LoadStats();
        }

        #region 查询相关

        /// <summary>
        /// The first entry, StringAt236, always sits at index 0 and means no date filter. Each row
        /// returned by the date query adds one entry below it. If the query throws, only that first
        /// entry is offered.
        /// </summary>
        private void LoadDates()
        {
            try
            {
                var dt = SettingsDatabase.Instance.QueryDataTable(StringTable.StringAt235(), null);
                var lst = new List<string> { StringTable.StringAt236() };
                foreach (DataRow row in dt.Rows)
                {
                    lst.Add(row[StringTable.StringAt237()]?.ToString() ?? StringTable.StringAt4());
                }
                FilterComboBox.ItemsSource = lst;
                FilterComboBox.SelectedIndex = 0;
            }
            catch
            {
                FilterComboBox.ItemsSource = new List<string> { StringTable.StringAt236() };
                FilterComboBox.SelectedIndex = 0;
            }
        }

        private void ApplyFilter()
        {
            if (LogGrid == null || !_isReady) return;

            // Any failure is swallowed, and the grid is emptied, so no rows show as matching.
            try
            {
                var db = SettingsDatabase.Instance;
                if (db == null) return;

                string sql = StringTable.StringAt238();
                var p = new Dictionary<string, object>();

                if (StartDatePicker != null && StartDatePicker.SelectedDate.HasValue)
                {
                    sql += StringTable.StringAt239();
                    p[StringTable.StringAt240()] = StartDatePicker.SelectedDate.Value.ToString(StringTable.StringAt241());
                }
                if (EndDatePicker != null && EndDatePicker.SelectedDate.HasValue)
                {
                    sql += StringTable.StringAt242();
                    // Passes the day after the chosen end date, formatted with the same
                    // StringAt241 pattern as the start date. For example, choosing the 5th passes
                    // the 6th.
                    p[StringTable.StringAt243()] = EndDatePicker.SelectedDate.Value.AddDays(1).ToString(StringTable.StringAt241());
                }
                // Index 0 is the no-filter entry, so only a real date loaded by LoadDates adds the
                // date condition.
                if (FilterComboBox != null && FilterComboBox.SelectedIndex > 0)
                {
                    string selectedDate = (FilterComboBox.SelectedItem)?.ToString() ?? StringTable.StringAt4();
                    if (!string.IsNullOrEmpty(selectedDate))
                    {
                        sql += StringTable.StringAt244();
                        p[StringTable.StringAt245()] = selectedDate;
                    }
                }
                if (SearchBox != null && !string.IsNullOrWhiteSpace(SearchBox.Text))
                {
                    sql += StringTable.StringAt246();
                    // The trimmed search text is wrapped on both sides in StringAt248 and bound as
                    // a parameter; it is never pasted into the SQL string.
                    p[StringTable.StringAt247()] = StringTable.StringAt248() + SearchBox.Text.Trim() + StringTable.StringAt248();
                }

                sql += StringTable.StringAt249();

                var dt = db.QueryDataTable(sql, p);
                // A null result leaves the grid showing its previous rows.
                if (dt != null)
                {
                    LogGrid.ItemsSource = dt.DefaultView;
                }
            }
            catch (Exception)
            {
                LogGrid.ItemsSource = null;
            }
        }

        private void LoadStats()
        {
            if (CountText == null || !_isReady) return;
            try
            {
                var db = SettingsDatabase.Instance;
                if (db == null) return;

                var dt = db.QueryDataTable(StringTable.StringAt250(), null);
                // Reads the count from column StringAt251 of the first row, and uses 0 when there
                // are no rows. An empty result therefore shows StringAt252 + 0 + StringAt253.
                int count = dt != null && dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][StringTable.StringAt251()]) : 0;
                CountText.Text = StringTable.StringAt252() + count + StringTable.StringAt253();
            }
            catch
            {
                // A failure in the query or in the conversion shows the fixed StringAt254 text in
                // place of a count.
                CountText.Text = StringTable.StringAt254();
            }
        }

        private void Filter_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_isReady) ApplyFilter();
        }
        private void TxtSearch_Changed(object sender, TextChangedEventArgs e)
        {
            if (_isReady) ApplyFilter();
        }
        #endregion

        #region 导出功能
        /// <summary>
        /// 重新查询数据用于导出(根据当前筛选条件)
        /// </summary>
        private DataTable GetExportData()
        {
            // Repeats ApplyFilter's conditions with the same parameter names, so the export covers
            // what the grid is filtered to. A change to one filter must also be made in the other.
            // Only the base query StringAt255 and the ending StringAt256 differ. Nothing is caught
            // here, so a failure reaches the export handler's catch and its error message.
            var db = SettingsDatabase.Instance;
            string sql = StringTable.StringAt255();
            var p = new Dictionary<string, object>();

            if (StartDatePicker != null && StartDatePicker.SelectedDate.HasValue)
            {
                sql += StringTable.StringAt239();
                p[StringTable.StringAt240()] = StartDatePicker.SelectedDate.Value.ToString(StringTable.StringAt241());
            }
            if (EndDatePicker != null && EndDatePicker.SelectedDate.HasValue)
            {
                sql += StringTable.StringAt242();
                p[StringTable.StringAt243()] = EndDatePicker.SelectedDate.Value.AddDays(1).ToString(StringTable.StringAt241());
            }
            if (FilterComboBox != null && FilterComboBox.SelectedIndex > 0)
            {
                string selectedDate = FilterComboBox.SelectedItem?.ToString() ?? StringTable.StringAt4();
                if (!string.IsNullOrEmpty(selectedDate))
                {
                    sql += StringTable.StringAt244();
                    p[StringTable.StringAt245()] = selectedDate;
                }
            }
            if (SearchBox != null && !string.IsNullOrWhiteSpace(SearchBox.Text))
            {
                sql += StringTable.StringAt246();
                p[StringTable.StringAt247()] = StringTable.StringAt248() + SearchBox.Text.Trim() + StringTable.StringAt248();
            }
            sql += StringTable.StringAt256();

            return db.QueryDataTable(sql, p);
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sfd = new SaveFileDialog
                {
                    Filter = StringTable.StringAt257(),
                    Title = StringTable.StringAt258(),
                    FileName = StringTable.StringAt259() + DateTime.Now.ToString(StringTable.StringAt260()) + StringTable.StringAt261()
                };

                // Cancelling the dialog skips the query and writes nothing.
                if (sfd.ShowDialog() == true)
                {
                    var dt = GetExportData();
                    // Passing false overwrites any existing file. With Encoding.UTF8, StreamWriter
                    // writes a byte order mark before the first line.
                    using (var writer = new StreamWriter(sfd.FileName, false, Encoding.UTF8))
                    {
                        var headers = new List<string>();
                        foreach (DataColumn col in dt.Columns)
                        {
                            headers.Add(StringTable.StringAt262() + col.ColumnName + StringTable.StringAt262());
                        }
                        writer.WriteLine(string.Join(StringTable.StringAt215(), headers));

                        foreach (DataRow row in dt.Rows)
                        {
                            var cells = new List<string>();
                            foreach (DataColumn col in dt.Columns)
                            {
                                string val = row[col]?.ToString() ?? StringTable.StringAt4();
                                // Each data cell is wrapped in StringAt262, after any StringAt262
                                // inside the value has been replaced by StringAt263. Headers get
                                // the wrapping but not the replacement. Fields are joined with
                                // StringAt215, and null cells become StringAt4.
                                val = val.Replace(StringTable.StringAt262(), StringTable.StringAt263());
                                cells.Add(StringTable.StringAt262() + val + StringTable.StringAt262());
                            }
                            writer.WriteLine(string.Join(StringTable.StringAt215(), cells));
                        }
                    }
                    MessageBox.Show(StringTable.StringAt264() + sfd.FileName, StringTable.StringAt265(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.StringAt266() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportXlsx_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sfd = new SaveFileDialog
                {
                    Filter = StringTable.StringAt267(),
                    Title = StringTable.StringAt268(),
                    FileName = StringTable.StringAt259() + DateTime.Now.ToString(StringTable.StringAt260()) + StringTable.StringAt269()
                };

                if (sfd.ShowDialog() == true)
                {
                    var dt = GetExportData();
                    // The using block disposes the workbook after SaveAs. The success message
                    // appears only once saving has returned without throwing.
                    using (var workbook = new XLWorkbook())
                    {
                        var worksheet = workbook.Worksheets.Add(StringTable.StringAt270());

                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // Row 1 holds the bold, centred headers. Sheet rows and columns are
                            // 1-based, so table column i goes to sheet column i+1.
                            worksheet.Cell(1, i + 1).Value = dt.Columns[i].ColumnName;
                            worksheet.Cell(1, i + 1).Style.Font.Bold = true;
                            worksheet.Cell(1, i + 1).Style.Fill.BackgroundColor = XLColor.LightBlue;
                            worksheet.Cell(1, i + 1).Style.Font.FontColor = XLColor.White;
                            worksheet.Cell(1, i + 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        }

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                // Data starts at sheet row 2, so table row 0 lands on row 2 and
                                // table row 5 on row 7. Every value is written as its ToString
                                // text, so numbers and dates arrive as text cells.
                                worksheet.Cell(i + 2, j + 1).Value = dt.Rows[i][j]?.ToString() ?? StringTable.StringAt4();
                            }
                        }

                        worksheet.Columns().AdjustToContents();

                        // RangeUsed is null when nothing was written, so an empty sheet gets no
                        // borders.
                        var range = worksheet.RangeUsed();
                        if (range != null)
                        {
                            range.Style.Border.TopBorder = XLBorderStyleValues.Thin;
                            range.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                            range.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                            range.Style.Border.RightBorder = XLBorderStyleValues.Thin;
                        }

                        // Freezes the header row so it stays in view while scrolling.
                        worksheet.SheetView.FreezeRows(1);

                        workbook.SaveAs(sfd.FileName);
                    }
                    MessageBox.Show(StringTable.StringAt264() + sfd.FileName, StringTable.StringAt265(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.StringAt266() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region 清理
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is deleted unless the user answers Yes.
                var result = MessageBox.Show(StringTable.StringAt271(), StringTable.StringAt272(), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    var db = SettingsDatabase.Instance;
                    // After the delete, LogEvent records one event. The grid and the count are
                    // then queried again so they show the table's new state.
                    db.ExecuteUpdate(StringTable.StringAt273(), null);
                    db.LogEvent(StringTable.StringAt274(), StringTable.StringAt275());
                    ApplyFilter();
                    LoadStats();
                    MessageBox.Show(StringTable.StringAt276(), StringTable.StringAt277(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringTable.StringAt278() + ex.Message, StringTable.StringAt14(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
