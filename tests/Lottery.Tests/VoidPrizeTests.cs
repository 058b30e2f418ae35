/*
 * Checks the void window's statements end to end. DrawOneWinner records one completed pick with
 * the draw's statements. WindowSql pulls the SQL literals of a named method out of the window's
 * source file. Each test runs those literals in a transaction as a button would, then reads the
 * result back through the list query, the prize row and the redraw queries. Literals are picked by
 * their position in source order, so adding or moving one in those methods shifts the indexes used
 * here.
 */
using System.Data;
using System.Text.RegularExpressions;
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

/// <summary>
/// VoidPrizeWindow's statements on a winner that the draw's statements recorded. The window is WPF,
/// so its statements are read from its source file and run as they stand.
/// </summary>
public class VoidPrizeTests
{
    /// <summary>
    /// Read once when the class is first used, so this class keeps the instance it saw then.
    /// </summary>
    private static readonly SettingsDatabase Db = SettingsDatabase.Instance;

    /// <summary>The SQL literals of one method of VoidPrizeWindow, in source order.</summary>
    private static List<string> WindowSql(string method)
    {
        // Climbs from the test output folder to the first ancestor that holds the window's source
        // file.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        string rel = Path.Combine("src", "TelsaTo", "WPF", "Views", "VoidPrizeWindow.xaml.cs");
        while (!File.Exists(Path.Combine(dir.FullName, rel))) dir = dir.Parent!;
        string src = File.ReadAllText(Path.Combine(dir.FullName, rel));
        // A method's text runs from its signature to the next line opening a private member at
        // this indentation, or to the end of the file.
        int start = src.IndexOf("void " + method + "(");
        int end = src.IndexOf("\n        private ", start);
        // Keeps literals that start with SELECT, UPDATE or DELETE, or with a space before WHERE or
        // ORDER BY. Pieces of one query therefore come back as consecutive items.
        return Regex.Matches(src[start..(end < 0 ? src.Length : end)], "\"((?:SELECT|UPDATE|DELETE| WHERE| ORDER BY)[^\"]*)\"")
            .Select(m => m.Groups[1].Value).ToList();
    }

    private static Dictionary<string, object> Id(int id) => new() { { "@id", id } };

    private static DataRow Prize(int id) => Db.QueryDataTable(StringTable.StringAt293(), new() { { StringTable.StringAt175(), id } }).Rows[0];

    /// <summary>A one-place prize and a candidate, then one pick as LotteryWindow.FinishDraw records it.</summary>
    private static (int prizeId, int candidateId) DrawOneWinner()
    {
        // The Guid without hyphens, prefixed with P or C, gives the prize and the candidate unique
        // names.
        string tag = Guid.NewGuid().ToString("N");
        // One place, one draw per round, effect -1, scope StringAt212 and sort order 0.
        Db.ExecuteUpdate(StringTable.Text609(), new()
        {
            { StringTable.StringAt177(), "P" + tag }, { StringTable.Text610(), 1 }, { StringTable.Text611(), 1 },
            { StringTable.Text612(), 0 }, { StringTable.Text613(), 0 }, { StringTable.Text614(), -1 },
            { StringTable.Text615(), StringTable.StringAt212() }, { StringTable.Text616(), "" },
            { StringTable.Text617(), "" }, { StringTable.StringAt180(), 0 }
        });
        Db.ExecuteUpdate(StringTable.StringAt176(), new()
        {
            { StringTable.StringAt177(), "C" + tag }, { StringTable.StringAt178(), "" },
            { StringTable.StringAt179(), "" }, { StringTable.StringAt180(), 0 }
        });
        // Both Ids are found through the tagged names, and Single throws if a tag matches no row
        // or several rows.
        int prizeId = Db.QueryDataTable(StringTable.Text553(), null).AsEnumerable()
            .Where(r => (string)r[StringTable.StringAt130()] == "P" + tag).Select(r => Convert.ToInt32(r[StringTable.StringAt129()])).Single();
        int candidateId = Db.QueryDataTable(StringTable.StringAt128(), null).AsEnumerable()
            .Where(r => (string)r[StringTable.StringAt130()] == "C" + tag).Select(r => Convert.ToInt32(r[StringTable.StringAt129()])).Single();

        // The winner record, the candidate update and the progress (round 1, one drawn, completed)
        // commit together.
        using var conn = Db.OpenConnection();
        using var tx = conn.BeginTransaction();
        Db.ExecuteWithParams(conn, StringTable.StringAt370(), new()
        {
            { StringTable.StringAt371(), prizeId }, { StringTable.StringAt359(), candidateId }, { StringTable.StringAt358(), 1 },
            { StringTable.StringAt372(), 1 }, { StringTable.StringAt373(), DateTime.Now.ToString(StringTable.StringAt10()) }
        });
        Db.ExecuteWithParams(conn, StringTable.StringAt375(), new() { { StringTable.StringAt175(), candidateId } });
        Db.ExecuteWithParams(conn, StringTable.StringAt357(), new()
        {
            { StringTable.StringAt358(), 1 }, { StringTable.StringAt359(), 1 }, { StringTable.StringAt360(), 1 }, { StringTable.StringAt175(), prizeId }
        });
        tx.Commit();
        return (prizeId, candidateId);
    }

    /// <summary>LoadData's query with the round filter on, as the window runs it for a chosen round.</summary>
    private static DataRow? Listed(int prizeId, string round)
    {
        var sql = WindowSql("LoadData");
        // LoadData's first three literals joined together form the round-filtered query. The round
        // is passed as text.
        var rows = Db.QueryDataTable(sql[0] + sql[1] + sql[2], new() { { "@round", round } });
        // Text758 holds the prize Id. The result is null when this prize has no row in that round.
        return rows.AsEnumerable().SingleOrDefault(r => Convert.ToInt32(r[StringTable.Text758()]) == prizeId);
    }

    [Fact]
    public void DrawnWinnerIsListedVoidedAndRestored()
    {
        var (prizeId, candidateId) = DrawOneWinner();

        // The round stored on the prize, 1 after DrawOneWinner, as text for the round filter.
        string round = Convert.ToString(Prize(prizeId)[StringTable.StringAt301()])!;
        // LoadRounds' first literal must offer that round.
        var rounds = Db.QueryDataTable(WindowSql("LoadRounds")[0], null);
        Assert.Contains(round, rounds.AsEnumerable().Select(r => r[StringTable.StringAt301()]?.ToString()));
        DataRow row = Listed(prizeId, round)!;
        Assert.Equal(candidateId, Convert.ToInt32(row[StringTable.Text759()]));
        Assert.StartsWith("P", row[StringTable.Text760()].ToString());
        Assert.StartsWith("C", row[StringTable.Text761()].ToString());
        // The record's number, 1 for the first pick.
        Assert.Equal(1, Convert.ToInt32(row[StringTable.Text763()]));
        Assert.False(Convert.ToBoolean(row["IsVoid"]));
        // The winner record's own Id, which the void and restore statements take.
        int winnerId = Convert.ToInt32(row["id"]);

        // btnVoid_Click with the list kept: the record is marked, the prize gets its place back.
        var voidSql = WindowSql("btnVoid_Click");
        using (var conn = Db.OpenConnection())
        using (var tx = conn.BeginTransaction())
        {
            // With the list kept, only the first and third literals run, and the candidate
            // statement in between is skipped. The drawn count falls from 1 to 0.
            Db.ExecuteWithParams(conn, voidSql[0], Id(winnerId));
            Db.ExecuteWithParams(conn, voidSql[2], Id(prizeId));
            tx.Commit();
        }
        Assert.True(Convert.ToBoolean(Listed(prizeId, round)!["IsVoid"]));
        Assert.Equal(0, Convert.ToInt32(Prize(prizeId)[StringTable.StringAt302()]));
        // The pending redraw query for this prize now counts 1.
        var pending = Db.QueryDataTable(StringTable.Text386() + prizeId + StringTable.Text387(), null);
        Assert.Equal(1, Convert.ToInt32(pending.Rows[0][StringTable.StringAt251()]));
        // ShowRedrawDialog offers the prize in the form RedrawPrizeDialog reads.
        var offered = Db.QueryDataTable(WindowSql("ShowRedrawDialog")[0], null).AsEnumerable()
            .Single(r => Convert.ToInt32(r[StringTable.StringAt129()]) == prizeId);
        // The redraw offer reads 1 for the one voided place.
        Assert.Equal(1, Convert.ToInt32(offered[StringTable.LookupString804()]));

        // btnRestore_Click undoes it.
        var restoreSql = WindowSql("btnRestore_Click");
        using (var conn = Db.OpenConnection())
        using (var tx = conn.BeginTransaction())
        {
            // Restore runs all three literals in order: record, candidate, then prize. The drawn
            // count returns to 1.
            Db.ExecuteWithParams(conn, restoreSql[0], Id(winnerId));
            Db.ExecuteWithParams(conn, restoreSql[1], Id(candidateId));
            Db.ExecuteWithParams(conn, restoreSql[2], Id(prizeId));
            tx.Commit();
        }
        Assert.False(Convert.ToBoolean(Listed(prizeId, round)!["IsVoid"]));
        Assert.Equal(1, Convert.ToInt32(Prize(prizeId)[StringTable.StringAt302()]));
    }

    [Fact]
    public void VoidWithListRemovalTakesTheWinnerOffTheAwardList()
    {
        var (prizeId, candidateId) = DrawOneWinner();
        var voidSql = WindowSql("btnVoid_Click");
        using (var conn = Db.OpenConnection())
        using (var tx = conn.BeginTransaction())
        {
            // All three void literals run, the second with the candidate's Id. The record's Id is
            // read from the round 1 list before the void.
            foreach (var (sql, id) in new[] { (voidSql[0], Convert.ToInt32(Listed(prizeId, "1")!["id"])), (voidSql[1], candidateId), (voidSql[2], prizeId) })
                Db.ExecuteWithParams(conn, sql, Id(id));
            tx.Commit();
        }
        // After removal the winner no longer appears in LoadData's list for round 1.
        Assert.Null(Listed(prizeId, "1"));
    }
}
