/*
 * Exercises saving and loading the candidate list, the undrawn-candidate check and the lottery
 * reset against the shared SettingsDatabase, running the windows' statements from StringTable.
 * Save runs all deletes and then all inserts or updates on one connection within one transaction,
 * committed only after every statement has succeeded. Replace deletes every stored candidate
 * through Save and inserts the given people, so each test starts from a known list. The tests
 * expect Load to return rows in SortOrder order.
 */
using System.Data;
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

/// <summary>
/// The candidate list as CandidateWindow saves and loads it, and MainWindow's 开始抽奖 check and
/// 重置抽奖, with their statements run through SettingsDatabase.Instance as the windows run them.
/// </summary>
public class CandidateTests
{
    /// <summary>CandidateWindow.SaveChangesToDatabase: deletes, then inserts (Id &lt;= 0) or updates, in one transaction.</summary>
    private static void Save(IEnumerable<int> deletedIds, IEnumerable<MediaItem> candidates)
    {
        var dm = SettingsDatabase.Instance;
        using var conn = dm.OpenConnection();
        // If any statement throws, Commit is skipped and disposing the uncommitted transaction
        // rolls back everything done on this connection, including the deletes.
        using var transaction = conn.BeginTransaction();
        foreach (var id in deletedIds)
            dm.ExecuteWithParams(conn, StringTable.StringAt174(), new Dictionary<string, object> { { StringTable.StringAt175(), id } });
        foreach (var c in candidates)
        {
            var p = new Dictionary<string, object>
            {
                { StringTable.StringAt177(), c.Name }, { StringTable.StringAt178(), c.GroupName },
                { StringTable.StringAt179(), c.ImagePath }, { StringTable.StringAt180(), c.SortOrder }
            };
            // Only updates take an Id parameter; new rows (Id <= 0, such as the -1 from Replace)
            // get their id from the database.
            if (c.Id > 0) p[StringTable.StringAt175()] = c.Id;
            dm.ExecuteWithParams(conn, c.Id <= 0 ? StringTable.StringAt176() : StringTable.StringAt181(), p);
        }
        transaction.Commit();
    }

    /// <summary>CandidateWindow.LoadCandidates.</summary>
    private static List<MediaItem> Load() =>
        SettingsDatabase.Instance.QueryDataTable(StringTable.StringAt128(), null).AsEnumerable().Select(row => new MediaItem
        {
            Id = Convert.ToInt32(row[StringTable.StringAt129()]),
            Name = row[StringTable.StringAt130()]?.ToString() ?? StringTable.StringAt4(),
            GroupName = row[StringTable.StringAt131()]?.ToString() ?? StringTable.StringAt4(),
            ImagePath = row[StringTable.StringAt132()]?.ToString() ?? StringTable.StringAt4(),
            IsDrawn = Convert.ToInt32(row[StringTable.StringAt133()]) == 1,
            SortOrder = Convert.ToInt32(row[StringTable.StringAt134()])
        }).ToList();

    /// <summary>删除全部, then the given people added in order, then 保存.</summary>
    private static List<MediaItem> Replace(params (string Name, string Group)[] people)
    {
        // Every stored id is deleted and the people are inserted with Id -1 and SortOrder set by
        // position, e.g. the third person gets 2.
        Save(Load().Select(c => c.Id), people.Select((p, i) => new MediaItem { Id = -1, Name = p.Name, GroupName = p.Group, SortOrder = i }));
        return Load();
    }

    /// <summary>MainWindow.BtnStartLottery_Click's check.</summary>
    private static int UndrawnCount() =>
        Convert.ToInt32(SettingsDatabase.Instance.QueryDataTable(StringTable.Text446(), null).Rows[0][StringTable.StringAt251()]);

    /// <summary>LotteryWindow marks a winner with this statement.</summary>
    private static void MarkDrawn(int id) =>
        SettingsDatabase.Instance.ExecuteUpdate(StringTable.StringAt375(), new() { [StringTable.StringAt175()] = id });

    [Fact]
    public void SavedListReadsBackInOrderWithGroups()
    {
        var first = Replace(("Ann", "A"), ("Bob", "B"), ("Cy", ""));
        Assert.Equal(new[] { ("Ann", "A"), ("Bob", "B"), ("Cy", "") }, first.Select(c => (c.Name, c.GroupName)));

        // Shuffled and regrouped, with Bob deleted: the stored rows are updated, not added again.
        first[2].SortOrder = 0;
        // Cy and Ann keep their positive ids, so Save updates them, while Bob's id goes in the
        // delete list.
        first[0].SortOrder = 1;
        first[0].GroupName = "C";
        Save(new[] { first[1].Id }, new[] { first[2], first[0] });

        var second = Load();
        Assert.Equal(new[] { ("Cy", ""), ("Ann", "C") }, second.Select(c => (c.Name, c.GroupName)));
        // Unchanged ids show the rows were updated rather than inserted again.
        Assert.Equal(new[] { first[2].Id, first[0].Id }, second.Select(c => c.Id));
    }

    [Fact]
    public void AFailingSaveKeepsTheListAsItWas()
    {
        var before = Replace(("Ann", "A"), ("Bob", "B"));

        // Name is NOT NULL, so the insert throws after the delete ran in the same transaction.
        Assert.ThrowsAny<Exception>(() => Save(new[] { before[0].Id }, new[] { new MediaItem { Id = -1, Name = null! } }));

        // The delete of Ann ran before the failing insert, but it was rolled back, so the same ids
        // remain.
        Assert.Equal(before.Select(c => c.Id), Load().Select(c => c.Id));
    }

    [Fact]
    public void StartCheckCountsOnlyCandidatesNotYetDrawnAndASaveKeepsThem()
    {
        var list = Replace(("Ann", ""), ("Bob", ""), ("Cy", ""));
        MarkDrawn(list[1].Id);
        Assert.Equal(2, UndrawnCount());

        // Save's parameters never include IsDrawn, so re-saving the loaded list leaves Bob's drawn
        // flag as it was.
        Save(Array.Empty<int>(), Load());
        Assert.Equal(2, UndrawnCount());

        MarkDrawn(list[0].Id);
        MarkDrawn(list[2].Id);
        Assert.Equal(0, UndrawnCount());
    }

    [Fact]
    public void ResetMakesEveryoneDrawableAgainAndResetsEveryPrize()
    {
        var db = SettingsDatabase.Instance;
        var list = Replace(("Ann", ""), ("Bob", ""));
        list.ForEach(c => MarkDrawn(c.Id));
        // Adding a prize makes sure the loop below has at least one prize to give progress and a
        // winner row to.
        db.ExecuteUpdate("INSERT INTO Prizes (Name) VALUES (@n)", new() { ["@n"] = "P" + Guid.NewGuid() });
        foreach (DataRow prize in db.QueryDataTable(StringTable.Text553(), null).Rows)
        {
            // LotteryWindow's progress update and winner row.
            db.ExecuteUpdate(StringTable.StringAt357(), new()
            {
                [StringTable.StringAt358()] = 2, [StringTable.StringAt359()] = 3, [StringTable.StringAt360()] = 1,
                [StringTable.StringAt175()] = prize[StringTable.StringAt129()]
            });
            db.ExecuteUpdate(StringTable.StringAt370(), new()
            {
                [StringTable.StringAt371()] = prize[StringTable.StringAt129()], [StringTable.StringAt359()] = list[0].Id,
                [StringTable.StringAt358()] = 2, [StringTable.StringAt372()] = 1, [StringTable.StringAt373()] = "2026-01-01 10:00:00"
            });
        }

        // MainWindow.BtnResetLottery_Click.
        db.ExecuteUpdate(StringTable.Text451(), null);
        db.ExecuteUpdate(StringTable.Text452(), null);
        db.ExecuteUpdate(StringTable.Text453(), null);
        db.ExecuteUpdate(StringTable.Text454(), null);

        // After the four reset statements, both candidates count as undrawn again, every prize's
        // counters read 0, and Winners is empty.
        Assert.Equal(2, UndrawnCount());
        Assert.All(db.QueryDataTable(StringTable.Text553(), null).AsEnumerable(), p =>
        {
            Assert.Equal(0, Convert.ToInt32(p[StringTable.StringAt301()]));
            Assert.Equal(0, Convert.ToInt32(p[StringTable.StringAt302()]));
            Assert.Equal(0, Convert.ToInt32(p["IsCompleted"]));
        });
        // COUNT(*) comes back as a 64-bit integer, so the expected value is 0L.
        Assert.Equal(0L, db.QueryDataTable("SELECT COUNT(*) FROM Winners").Rows[0][0]);
    }
}
