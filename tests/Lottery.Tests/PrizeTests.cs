/*
 * Runs the prize windows' SQL against the real database. This covers the add, edit and delete
 * statements from the string table, the quick-add statements read as literals from that window's
 * source file, and the result window's queries. Each test tags its rows with a Guid and finds them
 * by that tag through the list query. It deletes them again, in a finally block where the test has
 * one, so no test rows stay in the shared file.
 */
using System.Data;
using System.Text.RegularExpressions;
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

/// <summary>PrizeWindow's, QuickAddPrizeWindow's and ResultWindow's statements against the data layer's schema.</summary>
public class PrizeTests
{
    private static SettingsDatabase Db => SettingsDatabase.Instance;

    /// <summary>The parameters PrizeWindow passes with PrizeEditWindow's values (AddPrize_Click adds the sort order).</summary>
    private static Dictionary<string, object> Fields(string name, int winners, int effect, string scope) => new()
    {
        [StringTable.StringAt177()] = name,
        [StringTable.Text610()] = winners,
        [StringTable.Text611()] = 2,
        [StringTable.Text612()] = 7,
        [StringTable.Text613()] = 4,
        [StringTable.Text614()] = effect,
        [StringTable.Text615()] = scope,
        [StringTable.Text616()] = "desc",
        [StringTable.Text617()] = "img/p.png",
    };

    /// <summary>The row of LoadPrizeData's query for the prize of this name, or null.</summary>
    private static DataRow? Listed(string name) => Db.QueryDataTable(StringTable.Text553(), null).AsEnumerable()
        .SingleOrDefault(r => r[StringTable.StringAt130()]?.ToString() == name);

    private static int AddPrize(string name, int sortOrder)
    {
        // Adds a prize with 5 winners, effect 1 and scope StringAt212 at the given sort order. The
        // Id is then found by name, so the name must be unique or SingleOrDefault throws.
        var fields = Fields(name, 5, 1, StringTable.StringAt212());
        fields[StringTable.StringAt180()] = sortOrder;
        Db.ExecuteUpdate(StringTable.Text609(), fields);
        return Convert.ToInt32(Listed(name)![StringTable.StringAt129()]);
    }

    private static void Remove(params int[] prizeIds)
    {
        foreach (int id in prizeIds)
        {
            // Winner rows of each prize go before the prize itself.
            Db.ExecuteUpdate("DELETE FROM Winners WHERE PrizeId = @p", new() { ["@p"] = id });
            Db.ExecuteUpdate(StringTable.Text631(), new() { [StringTable.StringAt175()] = id });
        }
    }

    /// <summary>A statement of QuickAddPrizeWindow, a WPF window, taken from its source so that the program's own text runs.</summary>
    private static string QuickAddSql(string start)
    {
        // Path relative to the repository root. The loop climbs from the test output folder until
        // an ancestor holds this file.
        const string file = "src/TelsaTo/WPF/Views/QuickAddPrizeWindow.xaml.cs";
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, file))) dir = dir.Parent!;
        // Returns the first string literal that starts with the given text, up to the next double
        // quote, without the quotes. If nothing matches it returns an empty string.
        return Regex.Match(File.ReadAllText(Path.Combine(dir.FullName, file)), "\"(" + Regex.Escape(start) + "[^\"]*)\"").Groups[1].Value;
    }

    [Fact]
    public void PrizeAddedEditedAndDeletedReadsBackAsTheListShowsIt()
    {
        string name = "PrizeTests-" + Guid.NewGuid();
        // Sort order 3, which the list's StringAt134 column must still show after the edit.
        int id = AddPrize(name, 3);
        Assert.Equal(StringTable.StringAt212(), Listed(name)![StringTable.StringAt298()]);

        // Every edited field differs from the add, so the joined row below shows which values the
        // update stored.
        var edit = Fields(name + "-2", 9, 6, "A,B");
        edit[StringTable.StringAt175()] = id;
        // The edit renames the prize, so the old name must be gone from the list.
        Db.ExecuteUpdate(StringTable.Text622(), edit);
        Assert.Null(Listed(name));
        var row = Listed(name + "-2")!;
        string[] columns =
        {
            StringTable.StringAt129(), StringTable.StringAt294(), StringTable.StringAt295(), StringTable.StringAt296(), StringTable.StringAt297(),
            StringTable.StringAt303(), StringTable.StringAt298(), StringTable.StringAt299(), StringTable.StringAt300(), StringTable.StringAt134()
        };
        // Columns in array order: 9 winners, the fixed 2, 7 and 4, effect 6, scope A,B, the
        // description, the image, and sort order 3 kept from the add.
        Assert.Equal($"{id}|9|2|7|4|6|A,B|desc|img/p.png|3", string.Join("|", columns.Select(c => row[c])));

        Db.ExecuteUpdate(StringTable.Text631(), new() { [StringTable.StringAt175()] = id });
        Assert.Null(Listed(name + "-2"));
    }

    [Fact]
    public void QuickAddedPrizeIsDrawnRightAfterTheCurrentOne()
    {
        string tag = "PrizeTests-" + Guid.NewGuid();
        // Neighbours at sort orders 500,000 and 500,001 stand for the prize being drawn and the
        // one after it.
        int current = AddPrize(tag + "-current", 500_000);
        int following = AddPrize(tag + "-following", 500_001);
        // Stays 0 until the insert returns its Id, and Remove still receives it if an earlier step
        // throws.
        int added = 0;
        try
        {
            // ConfirmBtn_Click creating a prize while `current` is drawn.
            int sortOrder = Convert.ToInt32(Db.QueryDataTable(QuickAddSql("SELECT SortOrder FROM Prizes"), new() { ["@id"] = current })
                .Rows[0][StringTable.StringAt134()]) + 1;
            // sortOrder is current's 500,000 plus one. This update shifts sort orders by one
            // before the new prize is inserted at that value.
            Db.ExecuteUpdate(QuickAddSql("UPDATE Prizes SET SortOrder=SortOrder+1"), new() { ["@sort"] = sortOrder, ["@id"] = current });
            // The insert literal runs as a query, and the first cell of its result is taken as the
            // new prize's Id.
            added = Convert.ToInt32(Db.QueryDataTable(QuickAddSql("INSERT INTO Prizes ("), new()
            {
                ["@name"] = tag + "-added", ["@cnt"] = 1, ["@dpr"] = 1, ["@cols"] = 1, ["@scroll"] = 0, ["@eff"] = 0, ["@sort"] = sortOrder
            }).Rows[0][0]);

            // LotteryWindow moves on from a finished prize with StringAt337.
            int Next(int id)
            {
                // Reads the finished prize's own sort order, which is passed with its Id.
                var done = Db.QueryDataTable(StringTable.StringAt293(), new() { [StringTable.StringAt175()] = id }).Rows[0];
                return Convert.ToInt32(Db.QueryDataTable(StringTable.StringAt337(), new()
                {
                    [StringTable.StringAt338()] = done[StringTable.StringAt134()], [StringTable.StringAt339()] = id
                }).Rows[0][StringTable.StringAt129()]);
            }
            // current leads to added, and added leads to following, so the quick-added prize sits
            // between them.
            Assert.Equal(added, Next(current));
            Assert.Equal(following, Next(added));
        }
        finally { Remove(current, following, added); }
    }

    [Fact]
    public void ResultQueriesReturnARecordedWinner()
    {
        string tag = "PrizeTests-" + Guid.NewGuid();
        int prize = AddPrize(tag, 500_000);
        // CandidateWindow's insert, then DrawWinner's record of the pick.
        Db.ExecuteUpdate(StringTable.StringAt176(), new()
        {
            [StringTable.StringAt177()] = tag + "-person", [StringTable.StringAt178()] = tag + "-group", [StringTable.StringAt179()] = "", [StringTable.StringAt180()] = 0
        });
        // The candidate's Id is found through its tagged name, which no other row shares.
        int person = Convert.ToInt32(Db.QueryDataTable("SELECT Id FROM Candidates WHERE Name = @n", new() { ["@n"] = tag + "-person" }).Rows[0][0]);
        try
        {
            // One winner record for round 1 with number 1, stamped with the current time.
            Db.ExecuteUpdate(StringTable.StringAt370(), new()
            {
                [StringTable.StringAt371()] = prize, [StringTable.StringAt359()] = person, [StringTable.StringAt358()] = 1,
                [StringTable.StringAt372()] = 1, [StringTable.StringAt373()] = DateTime.Now.ToString(StringTable.StringAt10())
            });

            // The winner's row is the only one whose values contain the prize's tag.
            var winner = Db.QueryDataTable(StringTable.Text691(), null).AsEnumerable().Single(r => r.ItemArray.Contains(tag));
            Assert.Contains(tag + "-person", winner.ItemArray);
            // The column ResultWindow hides while groups are off.
            Assert.Equal(tag + "-group", winner[StringTable.Text690()]);
            var perPrize = Db.QueryDataTable(StringTable.Text693(), null).AsEnumerable().Single(r => r.ItemArray.Contains(tag));
            // The last column of this prize's row counts its winners, which is 1 here.
            Assert.Equal(1, Convert.ToInt32(perPrize.ItemArray.Last()));
        }
        finally
        {
            Remove(prize);
            // The candidate is deleted after the prize and its winner rows.
            Db.ExecuteUpdate(StringTable.StringAt174(), new() { [StringTable.StringAt175()] = person });
        }
    }

    [Fact]
    public void GroupSelectWindowOffersEachCandidateGroupOnce()
    {
        // Two candidates in GrpA and one in GrpB, so each group name must come back only once.
        var ids = new[] { "GrpA", "GrpA", "GrpB" }.Select(g => Convert.ToInt32(Db.QueryDataTable(
            "INSERT INTO Candidates (Name, GroupName) VALUES ('x', @g); SELECT last_insert_rowid()", new() { ["@g"] = g }).Rows[0][0])).ToList();
        try
        {
            // GroupSelectWindow.LoadPoolOptions' statement.
            var groups = Db.QueryDataTable("SELECT Effect2_Param FROM Lottery_Red_Mode", null).AsEnumerable()
                .Select(r => r["Effect2_Param"]?.ToString()).Where(g => g!.StartsWith("Grp")).OrderBy(g => g);
            // Only names starting with Grp are compared, so other rows in the file don't matter.
            // The order is sorted here, not by the statement.
            Assert.Equal(new[] { "GrpA", "GrpB" }, groups);
        }
        finally
        {
            foreach (int id in ids) Db.ExecuteUpdate(StringTable.StringAt174(), new() { [StringTable.StringAt175()] = id });
        }
    }
}
