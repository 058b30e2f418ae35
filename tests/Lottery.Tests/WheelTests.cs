/*
 * Runs the wheel's SQL statements, each fetched from StringTable, against the shared
 * SettingsDatabase.Instance. One test saves prize rows through a helper and reads them back twice:
 * once in full and once through a query limited by a parameter. The other test inserts a result
 * row, reads it back, and then clears the history.
 */
using System.Data;
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

/// <summary>
/// The wheel's statements against the schema that SettingsDatabase.Initialize creates, run as
/// WheelPrizeSettingsWindow, WheelOtherSettingsWindow and WheelLotteryWindow run them.
/// </summary>
public class WheelTests
{
    /// <summary>
    /// Seeds count prize rows. order 0 gets the name from StringTable, the 1 flag and number 1.
    /// Later rows get "P"+order, flag 0, number order+1 and the value order % 2.
    /// </summary>
    private static void SaveAsSettingsWindow(int count)
    {
        var db = SettingsDatabase.Instance;
        using var conn = db.OpenConnection();
        using var tx = conn.BeginTransaction();
        // Runs on the same connection before the inserts, so it commits together with them.
        db.ExecuteWithParams(conn, StringTable.LookupString906(), null);
        for (int order = 0; order < count; order++)
        {
            db.ExecuteWithParams(conn, StringTable.LookupString907(), new Dictionary<string, object>
            {
                { StringTable.LookupString908(), order == 0 ? StringTable.LookupString848() : "P" + order },
                { StringTable.LookupString909(), order + 1 },
                { StringTable.LookupString910(), "Ctrl+" + order },
                { StringTable.LookupString911(), "09:00" },
                { StringTable.LookupString912(), "18:00" },
                { StringTable.LookupString913(), "img.png" },
                { StringTable.LookupString914(), "win.mp3" },
                { StringTable.LookupString915(), 3 },
                { StringTable.LookupString916(), order % 2 },
                { StringTable.LookupString917(), order == 0 ? 1 : 0 },
                { StringTable.LookupString918(), order },
            });
        }
        // Nothing is written until this commit; disposing tx without it discards the work.
        tx.Commit();
    }

    [Fact]
    public void SavedPrizesAreReadBackBySettingsAndCappedByWindow()
    {
        int cap = Licensing.MaxWheelPrizes;
        // Saves one row past the cap so the capped query has a row to drop; with cap 5, orders 0
        // to 5 are saved.
        SaveAsSettingsWindow(cap + 1);

        var all = SettingsDatabase.Instance.QueryDataTable(StringTable.LookupString813(), null);
        Assert.Equal(cap + 1, all.Rows.Count);
        DataRow second = all.Rows[1];
        // Row index 1 holds order 1: number 2, "Ctrl+1", order % 2 = 1, flag 0 and order 1.
        Assert.True(Convert.ToInt32(second[StringTable.StringAt129()]) > 0);
        Assert.Equal("P1", second[StringTable.StringAt130()]);
        Assert.Equal(2, Convert.ToInt32(second[StringTable.LookupString814()]));
        Assert.Equal("Ctrl+1", second[StringTable.LookupString815()]);
        Assert.Equal("09:00", second[StringTable.LookupString816()]);
        Assert.Equal("18:00", second[StringTable.LookupString817()]);
        Assert.Equal("img.png", second[StringTable.LookupString818()]);
        Assert.Equal("win.mp3", second[StringTable.LookupString819()]);
        Assert.Equal(3, Convert.ToInt32(second[StringTable.LookupString820()]));
        Assert.Equal(1, Convert.ToInt32(second[StringTable.LookupString821()]));
        Assert.Equal(0, Convert.ToInt32(second[StringTable.LookupString822()]));
        Assert.Equal(1, Convert.ToInt32(second[StringTable.StringAt134()]));
        Assert.Equal(1, Convert.ToInt32(all.Rows[0][StringTable.LookupString822()]));

        var shown = SettingsDatabase.Instance.QueryDataTable(StringTable.LookupString823(),
            new Dictionary<string, object> { { StringTable.LookupString824(), Licensing.MaxWheelPrizes } });
        Assert.Equal(cap, shown.Rows.Count);
        // The capped query returns orders 0 to cap-1 in ascending order, so the dropped row is the
        // highest order.
        Assert.Equal(Enumerable.Range(0, cap), shown.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[StringTable.StringAt134()])));
    }

    [Fact]
    public void RecordedResultIsReadBackAndClearedByResetHistory()
    {
        // The time is formatted to a string, and the assertion on read compares that exact string.
        string time = DateTime.Now.ToString(StringTable.StringAt10());
        SettingsDatabase.Instance.ExecuteUpdate(StringTable.LookupString825(), new Dictionary<string, object>
        {
            { StringTable.LookupString908(), "P1" },
            { StringTable.LookupString845(), time }
        });

        var history = SettingsDatabase.Instance.QueryDataTable(StringTable.LookupString826(), null);
        // Only the last row is checked, because the shared database may already hold earlier
        // history.
        DataRow last = history.Rows[history.Rows.Count - 1];
        Assert.Equal("P1", last[StringTable.StringAt130()]);
        Assert.Equal(time, last[StringTable.LookupString843()]);

        SettingsDatabase.Instance.ExecuteUpdate(StringTable.LookupString836(), null);
        // Once the reset statement runs, the same history query returns no rows.
        Assert.Empty(SettingsDatabase.Instance.QueryDataTable(StringTable.LookupString826(), null).Rows);
    }
}
