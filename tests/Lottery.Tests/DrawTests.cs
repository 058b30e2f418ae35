/*
 * Runs the list draw's statements, taken from the string table, against the real database in the
 * order the draw window uses them. Seed creates a prize and three candidates in a group of their
 * own. Undrawn builds the candidate query for a scope. Draw writes each pick and then the prize's
 * progress in one transaction. Remove deletes everything again in a finally block. The seeded sort
 * order of -1,000,000 and the Guid group name keep other rows in the shared file from changing
 * which prize comes first or which candidates are counted.
 */
using System.Data;
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

/// <summary>The list draw's statements, in the order LotteryWindow runs them, against the data layer's schema.</summary>
public class DrawTests
{
    /// <summary>
    /// Every call goes to the shared instance, so these tests use the same database file as the
    /// other test classes.
    /// </summary>
    private static SettingsDatabase Db => SettingsDatabase.Instance;

    /// <summary>A prize that sorts before any other, and three candidates of a group of their own.</summary>
    private static (int PrizeId, string Group, List<int> People) Seed(int winnerCount, int perRound)
    {
        // A group name unique to this call keeps these candidates apart from rows left by other
        // tests.
        string group = "DrawTests-" + Guid.NewGuid();
        // The insert and last_insert_rowid run as one command text, so the single cell returned is
        // the new prize's Id. The group is stored as the prize's draw scope.
        int prizeId = Convert.ToInt32(Db.QueryDataTable(
            "INSERT INTO Prizes (Name, WinnerCount, DrawPerRound, SortOrder, DrawScope) VALUES (@n, @w, @d, @s, @g); SELECT last_insert_rowid()",
            new() { ["@n"] = "Prize", ["@w"] = winnerCount, ["@d"] = perRound, ["@s"] = -1_000_000, ["@g"] = group }).Rows[0][0]);
        var people = new List<int>();
        // Candidates are inserted in this order, so People holds the Ids of Ann, Bob and Cid in
        // that order.
        foreach (string name in new[] { "Ann", "Bob", "Cid" })
        {
            people.Add(Convert.ToInt32(Db.QueryDataTable("INSERT INTO Candidates (Name, GroupName) VALUES (@n, @g); SELECT last_insert_rowid()",
                new() { ["@n"] = name, ["@g"] = group }).Rows[0][0]));
        }
        return (prizeId, group, people);
    }

    private static void Remove(int prizeId, List<int> people)
    {
        // Winner rows that refer to the prize and the candidates by Id are removed before those
        // rows.
        Db.ExecuteUpdate("DELETE FROM Winners WHERE PrizeId = @p", new() { ["@p"] = prizeId });
        Db.ExecuteUpdate("DELETE FROM Prizes WHERE Id = @p", new() { ["@p"] = prizeId });
        foreach (int id in people) Db.ExecuteUpdate("DELETE FROM Candidates WHERE Id = @c", new() { ["@c"] = id });
    }

    /// <summary>LoadCandidatesForDraw with group mode on: the undrawn candidates of the prize's scope.</summary>
    private static List<int> Undrawn(string scope)
    {
        // Text755 is placed on each side of the scope, and any Text755 inside the scope is
        // replaced with Text756 first, before the scope is joined into the SQL text.
        string sql = StringTable.StringAt306() + StringTable.StringAt307()
            + StringTable.Text755() + scope.Replace(StringTable.Text755(), StringTable.Text756()) + StringTable.Text755()
            + StringTable.StringAt107() + StringTable.StringAt308();
        // Rows whose StringAt133 column equals 1 are dropped, and the Ids of the rest come back in
        // query order.
        return Db.QueryDataTable(sql, null).AsEnumerable()
            .Where(r => Convert.ToInt32(r[StringTable.StringAt133()]) != 1)
            .Select(r => Convert.ToInt32(r[StringTable.StringAt129()])).ToList();
    }

    /// <summary>
    /// FinishDraw: DrawWinner's writes for each pick (a new draw takes the smallest unused number and
    /// consumes a voided row), then the progress, in one transaction.
    /// </summary>
    private static void Draw(int prizeId, int round, int drawnBefore, int winnerCount, IEnumerable<int> winners, bool newDraw = false)
    {
        // One connection and transaction cover all picks, so the winner rows, candidate updates,
        // log rows and progress commit together or not at all.
        using var conn = Db.OpenConnection();
        using var transaction = conn.BeginTransaction();
        int drawn = drawnBefore;
        foreach (int id in winners)
        {
            // drawn counts the places taken so far. With drawnBefore 0 and two winners it ends at
            // 2.
            drawn++;
            // Winner numbers already used for this prize. They are read inside the transaction, so
            // picks made earlier in this loop are included.
            var used = Db.QueryTable(conn, StringTable.StringAt384() + prizeId, null).AsEnumerable().Select(r => Convert.ToInt32(r[StringTable.Text763()])).ToHashSet();
            // For a new draw this is the smallest number missing from 1..Count+1: used {2} gives
            // 1, used {1,2} gives 3. Otherwise it is the running count.
            int winnerNo = newDraw ? Enumerable.Range(1, used.Count + 1).First(n => !used.Contains(n)) : drawn;
            Db.ExecuteWithParams(conn, StringTable.StringAt370(), new()
            {
                [StringTable.StringAt371()] = prizeId,
                [StringTable.StringAt359()] = id,
                [StringTable.StringAt358()] = round,
                [StringTable.StringAt372()] = winnerNo,
                [StringTable.StringAt373()] = DateTime.Now.ToString(StringTable.StringAt10())
            });
            // Only a new draw runs this extra statement for the prize, after its winner row has
            // been written.
            if (newDraw) Db.ExecuteWithParams(conn, StringTable.StringAt374(), new() { [StringTable.StringAt371()] = prizeId });
            // Updates the picked candidate by Id, after which Undrawn no longer returns it, as the
            // tests check.
            Db.ExecuteWithParams(conn, StringTable.StringAt375(), new() { [StringTable.StringAt175()] = id });
            Db.LogEventOn(conn, newDraw ? StringTable.StringAt377() : StringTable.StringAt376(), "DrawTests " + prizeId + "/" + id);
        }
        // Progress is written once, after the loop. The completed flag is 1 when drawn reaches
        // winnerCount: 2 of 3 gives 0, and 3 of 3 gives 1.
        Db.ExecuteWithParams(conn, StringTable.StringAt357(), new()
        {
            [StringTable.StringAt358()] = round,
            [StringTable.StringAt359()] = drawn,
            [StringTable.StringAt360()] = drawn >= winnerCount ? 1 : 0,
            [StringTable.StringAt175()] = prizeId
        });
        transaction.Commit();
    }

    [Fact]
    public void DrawRecordsTheWinnersAndTheNextDrawNoLongerOffersThem()
    {
        // Three places with two per round, so the first Draw fills two places and the second Draw
        // fills the last one.
        var (prizeId, group, people) = Seed(winnerCount: 3, perRound: 2);
        try
        {
            // The first row is the first unfinished prize, and the seeded sort order makes that
            // this prize.
            DataRow prize = Db.QueryDataTable(StringTable.StringAt292(), null).Rows[0];
            Assert.Equal(prizeId, Convert.ToInt32(prize[StringTable.StringAt129()]));
            Assert.Equal(group, prize[StringTable.StringAt298()]);
            Assert.Equal(people, Undrawn(group));

            Draw(prizeId, round: 1, drawnBefore: 0, winnerCount: 3, people.Take(2));

            // After round 1 the prize row reads round 1 and drawn count 2.
            DataRow after = Db.QueryDataTable(StringTable.StringAt293(), new() { [StringTable.StringAt175()] = prizeId }).Rows[0];
            Assert.Equal(1, Convert.ToInt32(after[StringTable.StringAt301()]));
            Assert.Equal(2, Convert.ToInt32(after[StringTable.StringAt302()]));
            // The prize Id is joined between the two fixed parts. The result lists this prize's
            // winners, Ann then Bob.
            var ticker = Db.QueryDataTable(StringTable.StringAt340() + prizeId + StringTable.StringAt341(), null);
            Assert.Equal(new[] { "Ann", "Bob" }, ticker.AsEnumerable().Select(r => (string)r[StringTable.StringAt130()]));
            // One log row per pick, matched through the details text that Draw writes.
            Assert.Equal(2, Db.QueryDataTable("SELECT * FROM ActivityLog WHERE Details LIKE @d", new() { ["@d"] = "DrawTests " + prizeId + "/%" }).Rows.Count);
            Assert.Equal(new[] { people[2] }, Undrawn(group));

            // The last place completes the prize, so the next unfinished prize is another one.
            Draw(prizeId, round: 2, drawnBefore: 2, winnerCount: 3, people.Skip(2));
            Assert.Empty(Undrawn(group));
            Assert.DoesNotContain(Db.QueryDataTable(StringTable.StringAt292(), null).AsEnumerable(),
                r => Convert.ToInt32(r[StringTable.StringAt129()]) == prizeId);
        }
        finally
        {
            // Runs even after a failed assertion, so no seeded prize or candidate stays in the
            // file.
            Remove(prizeId, people);
        }
    }

    [Fact]
    public void NextPrizeFollowsBySortOrderAndIsCountedWhileOneIsLeft()
    {
        // Two one-place prizes with the same sort order. The one seeded second is expected to
        // follow the first.
        var (first, _, people) = Seed(winnerCount: 1, perRound: 1);
        var (second, _, others) = Seed(winnerCount: 1, perRound: 1);
        try
        {
            // Parameters of the finished prize: its sort order and its Id.
            var order = new Dictionary<string, object> { [StringTable.StringAt338()] = -1_000_000, [StringTable.StringAt339()] = first };
            Assert.Equal(second, Convert.ToInt32(Db.QueryDataTable(StringTable.StringAt337(), order).Rows[0][StringTable.StringAt129()]));
            // Text389 with the same parameters must count more than zero while the second prize is
            // still unfinished.
            Assert.True(Convert.ToInt32(Db.QueryDataTable(StringTable.Text389(), order).Rows[0][StringTable.StringAt251()]) > 0);
        }
        finally
        {
            Remove(first, people);
            Remove(second, others);
        }
    }

    [Fact]
    public void RedrawFillsTheVoidedPlaceAndThenSwitchesBack()
    {
        var (prizeId, _, people) = Seed(winnerCount: 1, perRound: 1);
        try
        {
            // The first pick gets winner number 1 and completes the one-place prize.
            Draw(prizeId, round: 1, drawnBefore: 0, winnerCount: 1, people.Take(1));
            // VoidPrizeWindow: the record is voided and its place given back.
            Db.ExecuteUpdate("UPDATE Winners SET IsVoid = 1 WHERE PrizeId = @p", new() { ["@p"] = prizeId });
            // Gives the place back: drawn count 1 becomes 0, and the prize is open again.
            Db.ExecuteUpdate("UPDATE Prizes SET DrawnCount = DrawnCount - 1, IsCompleted = 0 WHERE Id = @p", new() { ["@p"] = prizeId });
            // The prize Id is joined into the pending query, whose StringAt251 column reads 1
            // after the void.
            string pending = StringTable.Text386() + prizeId + StringTable.Text387();
            Assert.Equal(1, Convert.ToInt32(Db.QueryDataTable(pending, null).Rows[0][StringTable.StringAt251()]));

            // The redraw picks Bob with newDraw on, so the gap search sets the number and the
            // extra statement runs.
            Draw(prizeId, round: 1, drawnBefore: 0, winnerCount: 1, people.Skip(1).Take(1), newDraw: true);

            Assert.Empty(Db.QueryDataTable(pending, null).Rows);
            var rows = Db.QueryDataTable("SELECT IsVoid, SequenceNumber FROM Winners WHERE PrizeId = @p ORDER BY Id", new() { ["@p"] = prizeId }).AsEnumerable();
            // Rows in insertion order: the voided record reads IsVoid 2 and number 1. The new pick
            // reads IsVoid 0 and number 2, because number 1 is still in use.
            Assert.Equal(new[] { (2L, 1L), (0L, 2L) }, rows.Select(r => ((long)r[0], (long)r[1])));
        }
        finally
        {
            Remove(prizeId, people);
        }
    }
}
