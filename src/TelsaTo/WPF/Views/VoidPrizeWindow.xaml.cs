/*
 * Lets an operator review drawn winner records, filtered by round, void or restore them while
 * keeping each prize's DrawnCount in step, and then start a redraw or a supplementary draw.
 * LoadRounds fills the round filter, and LoadData reads Winners joined with Prizes and Candidates
 * into the _prizes collection that the grid shows. Void and restore act only on rows whose
 * IsChecked flag is set in that collection. They write all their statements on one connection
 * inside a transaction and reload with LoadData after committing. The redraw paths open a
 * LotteryWindow on the saved draw screen and close this window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using App.Text;
using Carousel;
using TelsaTo.WPF;

namespace TelsaTo.WPF.Views
{
    /// <summary>
    /// Pairs display text with an integer value; ToString returns Text, so a WPF list control that
    /// holds the object directly shows that text.
    /// </summary>
    public class ComboBoxItem
    {
        private string _text = string.Empty;
        public string Text { get => _text; set => _text = value; }
        public int Value { get; set; }
        public override string ToString() => Text;
    }

    /// <summary>
    /// Like ComboBoxItem but keyed by Id; ToString returns Text so the item displays its label.
    /// </summary>
    public class ListBoxItem
    {
        private string _text = string.Empty;
        public string Text { get => _text; set => _text = value; }
        public int Id { get; set; }
        public override string ToString() => Text;
    }

    public partial class VoidPrizeWindow : Window
    {
        /// <summary>
        /// Holds one entry per Winners row from the last LoadData. The void and restore handlers
        /// read the IsChecked flags the grid writes back into these objects.
        /// </summary>
        private ObservableCollection<VoidPrizeDisplay> _prizes = new ObservableCollection<VoidPrizeDisplay>();

        public VoidPrizeWindow()
        {
            // LoadRounds must run before LoadData, because LoadData reads the filter's
            // SelectedIndex to decide whether to add a round condition.
            Icon = AppIcon.Source;
            InitializeComponent();
            LoadRounds();
            LoadData();
        }

        private void LoadRounds()
        {
            // Only rounds of completed prizes are offered. Entry 0 is a fixed "all" item, and the
            // rounds follow it in the order of their first prize id.
            var rounds = SettingsDatabase.Instance.QueryDataTable("SELECT DISTINCT CurrentRound FROM Prizes WHERE IsCompleted = 1 ORDER BY id", null);
            prizeComboBox.Items.Clear();
            prizeComboBox.Items.Add("全部");
            foreach (DataRow row in rounds.Rows)
            {
                // A DBNull cell becomes an empty string through its ToString.
                prizeComboBox.Items.Add(row[StringTable.StringAt301()]?.ToString() ?? "");
            }
            // Setting index 0 selects the unfiltered view and raises SelectionChanged.
            prizeComboBox.SelectedIndex = 0;
        }

        private void LoadData()
        {
            try
            {
                var db = SettingsDatabase.Instance;
                // LEFT JOINs keep a winner row even when its prize or candidate row is gone; the
                // name columns then come back as DBNull and become empty strings.
                string prizeSql = @"SELECT p.id, p.PrizeId, p.CandidateId, p.RoundNumber,
                                           pr.Name AS PrizeName, c.Name AS CandidateName, pr.CurrentRound, p.SequenceNumber, p.IsVoid,
                                           p.WonAt
                                    FROM Winners p
                                    LEFT JOIN Prizes pr ON p.PrizeId = pr.id
                                    LEFT JOIN Candidates c ON p.CandidateId = c.id";
                // Stays null when no round is chosen, so the query runs with no parameters.
                Dictionary<string, object> prizeParams = null;
                // Index 0 is the "all" entry, so only a real round adds the WHERE clause.
                if (prizeComboBox.SelectedIndex > 0)
                {
                    string round = prizeComboBox.SelectedItem?.ToString() ?? "";
                    prizeSql += " WHERE pr.CurrentRound = @round";
                    prizeParams = new Dictionary<string, object> { { "@round", round } };
                }
                prizeSql += " ORDER BY p.id";

                var dt = db.QueryDataTable(prizeSql, prizeParams);
                _prizes.Clear();
                foreach (DataRow row in dt.Rows)
                {
                    _prizes.Add(new VoidPrizeDisplay
                    {
                        Id = Convert.ToInt32(row["id"]),
                        PrizeId = Convert.ToInt32(row[StringTable.Text758()]),
                        CandidateId = Convert.ToInt32(row[StringTable.Text759()]),
                        PrizeName = row[StringTable.Text760()]?.ToString() ?? "",
                        CandidateName = row[StringTable.Text761()]?.ToString() ?? "",
                        RoundNumber = Convert.ToInt32(row[StringTable.StringAt301()]),
                        SequenceNumber = Convert.ToInt32(row[StringTable.Text763()]),
                        IsVoid = Convert.ToBoolean(row["IsVoid"]),
                        WonAt = row[StringTable.Text765()]?.ToString() ?? ""
                    });
                }

                // Clearing ItemsSource first makes the grid rebind to the same collection
                // instance.
                resultsGrid.ItemsSource = null;
                resultsGrid.ItemsSource = _prizes;
            }
            catch (Exception ex)
            {
                // A failed query or conversion is shown to the user and not rethrown, so the
                // constructor still finishes.
                MessageBox.Show("加载数据失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cboRound_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The null check covers the event firing while the window is being built, before the
            // named field is set.
            if (prizeComboBox != null && prizeComboBox.SelectedIndex >= 0)
                LoadData();
        }

        private void btnVoid_Click(object sender, RoutedEventArgs e)
        {
            var selected = _prizes.Where(p => p.IsChecked).ToList();
            if (selected.Count == 0)
            {
                MessageBox.Show("请先勾选要作废的奖项记录。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Already-void rows are dropped here so that DrawnCount is never decremented twice for the
            // same record.
            var nonVoid = selected.Where(p => !p.IsVoid).ToList();
            if (nonVoid.Count == 0)
            {
                MessageBox.Show("勾选的记录都已经是作废状态。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var db = SettingsDatabase.Instance;
            // A null (indeterminate) checkbox counts as unchecked.
            bool deleteFromWinnerDetail = alsoVoidCandidatesCheckBox.IsChecked ?? false;
            using (var conn = db.OpenConnection())
            using (var tran = conn.BeginTransaction())
            {
                foreach (var p in nonVoid)
                {
                    // WonAt is cleared along with setting the void flag.
                    db.ExecuteWithParams(conn, @"UPDATE Winners SET IsVoid = 1, WonAt = NULL WHERE id = @id",
                        new Dictionary<string, object> { { "@id", p.Id } });

                    if (deleteFromWinnerDetail)
                    {
                        // This removes every Winners row for the candidate, not just the row for this
                        // prize.
                        db.ExecuteWithParams(conn, @"DELETE FROM Winners WHERE CandidateId = @id",
                            new Dictionary<string, object> { { "@id", p.CandidateId } });
                    }

                    // Each voided record frees one place on its prize. For example, voiding three
                    // records of prize 5 lowers its DrawnCount by 3.
                    db.ExecuteWithParams(conn, @"UPDATE Prizes SET DrawnCount = DrawnCount - 1 WHERE id = @id",
                        new Dictionary<string, object> { { "@id", p.PrizeId } });

                    // When the winner rows are kept, the log text gets an extra marker saying so.
                    db.LogEventOn(conn, "作废",
                        $"奖品: {p.PrizeName}, 候选人: {p.CandidateName} ({p.CandidateId}), " +
                        (deleteFromWinnerDetail ? "" : "榜单保留"));
                }
                // Nothing is committed if any statement in the loop throws.
                tran.Commit();
            }

            // The grid is reloaded before any redraw window opens, so it shows the new void flags.
            LoadData();

            if (redrawCheckBox.IsChecked ?? false)
            {
                // Counts voided records per prize; for example, voiding two records of prize 5
                // gives {5: 2}, which opens a redraw of prize 5 for 2 places.
                var prizeGroups = nonVoid.GroupBy(p => p.PrizeId).ToDictionary(g => g.Key, g => g.Count());
                // A single prize goes straight to the draw, while several prizes need the dialog
                // to choose one. In both cases the success message below is skipped.
                if (prizeGroups.Count == 1)
                {
                    var kv = prizeGroups.First();
                    string prizeName = "";
                    try
                    {
                        var pDt = db.QueryDataTable($"SELECT Name FROM Prizes WHERE id = {kv.Key}", null);
                        if (pDt.Rows.Count > 0) prizeName = pDt.Rows[0][StringTable.StringAt130()]?.ToString() ?? "";
                    }
                    catch { }
                    MessageBox.Show("已作废同一奖品「" + prizeName + "」的记录，即将自动重新摇号补充其中奖名额。",
                        "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    new LotteryWindow(DrawScreenIndex, true, kv.Key, kv.Value, -1).Show();
                    this.Close();
                    return;
                }
                if (prizeGroups.Count > 1)
                {
                    ShowRedrawDialog();
                }
                return;
            }

            MessageBox.Show(deleteFromWinnerDetail ? "已成功作废所选记录。" : "已成功作废所选记录。(中奖记录榜单已保留，奖品需重抢补充)",
                "操作成功", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // Only rows that are both checked and void are restored, so DrawnCount is not raised for
            // records that are still live.
            var voidItems = _prizes.Where(p => p.IsChecked && p.IsVoid).ToList();
            if (voidItems.Count == 0)
            {
                MessageBox.Show("请先勾选要恢复的作废记录。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Restoring needs an explicit Yes; any other answer leaves the database untouched.
            var result = MessageBox.Show(
                $"确定要恢复以下 {voidItems.Count} 条记录吗？\n恢复后这些中奖记录将重新生效。",
                "确认恢复", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes) return;

            var db = SettingsDatabase.Instance;
            using (var conn = db.OpenConnection())
            using (var tran = conn.BeginTransaction())
            {
                foreach (var p in voidItems)
                {
                    // Besides clearing the void flag, restore marks the candidate as drawn again
                    // and takes back one place on the prize, reversing the DrawnCount change made
                    // by voiding.
                    db.ExecuteWithParams(conn, @"UPDATE Winners SET IsVoid = 0 WHERE id = @id",
                        new Dictionary<string, object> { { "@id", p.Id } });
                    db.ExecuteWithParams(conn, @"UPDATE Candidates SET IsDrawn = 1 WHERE id = @id",
                        new Dictionary<string, object> { { "@id", p.CandidateId } });
                    db.ExecuteWithParams(conn, @"UPDATE Prizes SET DrawnCount = DrawnCount + 1 WHERE id = @id",
                        new Dictionary<string, object> { { "@id", p.PrizeId } });
                    db.LogEventOn(conn, "恢复",
                        $"奖品: {p.PrizeName}, 候选人: {p.CandidateName} ({p.CandidateId})");
                }
                tran.Commit();
            }

            LoadData();
            MessageBox.Show("已成功恢复所选记录。", "操作成功", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnRedraw_Click(object sender, RoutedEventArgs e)
        {
            ShowRedrawDialog();
        }

        private void btnQuickAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var db = SettingsDatabase.Instance;
                // The prize id only seeds the quick-add dialog; the draw uses the id the dialog
                // reports.
                int prizeId = GetCurrentPrizeId();
                var dialog = new QuickAddPrizeWindow(prizeId) { Owner = this };
                if (dialog.ShowDialog() != true) return;
                // When the dialog reports no appended id, the newest prize row is used as the best
                // guess.
                int appendedId = dialog.AppendedPrizeId > 0 ? dialog.AppendedPrizeId : GetLatestPrizeId(db);
                if (appendedId <= 0)
                {
                    MessageBox.Show("补抢奖品已写入，但无法定位该奖品。请先在主窗口手工切换到该奖品后再补抢。",
                        "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    // -1 is passed to LotteryWindow when no prize can be located, after telling
                    // the user to select it by hand.
                    appendedId = -1;
                }
                // Unlike the redraw calls, this passes false with no prize or count, and gives the
                // appended prize id as the last argument.
                new LotteryWindow(DrawScreenIndex, false, -1, 0, appendedId).Show();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("打开补抢窗口失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Picks a prize id in three steps: a prize row of the selected round, then the prize of
        /// the first checked grid row, then the highest prize id. It returns -1 when all three find
        /// nothing or any query throws.
        /// </summary>
        private int GetCurrentPrizeId()
        {
            var db = SettingsDatabase.Instance;
            try
            {
                if (prizeComboBox.SelectedIndex > 0)
                {
                    string round = prizeComboBox.SelectedItem?.ToString() ?? "";
                    var dt = db.QueryDataTable("SELECT id FROM Prizes WHERE CurrentRound = @round LIMIT 1",
                        new Dictionary<string, object> { { "@round", round } });
                    if (dt.Rows.Count > 0) return Convert.ToInt32(dt.Rows[0]["id"]);
                }

                var selected = _prizes.FirstOrDefault(p => p.IsChecked);
                if (selected != null) return selected.PrizeId;
                var latestDt = db.QueryDataTable("SELECT id FROM Prizes ORDER BY id DESC LIMIT 1", null);
                if (latestDt.Rows.Count > 0) return Convert.ToInt32(latestDt.Rows[0]["id"]);
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// The screen MainWindow opens the draw on (its saved choice), so a redraw opens on the
        /// same screen.
        /// </summary>
        private static int DrawScreenIndex => int.TryParse(SettingsDatabase.Instance.GetSetting(StringTable.Text441(), StringTable.StringAt25()), out int index) ? index : 0;

        /// <summary>
        /// Returns the highest prize id, or -1 when the table is empty or the query fails.
        /// </summary>
        private static int GetLatestPrizeId(SettingsDatabase db)
        {
            try
            {
                var dt = db.QueryDataTable("SELECT id FROM Prizes ORDER BY id DESC LIMIT 1", null);
                return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0]["id"]) : -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Lists completed prizes, newest round first, and hands the table to RedrawPrizeDialog.
        /// Only an accepted dialog opens a redraw, using the prize and place count the user picked,
        /// and closes this window.
        /// </summary>
        private void ShowRedrawDialog()
        {
            try
            {
                var db = SettingsDatabase.Instance;
                var dt = db.QueryDataTable("SELECT id, Name, CurrentRound, IsCompleted, WinnerCount AS 奖品数量 FROM Prizes WHERE IsCompleted = 1 ORDER BY CurrentRound DESC", null);
                // With no completed prize there is nothing to redraw, so the dialog is not shown.
                if (dt.Rows.Count == 0)
                {
                    MessageBox.Show("没有已开奖的奖品需要补抢。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var dialog = new RedrawPrizeDialog(dt) { Owner = this };
                if (dialog.ShowDialog() == true)
                {
                    new LotteryWindow(DrawScreenIndex, true, dialog.SelectedPrizeId, dialog.SelectedRedrawCount, -1).Show();
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("弹出补抢对话框失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// One grid row per Winners record. IsChecked is screen-only selection state that is never read
    /// from the database. The properties raise no change notifications, so values set in code
    /// appear only after LoadData rebuilds the list.
    /// </summary>
    public class VoidPrizeDisplay
    {
        private string _prizeName = string.Empty;
        private string _candidateName = string.Empty;
        private string _wonAt = string.Empty;
        private int _id;
        private int _prizeId;
        private int _candidateId;
        private int _roundNumber;
        private int _sequenceNumber;
        private bool _isVoid;
        private bool _isChecked;

        public int Id { get => _id; set => _id = value; }
        public int PrizeId { get => _prizeId; set => _prizeId = value; }
        public int CandidateId { get => _candidateId; set => _candidateId = value; }
        public string PrizeName { get => _prizeName; set => _prizeName = value; }
        public string CandidateName { get => _candidateName; set => _candidateName = value; }
        public int RoundNumber { get => _roundNumber; set => _roundNumber = value; }
        public int SequenceNumber { get => _sequenceNumber; set => _sequenceNumber = value; }
        public bool IsVoid { get => _isVoid; set => _isVoid = value; }
        /// <summary>
        /// Shows the void flag as text for the grid.
        /// </summary>
        public string IsVoidDisplay => IsVoid ? "是" : "否";
        public string WonAt { get => _wonAt; set => _wonAt = value; }
        public bool IsChecked { get => _isChecked; set => _isChecked = value; }
    }
}
