/*
 * Exercises the settings store through its shared instance against a real data folder on disk.
 * Several tests delete that folder and let Initialize, or the next use of Instance, rebuild it.
 * They then check the tables, settings, activity log rows, and how an older unprotected file is
 * carried over. All tests share one file and one instance, so a test that wipes the folder changes
 * what the others see. DeleteDataDir clears the connection pools first, because pooled connections
 * keep the file open.
 */
using System.Data;
using App.Text;
using Carousel;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Lottery.Tests;

/// <summary>SettingsDatabase as the program uses it, through SettingsDatabase.Instance.</summary>
public class DataLayerTests
{
    /// <summary>
    /// Full path of the database file inside the data folder. The migration test writes and opens
    /// this path with its own connections.
    /// </summary>
    private static readonly string DbPath = Path.Combine(PathResolver.DataDir, StringTable.LookupString1006());

    /// <summary>
    /// Reads every table name from sqlite_master through the shared instance, sorted by name, so
    /// two calls can be compared list to list.
    /// </summary>
    private static List<string> TableNames() =>
        SettingsDatabase.Instance.QueryDataTable("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name")
            .AsEnumerable().Select(r => r.Field<string>(0)!).ToList();

    /// <summary>Closes the pooled connections, so that the file can be replaced under them.</summary>
    private static void DeleteDataDir()
    {
        SqliteConnection.ClearAllPools();
        // The delete is recursive, so the database file goes with the folder. A folder that is
        // already missing is skipped.
        if (Directory.Exists(PathResolver.DataDir)) Directory.Delete(PathResolver.DataDir, true);
    }

    [Fact]
    public void FreshDataFolderGetsEveryTableAndASecondStartKeepsThem()
    {
        // The instance is taken before the folder is wiped, so this same object has to rebuild the
        // schema when Initialize runs.
        var db = SettingsDatabase.Instance;
        DeleteDataDir();

        db.Initialize();
        var tables = TableNames();
        Assert.Superset(new HashSet<string> { "Prizes", "Candidates", "Winners", "Settings", "ActivityLog" }, tables.ToHashSet());
        // A row added after the first setup. The second Initialize must keep it, which the
        // single-row check below proves.
        db.ExecuteUpdate("INSERT INTO Candidates (Name, GroupName) VALUES (@n, @g)", new() { ["@n"] = "Ann", ["@g"] = "A" });

        db.Initialize();
        Assert.Equal(tables, TableNames());
        Assert.Single(db.QueryDataTable("SELECT * FROM Candidates").Rows);
    }

    [Fact]
    public void AFirstSetupThatFailsIsRunAgainOnTheNextUse()
    {
        // As at the first use in a fresh start, with a file standing where the data folder goes.
        typeof(SettingsDatabase).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, null);
        DeleteDataDir();
        // A plain file with the folder's name makes creating the folder fail, so the first access
        // to Instance throws an IOException.
        File.WriteAllText(PathResolver.DataDir, "");
        Assert.ThrowsAny<IOException>(() => SettingsDatabase.Instance);

        // With the blocking file gone, TableNames reads Instance again. Finding Settings shows the
        // failed setup was not kept and ran again.
        File.Delete(PathResolver.DataDir);
        Assert.Contains("Settings", TableNames());
    }

    [Fact]
    public void SettingReadsBackAndAMissingOneGivesItsDefault()
    {
        var db = SettingsDatabase.Instance;
        db.SetSetting("DataLayerTests.Key", "v1");
        db.RemoveSetting("DataLayerTests.Key");

        Assert.Equal("v1", db.GetSetting("DataLayerTests.Key", "other"));
        // A fresh Guid makes the key unique, so no earlier run can have stored it and the default
        // comes back.
        Assert.Equal("dflt", db.GetSetting("DataLayerTests.Missing." + Guid.NewGuid(), "dflt"));
    }

    [Fact]
    public void LogEventLeavesARow()
    {
        var db = SettingsDatabase.Instance;
        // The action name is unique, so Rows[0] below is the row written by this call.
        string action = "act-" + Guid.NewGuid();
        db.LogEvent(action, "details");

        var row = db.QueryDataTable("SELECT * FROM ActivityLog WHERE Action = @a", new() { ["@a"] = action }).Rows[0];
        Assert.Equal("details", row["Details"]);
        // The stamp must parse in exactly this pattern, and LogDay must equal its date part.
        var stamp = DateTime.ParseExact((string)row["Timestamp"], "yyyy-MM-dd HH:mm:ss", null);
        Assert.Equal(stamp.ToString("yyyy-MM-dd"), row["LogDay"]);
    }

    [Fact]
    public void AnOldFileWithoutPasswordIsMigratedWithItsRows()
    {
        var db = SettingsDatabase.Instance;
        DeleteDataDir();
        Directory.CreateDirectory(PathResolver.DataDir);
        // Writes an older-shape file without a password and with one Settings row, before the
        // shared instance reopens the folder.
        using (var old = new SqliteConnection("Data Source=" + DbPath))
        {
            old.Open();
            using var cmd = old.CreateCommand();
            cmd.CommandText = "CREATE TABLE Settings (Key TEXT PRIMARY KEY, Value TEXT); INSERT INTO Settings VALUES ('Old', 'kept');";
            cmd.ExecuteNonQuery();
        }
        // Releases the pooled handle on that file so the data layer can take it over.
        SqliteConnection.ClearAllPools();
        db.RemoveSetting("Old");

        Assert.Equal("kept", db.GetSetting("Old", "lost"));
        Assert.True(File.Exists(DbPath + StringTable.LookupString990()));
        using (var plain = new SqliteConnection("Data Source=" + DbPath))
        {
            plain.Open();
            using var cmd = plain.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master";
            // A connection without the password can no longer read the migrated file, so even the
            // schema count fails.
            Assert.Throws<SqliteException>(() => cmd.ExecuteScalar());
        }
        // Initialize on the migrated file still adds the remaining tables, such as Prizes.
        db.Initialize();
        Assert.Contains("Prizes", TableNames());
    }
}
