/*
 * Dialog that either adds more winners to an existing prize or creates a new prize, writing both
 * to SettingsDatabase. The constructor loads every prize into the combo box, preselects the
 * caller's current prize, seeds a default new-prize name and fills the summary line. On confirm,
 * the existing-prize path raises WinnerCount, clears IsCompleted and exposes the prize and count
 * to the opener. The new-prize path picks a sort position, inserts the row, then copies image
 * settings from a matching prize or seeds defaults. Success sets DialogResult and closes; a
 * failure shows a message box and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Carousel;

namespace TelsaTo.WPF.Views
{
    public partial class QuickAddPrizeWindow : Window
    {
        /// <summary>追加的奖品ID（用于父窗口设置）</summary>
        public int AppendedPrizeId { get; private set; } = -1;

        /// <summary>追加的本次抽取人数（用于父窗口设置）</summary>
        public int AppendedCount { get; private set; } = 0;

        /// <summary>新增奖项名称</summary>
        public string NewPrizeName => newPrizeNameTextBox.Text?.Trim() ?? "";

        /// <summary>新增奖项中奖人数</summary>
        public int NewWinnerCount => int.TryParse(winnerCountTextBox?.Text, out int v) ? Math.Max(1, v) : 1;

        /// <summary>新增奖项单轮抽取人数</summary>
        public int NewDrawPerRound => int.TryParse(drawPerRoundTextBox?.Text, out int v) ? Math.Max(1, v) : 1;

        /// <summary>新增奖项特效类型</summary>
        public int NewScrollEffect => Math.Max(0, scrollEffectComboBox.SelectedIndex);

        /// <summary>
        /// Prize the dialog was opened from; a value of 0 or less means none, which changes both
        /// the preselection and where a new prize is placed.
        /// </summary>
        private readonly int _currentPrizeId;

        public QuickAddPrizeWindow(int currentPrizeId)
        {
            // Named controls exist only after InitializeComponent, so the loading steps must
            // follow it; UpdateOriginalInfo runs last so the summary matches the selection
            // LoadCompletedPrizes made.
            InitializeComponent();
            _currentPrizeId = currentPrizeId;
            LoadCompletedPrizes();
            FillDefaultPrizeName();
            UpdateOriginalInfo();
        }

        private void LoadCompletedPrizes()
        {
            try
            {
                // DrawnCount is counted per prize by a subquery on Winners, and rows come in
                // SortOrder then Id order, which is the order the combo box shows.
                var dt = SettingsDatabase.Instance.QueryDataTable(@"
                    SELECT p.Id, p.Name, p.WinnerCount, p.DrawPerRound, p.DrawScope, p.SortOrder,
                           (SELECT COUNT(*) FROM Winners WHERE PrizeId=p.Id) as DrawnCount, p.IsCompleted
                    FROM Prizes p ORDER BY p.SortOrder, p.Id;", null);
                var items = dt.AsEnumerable().Select(r => new PrizeOption
                {
                    Id = Convert.ToInt32(r["Id"]),
                    Name = r[StringTable.StringAt130()]?.ToString() ?? "",
                    WinnerCount = Convert.ToInt32(r["WinnerCount"]),
                    DrawnCount = Convert.ToInt32(r["DrawnCount"]),
                    IsTemp = r.Table.Columns.Contains("IsTemp") && Convert.ToInt32(r["IsTemp"]) == 1,
                    IsCompleted = Convert.ToInt32(r["IsCompleted"]) == 1
                }).ToList();
                prizeComboBox.ItemsSource = items;
                prizeComboBox.DisplayMemberPath = "Display";
                // Default to current prize or first available
                if (items.Count == 0)
                {
                    prizeComboBox.SelectedIndex = -1;
                }
                else if (_currentPrizeId > 0)
                {
                    // If the current prize is not in the list, the first item is selected instead.
                    int matchIdx = items.FindIndex(p => IsCurrentPrize(p));
                    prizeComboBox.SelectedIndex = matchIdx >= 0 ? matchIdx : 0;
                }
                else
                {
                    prizeComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex) { MessageBox.Show("加载奖品失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void ExistingRadio_Checked(object sender, RoutedEventArgs e)
        {
            // The handler can run while the XAML is still loading, before these named panels are
            // set; returning early avoids a null reference.
            if (existingPrizePanel == null || newPrizePanel == null) return;
            bool isExisting = useExistingRadio.IsChecked == true;
            existingPrizePanel.Visibility = isExisting ? Visibility.Visible : Visibility.Collapsed;
            newPrizePanel.Visibility = isExisting ? Visibility.Collapsed : Visibility.Visible;
            if (isExisting)
            {
                UpdateOriginalInfo();
            }
            else
            {
                FillDefaultPrizeName();
            }
        }

        private void FillDefaultPrizeName()
        {
            // Only an empty box is filled, so switching modes never overwrites a typed name; at
            // 14:30:05 the default is "奖项 143005".
            if (newPrizeNameTextBox != null && string.IsNullOrWhiteSpace(newPrizeNameTextBox.Text))
                newPrizeNameTextBox.Text = "奖项 " + DateTime.Now.ToString("HHmmss");
        }

        private void ExistingPrizeBox_Changed(object sender, SelectionChangedEventArgs e)
        {
            UpdateOriginalInfo();
        }

        private void UpdateOriginalInfo()
        {
            // With nothing selected, the summary is cleared instead.
            if (!(prizeComboBox?.SelectedItem is PrizeOption opt)) { summaryTextBlock.Text = ""; return; }
            // The preview treats missing or non-positive input as 1, while ConfirmBtn_Click
            // rejects such input; e.g. 5 drawn of 5 plus "3" shows "已完成 5/5 人 + 追加 3 人 = 8 人".
            int add = int.TryParse(drawCountTextBox?.Text, out int v) ? Math.Max(1, v) : 1;
            summaryTextBlock.Text = opt.IsCompleted
                ? $"已完成 {opt.DrawnCount}/{opt.WinnerCount} 人 + 追加 {add} 人 = {opt.WinnerCount + add} 人"
                : $"当前 {opt.DrawnCount}/{opt.WinnerCount} 人 + 追加 {add} 人 = {opt.WinnerCount + add} 人";
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var db = SettingsDatabase.Instance;
                if (useExistingRadio.IsChecked == true)
                {
                    // Append to existing prize
                    var opt = prizeComboBox.SelectedItem as PrizeOption;
                    if (opt == null) { MessageBox.Show("请选择一个奖项", "提示", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                    // Unparsable input becomes 0 so the check below rejects it along with
                    // negatives.
                    int add = int.TryParse(drawCountTextBox.Text, out int v) ? v : 0;
                    if (add <= 0) { MessageBox.Show("抽取人数必须大于0", "提示", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                    // The increment is done in SQL against the stored count, and IsCompleted is
                    // reset so the prize can be drawn again; the log line below uses the count
                    // read when the dialog loaded.
                    db.ExecuteUpdate("UPDATE Prizes SET IsCompleted=0, WinnerCount=WinnerCount+@add WHERE Id=@id",
                        new Dictionary<string, object> { {"@add", add}, {"@id", opt.Id} });
                    db.LogEvent("添加", $"追加抽取奖项 [{opt.Name}] {add} 人，原 {opt.WinnerCount} 人，总计 {opt.WinnerCount + add} 人");
                    // Only this branch sets these, so after creating a new prize the opener still
                    // sees -1 and 0.
                    AppendedPrizeId = opt.Id;
                    AppendedCount = add;
                }
                else
                {
                    // Create new prize
                    if (string.IsNullOrWhiteSpace(NewPrizeName)) { MessageBox.Show("奖项名不能为空", "提示", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                    int sortOrder = 1;
                    if (_currentPrizeId > 0)
                    {
                        // Pick up sort order from current prize
                        var curDt = db.QueryDataTable("SELECT SortOrder FROM Prizes WHERE Id=@id", new Dictionary<string, object> { { "@id", _currentPrizeId } });
                        if (curDt.Rows.Count > 0)
                        {
                            // Example: current prize at SortOrder 3 gives the new prize 4; every
                            // other prize at 4 or higher shifts up one, so the slot right after
                            // the current prize is free for the insert.
                            sortOrder = Convert.ToInt32(curDt.Rows[0]["SortOrder"]) + 1;
                            // Push down other prizes to make room
                            db.ExecuteUpdate("UPDATE Prizes SET SortOrder=SortOrder+1 WHERE SortOrder>=@sort AND Id!=@id", new Dictionary<string, object> { {"@sort", sortOrder}, {"@id", _currentPrizeId} });
                        }
                        else
                            sortOrder = GetMaxSortOrder(db) + 1;
                    }
                    else
                        sortOrder = GetMaxSortOrder(db) + 1;
                    // Reuse scroll count and image settings of a prize with the same effect and round size
                    int effect = NewScrollEffect;
                    // A result of 0 or less means no template, so ScrollCount falls back to 0.
                    int templateId = FindMatchingPrizeId(db, effect, NewDrawPerRound);
                    int scrollCount = templateId > 0 ? GetScrollCountForPrize(db, templateId) : 0;
                    // The insert and last_insert_rowid() run as one command so the new Id comes
                    // back in the same call; DisplayColumns is set to the per-round count.
                    var dt = db.QueryDataTable("INSERT INTO Prizes (Name, WinnerCount, DrawPerRound, ScrollCount, DisplayColumns, ScrollEffect, SortOrder) VALUES (@name,@cnt,@dpr,@scroll,@cols,@eff,@sort); SELECT last_insert_rowid();",
                        new Dictionary<string, object> { {"@name", NewPrizeName}, {"@cnt", NewWinnerCount}, {"@dpr", NewDrawPerRound}, {"@cols", NewDrawPerRound}, {"@scroll", scrollCount}, {"@eff", effect}, {"@sort", sortOrder} });
                    // A missing or null result leaves newId at 0, which skips both image steps
                    // below.
                    int newId = dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][0]) : 0;
                    if (templateId > 0 && newId > 0)
                    {
                        CopyImageSettingsToNewPrize(db, templateId, newId);
                    }
                    else if (newId > 0 && effect == 0)
                    {
                        // With no template, only effect 0 gets default image settings, keyed by
                        // this per-prize file name.
                        string imgName = $"gradient_pic{newId}.jpeg";
                        // A missing, unparsable or non-positive setting falls back to 1080; with
                        // 1080 the vertical value written below is (1080 - 400) / 2 = 340, and it
                        // never goes below 0.
                        double screenH = double.TryParse(db.GetSetting(StringTable.Text671(), "1080"), out double sh) && sh > 0 ? sh : 1080;
                        db.SetSetting(StringTable.Text673() + imgName + StringTable.Text674(), "0");
                        db.SetSetting(StringTable.Text673() + imgName + StringTable.Text675(), Math.Max(0, (screenH - 400) / 2).ToString("0"));
                        db.SetSetting(StringTable.Text676() + imgName, "400");
                        db.SetSetting(StringTable.Text677() + imgName, StringTable.Text678());
                    }
                    db.LogEvent("添加", $"新增奖项 [{NewPrizeName}] 共{NewWinnerCount}人 (每轮{NewDrawPerRound}人, {LabelTable.GetLabel(effect)})");
                }
                // Reached only when the chosen branch finishes without an early return or
                // exception, so validation messages keep the dialog open.
                DialogResult = true; Close();
            }
            catch (Exception ex) { MessageBox.Show("操作失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private static int GetMaxSortOrder(SettingsDatabase db)
        {
            // COALESCE makes an empty table return 0, so the first prize gets SortOrder 1; any
            // error also yields 0.
            try { var dt = db.QueryDataTable("SELECT COALESCE(MAX(SortOrder),0) FROM Prizes", null); return Convert.ToInt32(dt.Rows[0][0]); } catch { return 0; }
        }

        private static int FindMatchingPrizeId(SettingsDatabase db, int effect, int drawPerRound)
        {
            try
            {
                // The query text is read from StringTable and bound to the effect and per-round
                // count; the first row's Id wins, and no row or any error returns -1.
                var dt = db.QueryDataTable(StringTable.Text684(),
                    new Dictionary<string, object> { {"@eff", effect}, {"@dpr", drawPerRound} });
                return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0]["Id"]) : -1;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Used by FindIndex in LoadCompletedPrizes to locate the preselected item.
        /// </summary>
        private bool IsCurrentPrize(PrizeOption p) => p.Id == _currentPrizeId;

        private static int GetScrollCountForPrize(SettingsDatabase db, int prizeId)
        {
            try
            {
                var dt = db.QueryDataTable("SELECT ScrollCount FROM Prizes WHERE Id=@id", new Dictionary<string, object> { {"@id", prizeId} });
                // A null ScrollCount, a missing row or an error all give 0.
                return dt.Rows.Count > 0 && dt.Rows[0]["ScrollCount"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["ScrollCount"]) : 0;
            }
            catch { return 0; }
        }

        /// <summary>复制所有引用旧奖项 Id 的背景图配置到新奖项 Id</summary>
        private static void CopyImageSettingsToNewPrize(SettingsDatabase db, int oldId, int newId)
        {
            try
            {
                // Every setting is scanned, and each key naming the old prize's image is written
                // again under the new Id, leaving the original in place; e.g. oldId 3 and newId 9
                // turn a key holding "gradient_pic3" into one holding "gradient_pic9" with the
                // same value. An error stops the loop silently, so a copy can be partial.
                var dt = db.QueryDataTable("SELECT Key, Value FROM Settings", null);
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    string key = r["Key"]?.ToString() ?? "";
                    string value = r["Value"]?.ToString() ?? "";
                    if (ContainsPrefixedId(key, oldId, "gradient_pic"))
                        db.SetSetting(key.Replace($"gradient_pic{oldId}", $"gradient_pic{newId}"), value);
                }
            }
            catch { }
        }

        /// <summary>检查 Key 中是否包含指定前缀+数字的 Id</summary>
        private static bool ContainsPrefixedId(string key, int targetId, string prefix)
        {
            // Each prefix occurrence is checked on the full run of digits after it, so
            // "gradient_pic12" does not match target 1; the search then resumes past those digits,
            // which keeps the loop advancing.
            int start = 0;
            while ((start = key.IndexOf(prefix, start, StringComparison.Ordinal)) >= 0)
            {
                int numStart = start + prefix.Length;
                int numEnd = numStart;
                while (numEnd < key.Length && char.IsDigit(key[numEnd])) numEnd++;
                // A prefix followed by no digits, or digits that do not parse as an int, is
                // skipped rather than treated as a match.
                if (numEnd > numStart && int.TryParse(key.Substring(numStart, numEnd - numStart), out int id) && id == targetId)
                    return true;
                // 继续查找下一个匹配
                start = numEnd;
            }
            return false;
        }

        /// <summary>
        /// Row model for the existing-prize combo box, filled by LoadCompletedPrizes and read back
        /// from SelectedItem.
        /// </summary>
        private class PrizeOption
        {
            public int Id { get; set; }
            public string Name { get; set; } = "";
            public int WinnerCount { get; set; }
            public int DrawnCount { get; set; }
            public bool IsTemp { get; set; }
            public bool IsCompleted { get; set; }
            /// <summary>
            /// Bound through DisplayMemberPath; e.g. Name "一等奖", 2 drawn of 5 shows "一等奖  (已抽
            /// 2/5)", with " [临时]" appended when IsTemp is set.
            /// </summary>
            public string Display => $"{Name}  (已抽 {DrawnCount}/{WinnerCount}){(IsTemp ? " [临时]" : "")}";
        }
    }
}
