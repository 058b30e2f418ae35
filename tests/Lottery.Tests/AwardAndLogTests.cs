/*
 * Runs the award window's winner query and the log viewer's filter, count and clear statements
 * against the shared SettingsDatabase file, seeding rows through the same statements the windows
 * use. The award test tags everything it writes with a fresh GUID and deletes it in a finally
 * block, so rows left by other tests don't enter its assertions. The log tests instead empty the
 * whole log first, then write entries with LogEvent. Filter builds its SQL by appending condition
 * fragments to a base statement, adding each fragment's parameter alongside it.
 */
using System.Data;
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

/// <summary>
/// AwardWindow's winner query on rows the draw's statements wrote, and LogViewerWindow's filter, count
/// and clear statements on rows LogEvent wrote, composed as the windows compose them.
/// </summary>
public class AwardAndLogTests
{
    private static SettingsDatabase Db => SettingsDatabase.Instance;

    /// <summary>
    /// Appending SELECT last_insert_rowid() lets one QueryDataTable call both insert and return the
    /// new row's id, read from the first cell of the first row.
    /// </summary>
    private static int Insert(string sql, Dictionary<string, object> p) =>
        Convert.ToInt32(Db.QueryDataTable(sql + "; SELECT last_insert_rowid()", p).Rows[0][0]);

    /// <summary>LotteryWindow.DrawWinner's insert of one pick.</summary>
    private static void RecordWinner(int prizeId, int candidateId, int round, int number, string wonAt) =>
        Db.ExecuteUpdate(StringTable.StringAt370(), new()
        {
            [StringTable.StringAt371()] = prizeId,
            [StringTable.StringAt359()] = candidateId,
            [StringTable.StringAt358()] = round,
            [StringTable.StringAt372()] = number,
            [StringTable.StringAt373()] = wonAt
        });

    [Fact]
    public void AwardQueryListsTheRecordedWinnersByPrizeOrderWithPrizeAndPicture()
    {
        // The GUID makes the prize names and the candidates' group unique to this run, so the
        // query's rows can be picked out of a shared file.
        string tag = Guid.NewGuid().ToString("N");
        // Prizes are inserted against their SortOrder (2 before 1), so the expected order cannot
        // come from insertion order alone.
        int later = Insert("INSERT INTO Prizes (Name, SortOrder) VALUES (@n, 2)", new() { ["@n"] = "A" + tag });
        int first = Insert("INSERT INTO Prizes (Name, SortOrder) VALUES (@n, 1)", new() { ["@n"] = "B" + tag });
        var people = new[] { "Ann", "Bob", "Cid" }.Select(n => Insert(StringTable.StringAt176(), new()
        {
            [StringTable.StringAt177()] = n,
            [StringTable.StringAt178()] = tag,
            [StringTable.StringAt179()] = n + ".jpg",
            [StringTable.StringAt180()] = 0
        })).ToList();
        try
        {
            RecordWinner(later, people[0], 1, 1, "2024-05-01 10:00:00");
            // Within prize first, Cid (number 2, 10:02) is written before Bob (number 1, 10:01),
            // yet the expected order puts Bob first.
            RecordWinner(first, people[2], 1, 2, "2024-05-01 10:02:00");
            RecordWinner(first, people[1], 1, 1, "2024-05-01 10:01:00");

            // AwardWindow.LoadResults reads each row by these names.
            var rows = Db.QueryDataTable(StringTable.StringAt54(), null).AsEnumerable()
                .Where(r => people.Contains(Convert.ToInt32(r[StringTable.Text759()])))
                .Select(r => (
                    Id: Convert.ToInt32(r[StringTable.StringAt129()]),
                    PrizeId: Convert.ToInt32(r[StringTable.Text758()]),
                    Prize: r[StringTable.Text760()]?.ToString(),
                    Name: r[StringTable.Text761()]?.ToString(),
                    Picture: r[StringTable.StringAt132()]?.ToString(),
                    No: Convert.ToInt32(r[StringTable.Text763()]),
                    WonAt: r[StringTable.Text765()]?.ToString()))
                .ToList();

            // Both winners of prize first (SortOrder 1) come ahead of Ann's win of prize later
            // (SortOrder 2).
            Assert.Equal(new[] { "Bob", "Cid", "Ann" }, rows.Select(r => r.Name));
            Assert.Equal(new[] { first, first, later }, rows.Select(r => r.PrizeId));
            Assert.Equal(new[] { "B" + tag, "B" + tag, "A" + tag }, rows.Select(r => r.Prize));
            Assert.Equal(new[] { "Bob.jpg", "Cid.jpg", "Ann.jpg" }, rows.Select(r => r.Picture));
            Assert.Equal(new[] { 1, 2, 1 }, rows.Select(r => r.No));
            // The WonAt text reads back exactly as it was stored.
            Assert.Equal("2024-05-01 10:01:00", rows[0].WonAt);
            Assert.All(rows, r => Assert.True(r.Id > 0));
        }
        finally
        {
            // Winner rows are deleted before their prize and the candidates, since each winner row
            // holds a prize id and a candidate id.
            foreach (int prize in new[] { later, first })
            {
                Db.ExecuteUpdate("DELETE FROM Winners WHERE PrizeId = @p", new() { ["@p"] = prize });
                Db.ExecuteUpdate(StringTable.Text631(), new() { [StringTable.StringAt175()] = prize });
            }
            foreach (int id in people) Db.ExecuteUpdate(StringTable.StringAt174(), new() { [StringTable.StringAt175()] = id });
        }
    }

    /// <summary>LogViewerWindow.ApplyFilter (or GetExportData with export set): conditions in the window's order.</summary>
    private static DataTable Filter(DateTime? start = null, DateTime? end = null, string day = null, string text = null, bool export = false)
    {
        // The export and the on-screen view use different base statements and endings but share
        // the same condition fragments.
        string sql = export ? StringTable.StringAt255() : StringTable.StringAt238();
        var p = new Dictionary<string, object>();
        if (start.HasValue)
        {
            sql += StringTable.StringAt239();
            p[StringTable.StringAt240()] = start.Value.ToString(StringTable.StringAt241());
        }
        if (end.HasValue)
        {
            sql += StringTable.StringAt242();
            // One day is added to the end date so the whole end day is covered; with end = today
            // the parameter is tomorrow's date, and the test expects today's rows to match.
            p[StringTable.StringAt243()] = end.Value.AddDays(1).ToString(StringTable.StringAt241());
        }
        if (day != null)
        {
            sql += StringTable.StringAt244();
            p[StringTable.StringAt245()] = day;
        }
        if (text != null)
        {
            sql += StringTable.StringAt246();
            // The search text is trimmed before being wrapped in StringAt248 on both sides, so
            // padded input like " 张三 " still matches.
            p[StringTable.StringAt247()] = StringTable.StringAt248() + text.Trim() + StringTable.StringAt248();
        }
        return Db.QueryDataTable(sql + (export ? StringTable.StringAt256() : StringTable.StringAt249()), p);
    }

    private static int Count() =>
        Convert.ToInt32(Db.QueryDataTable(StringTable.StringAt250(), null).Rows[0][StringTable.StringAt251()]);

    [Fact]
    public void LogFilterSelectsLoggedRowsByDatesDayAndText()
    {
        // Emptying the log first makes the counts depend only on the two entries written here.
        Db.ExecuteUpdate(StringTable.StringAt273(), null);
        Db.LogEvent("抽奖", "一等奖 张三");
        Db.LogEvent("重置", "清空中奖记录");
        DateTime today = DateTime.Today;
        string day = today.ToString(StringTable.StringAt241());

        // LoadDates: the day list offers the day the rows were written.
        var days = Db.QueryDataTable(StringTable.StringAt235(), null).AsEnumerable().Select(r => r[StringTable.StringAt237()]?.ToString());
        // With the log just emptied and both entries written today, the day list holds exactly one
        // day.
        Assert.Equal(new[] { day }, days);

        Assert.Equal(2, Filter().Rows.Count);
        Assert.Equal(2, Filter(start: today, end: today).Rows.Count);
        Assert.Equal(0, Filter(start: today.AddDays(1)).Rows.Count);
        Assert.Equal(0, Filter(end: today.AddDays(-1)).Rows.Count);
        Assert.Equal(2, Filter(day: day).Rows.Count);
        Assert.Equal(0, Filter(day: today.AddDays(-1).ToString(StringTable.StringAt241())).Rows.Count);

        // Only the first entry's second argument contains 张三; columns 3 and 4 hold the two
        // arguments given to LogEvent.
        DataRow hit = Assert.Single(Filter(text: " 张三 ").Rows.Cast<DataRow>());
        Assert.Equal("抽奖", hit[3]);
        Assert.Equal("一等奖 张三", hit[4]);
        Assert.Equal("重置", Assert.Single(Filter(day: day, text: "重置").Rows.Cast<DataRow>())[3]);
        // The export re-runs the same conditions and keeps the full time.
        DataRow exported = Assert.Single(Filter(text: "张三", export: true).Rows.Cast<DataRow>());
        // The exported time column starts with the day followed by a space, so it carries a time
        // of day after the date.
        Assert.StartsWith(day + " ", exported[2].ToString());
    }

    [Fact]
    public void LogCountFollowsLogEventAndClearLeavesOnlyItsOwnEntry()
    {
        Db.ExecuteUpdate(StringTable.StringAt273(), null);
        // Starts at zero right after the clear, then rises by one for each LogEvent.
        Assert.Equal(0, Count());
        Db.LogEvent("a", "1");
        Db.LogEvent("b", "2");
        Assert.Equal(2, Count());

        // BtnClear_Click: delete, then log the clear.
        Db.ExecuteUpdate(StringTable.StringAt273(), null);
        Db.LogEvent(StringTable.StringAt274(), StringTable.StringAt275());
        // After the clear and its logging, the one remaining row is the clear's own entry.
        Assert.Equal(1, Count());
        Assert.Equal(StringTable.StringAt274(), Assert.Single(Filter().Rows.Cast<DataRow>())[3]);
    }
}
