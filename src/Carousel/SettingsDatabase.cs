/*
 * Gives the app one SQLite database file under PathResolver.DataDir, opened through a connection
 * string that carries a password decoded from StringTable through XorCodec. Instance builds the
 * single object and runs Initialize, which creates the tables and a view and adds columns that
 * existing tables lack. Initialize, OpenConnection, ExecuteUpdate and QueryDataTable first test
 * whether an existing file opens with that password; if it does not, MigrateOldDatabase rebuilds
 * it from a backup copy opened without the password. Methods that take a connection run on the
 * caller's connection, while the others open and dispose their own. Settings reads pass through a
 * per-instance cache that the write methods refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using App.Text;
using Microsoft.Data.Sqlite;

namespace Carousel
{
    /// <summary>
    /// SQLite数据库帮助类
    /// </summary>
    public class SettingsDatabase
    {
        /// <summary>
        /// This is recomputed on every access, so each build of a connection string decodes the
        /// stored text again.
        /// </summary>
        private static string DbPassword => XorCodec.DecodeText(StringTable.LookupString967());

        /// <summary>
        /// The result is a StringTable prefix, the file path, and then the password segment; with
        /// withPassword false, that segment is replaced by another StringTable entry.
        /// </summary>
        private static string BuildConnectionString(bool withPassword = true)
        {
            return StringTable.LookupString968() + _dbPath + (withPassword ? StringTable.LookupString969() + DbPassword : StringTable.StringAt4());
        }

        /// <summary>
        /// This is computed once when the type initializes, so a later change to
        /// PathResolver.DataDir does not move the file.
        /// </summary>
        private static readonly string _dbPath = Path.Combine(PathResolver.DataDir, StringTable.LookupString1006());
        private static SettingsDatabase? _instance;
        private static readonly object _lock = new object();

        /// <summary>
        /// Built once under _lock, and Initialize runs inside the same lock, so concurrent first
        /// callers neither create two instances nor run table setup twice. The instance is
        /// published only after Initialize succeeds; a failed setup is tried again on next use.
        /// </summary>
        public static SettingsDatabase Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            var instance = new SettingsDatabase();
                            instance.Initialize();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 初始化数据库表
        /// </summary>
        public void Initialize()
        {
            // Both the app directories and the database's own parent directory are ensured, so the
            // Open below can create a missing file in place.
            PathResolver.EnsureDirectories();
            var dir = Path.GetDirectoryName(_dbPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // IsDbReadable tries exactly the connection string used below, so a file that fails it
            // would make Open fail too; such a file is migrated first. A missing file skips this
            // step and is created by Open.
            if (File.Exists(_dbPath) && !IsDbReadable())
            {
                MigrateOldDatabase();
            }

            using (var connection = new SqliteConnection(BuildConnectionString()))
            {
                connection.Open();

                var createPrizesTable = StringTable.LookupString970();
                ExecuteNonQuery(connection, createPrizesTable);

                var createCandidatesTable = StringTable.LookupString971();
                ExecuteNonQuery(connection, createCandidatesTable);

                // The rows of this statement are scanned for a name matching the wanted column,
                // ignoring case; only when no row matches is the statement that adds the column
                // run, so repeated startups do not add it twice.
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = StringTable.LookupString972();
                    bool hasAnnotationCol = false;
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            if (string.Equals(rdr[StringTable.LookupString973()]?.ToString(), StringTable.LookupString974(), System.StringComparison.OrdinalIgnoreCase))
                            {
                                hasAnnotationCol = true;
                                break;
                            }
                        }
                    }
                    if (!hasAnnotationCol)
                    {
                        ExecuteNonQuery(connection, StringTable.LookupString975());
                    }
                }

                var createRoundsTable = StringTable.LookupString976();
                ExecuteNonQuery(connection, createRoundsTable);

                // This is the same check-then-add pattern as above, for the column tracked by
                // hasAlreadyDrawnCol.
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = StringTable.LookupString977();
                    bool hasAlreadyDrawnCol = false;
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            if (string.Equals(rdr[StringTable.LookupString973()]?.ToString(), StringTable.LookupString978(), System.StringComparison.OrdinalIgnoreCase))
                            {
                                hasAlreadyDrawnCol = true;
                                break;
                            }
                        }
                    }
                    if (!hasAlreadyDrawnCol)
                    {
                        ExecuteNonQuery(connection, StringTable.LookupString979());
                    }
                }

                var createSettingsTable = StringTable.LookupString980();
                ExecuteNonQuery(connection, createSettingsTable);

                var createDrawRecordsTable = StringTable.LookupString981();
                ExecuteNonQuery(connection, createDrawRecordsTable);

                var createDrawResultsTable = StringTable.LookupString982();
                ExecuteNonQuery(connection, createDrawResultsTable);

                // Each of these four statements runs in its own try with errors discarded, so one
                // failing neither stops setup nor skips the others.
                try { ExecuteNonQuery(connection, StringTable.LookupString983()); } catch { }
                try { ExecuteNonQuery(connection, StringTable.LookupString984()); } catch { }
                try { ExecuteNonQuery(connection, StringTable.LookupString985()); } catch { }
                try { ExecuteNonQuery(connection, StringTable.LookupString986()); } catch { }

                var confirmLogTable = StringTable.LookupString987();
                ExecuteNonQuery(connection, confirmLogTable);

                var createWheelPrizesTable = StringTable.LookupString841();
                ExecuteNonQuery(connection, createWheelPrizesTable);

                var createWheelHistoryTable = StringTable.LookupString842();
                ExecuteNonQuery(connection, createWheelHistoryTable);

                // The candidate groups that GroupSelectWindow offers as draw scopes.
                var createGroupsView = StringTable.LookupString1120();
                ExecuteNonQuery(connection, createGroupsView);
            }
        }

        /// <summary>
        /// Any exception from opening, whatever its cause, counts as unreadable and sends callers
        /// into migration.
        /// </summary>
        private bool IsDbReadable()
        {
            try
            {
                using (var connection = new SqliteConnection(BuildConnectionString()))
                {
                    connection.Open();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The steps run in order: move the file aside to a backup, read the backup's schema and
        /// rows over a connection without the password, recreate and fill a new file over the
        /// password connection, then keep the backup under a second name. If anything fails after
        /// the move, the backup is copied back to the original path and the error is rethrown.
        /// </summary>
        private void MigrateOldDatabase()
        {
            var backup = _dbPath + StringTable.LookupString988();
            // Up to three attempts, 150 ms apart; each retry first deletes any backup left by the
            // previous attempt, and the third failure is rethrown.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    if (File.Exists(backup)) File.Delete(backup);
                    File.Copy(_dbPath, backup, true);
                    File.Delete(_dbPath);
                }
                catch
                {
                    if (attempt == 2) throw;
                    System.Threading.Thread.Sleep(150);
                    continue;
                }
                break;
            }
            var createStatements = new List<string>();
            var tableNames = new List<string>();
            try
            {
                // Only the prefix and the path are used here, so the backup is opened without the
                // password.
                using (var oldConn = new SqliteConnection(StringTable.LookupString968() + backup))
                {
                    oldConn.Open();
                    using (var cmd = oldConn.CreateCommand())
                    {
                        cmd.CommandText = StringTable.LookupString989();
                        using (var rdr = cmd.ExecuteReader())
                        {
                            // Each row gives a table name and its create SQL; a name with NULL or
                            // blank SQL is still listed for copying but gets no create statement.
                            while (rdr.Read())
                            {
                                var tableName = rdr.GetString(0);
                                var createSql = rdr.IsDBNull(1) ? StringTable.StringAt4() : rdr.GetString(1);
                                tableNames.Add(tableName);
                                if (!string.IsNullOrWhiteSpace(createSql)) createStatements.Add(createSql);
                            }
                        }
                    }
                }

                using (var newConn = new SqliteConnection(BuildConnectionString()))
                {
                    newConn.Open();
                    // All create statements run before any copy, so every insert in CopyTable
                    // finds its target table already made.
                    foreach (var createSql in createStatements)
                    {
                        ExecuteNonQuery(newConn, createSql);
                    }
                    foreach (var tableName in tableNames)
                    {
                        CopyTable(backup, tableName, newConn);
                    }
                }
            }
            catch
            {
                // This restore loop copies the backup back over the partly built file, up to three
                // times; if every attempt fails it stops, and the original exception is still
                // rethrown below.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        if (File.Exists(_dbPath)) File.Delete(_dbPath);
                        File.Copy(backup, _dbPath, true);
                        try { File.Delete(backup); } catch { }
                        break;
                    }
                    catch
                    {
                        if (attempt == 2) break;
                        System.Threading.Thread.Sleep(150);
                    }
                }
                throw;
            }
            var newBak = _dbPath + StringTable.LookupString990();
            // Forces a collection and waits for pending finalizers, so connection objects no
            // longer referenced are finalized before the backup is copied and deleted.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The backup is copied to its second name and then removed; failing to remove it is
            // ignored, while three failed copies rethrow even though the new file is already
            // complete.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    if (File.Exists(newBak)) File.Delete(newBak);
                    File.Copy(backup, newBak, true);
                    try { File.Delete(backup); } catch { }
                }
                catch
                {
                    if (attempt == 2) throw;
                    System.Threading.Thread.Sleep(150);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Copies every row of one table from the file at sourcePath, opened without the password,
        /// into destConn, with one insert per row on a single reused command.
        /// </summary>
        private void CopyTable(string sourcePath, string tableName, SqliteConnection destConn)
        {
            using (var sourceConn = new SqliteConnection(StringTable.LookupString968() + sourcePath))
            {
                sourceConn.Open();
                using (var cmd = sourceConn.CreateCommand())
                {
                    cmd.CommandText = StringTable.LookupString991() + tableName + StringTable.StringAt262();
                    using (var rdr = cmd.ExecuteReader())
                    {
                        var cols = new List<string>();
                        // Column names come from the reader's schema, so the insert lists exactly
                        // the source columns in source order; if the destination table lacks one
                        // of them, the insert fails.
                        for (int i = 0; i < rdr.FieldCount; i++) cols.Add(rdr.GetName(i));

                        // Each name is wrapped in the StringAt262 text on both sides, and each
                        // parameter is the GetString1212 prefix plus the column name; for columns
                        // Id and Name, both lists come out in the order Id, Name.
                        var colList = string.Join(StringTable.StringAt215(), cols.Select(c => StringTable.StringAt262() + c + StringTable.StringAt262()));
                        var paramList = string.Join(StringTable.StringAt215(), cols.Select(c => StringTable.GetString1212() + c));

                        using (var insertCmd = destConn.CreateCommand())
                        {
                            insertCmd.CommandText = StringTable.LookupString992() + tableName + StringTable.LookupString993() + colList + StringTable.LookupString994() + paramList + StringTable.StringAt107();

                            // ToList runs the lambda immediately, once per column, so each
                            // parameter is added to insertCmd exactly once and sqliteParams[i]
                            // stays tied to column i of the reader.
                            var sqliteParams = cols.Select(c =>
                            {
                                var p = insertCmd.CreateParameter();
                                p.ParameterName = StringTable.GetString1212() + c;
                                insertCmd.Parameters.Add(p);
                                return p;
                            }).ToList();

                            while (rdr.Read())
                            {
                                for (int i = 0; i < cols.Count; i++)
                                {
                                    // NULLs are passed as DBNull.Value; other values go across
                                    // with the type the reader returns.
                                    sqliteParams[i].Value = rdr.IsDBNull(i) ? DBNull.Value : rdr.GetValue(i);
                                }
                                insertCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        private void ExecuteNonQuery(SqliteConnection connection, string commandText)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = commandText;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 公共方法：创建并打开一个新的SqliteConnection
        /// </summary>
        public SqliteConnection OpenConnection()
        {
            // This is the same migration check as the other entry points; the returned connection
            // is open and belongs to the caller, who must dispose it.
            if (File.Exists(_dbPath) && !IsDbReadable())
            {
                MigrateOldDatabase();
            }
            var conn = new SqliteConnection(BuildConnectionString());
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 执行非查询语句
        /// </summary>
        public void ExecuteWithParams(SqliteConnection connection, string commandText, Dictionary<string, object>? parameters = null)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = commandText;
                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        // A null value is bound as DBNull.Value, that is, SQL NULL; the connection
                        // is left open for the caller.
                        cmd.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                    }
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行查询并返回DataTable
        /// </summary>
        public DataTable QueryTable(SqliteConnection connection, string commandText, Dictionary<string, object>? parameters = null)
        {
            var dataTable = new DataTable();
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = commandText;
                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        cmd.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                    }
                }
                // Every row is copied into the DataTable before the reader closes, so the result
                // stays usable after the connection is disposed.
                using (var reader = cmd.ExecuteReader())
                {
                    // 添加列对象
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns take the reader's names and field types; a duplicate column name
                        // in the result would make Columns.Add throw.
                        dataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }
                    // 添加数据行
                    while (reader.Read())
                    {
                        var row = dataTable.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                        }
                        dataTable.Rows.Add(row);
                    }
                }
            }
            return dataTable;
        }

        // ========== 不依赖SqliteConnection的便捷数据库访问方法 ==========

        /// <summary>
        /// 执行非查询SQL（自动管理连接）
        /// </summary>
        public int ExecuteUpdate(string commandText, Dictionary<string, object>? parameters = null)
        {
            if (File.Exists(_dbPath) && !IsDbReadable())
            {
                MigrateOldDatabase();
            }
            // A fresh connection is opened for each call and disposed on return; the result is
            // ExecuteNonQuery's count of affected rows.
            using (var connection = new SqliteConnection(BuildConnectionString()))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    if (parameters != null)
                    {
                        foreach (var param in parameters)
                        {
                            cmd.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                        }
                    }
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 执行查询并返回DataTable（自动管理连接）
        /// </summary>
        public DataTable QueryDataTable(string commandText, Dictionary<string, object>? parameters = null)
        {
            var dataTable = new DataTable();
            // This opens and disposes its own connection like ExecuteUpdate, after the same
            // migration check, and copies rows out as QueryTable does.
            if (File.Exists(_dbPath) && !IsDbReadable())
            {
                MigrateOldDatabase();
            }
            using (var connection = new SqliteConnection(BuildConnectionString()))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    if (parameters != null)
                    {
                        foreach (var param in parameters)
                        {
                            cmd.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                        }
                    }
                    using (var reader = cmd.ExecuteReader())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            dataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                        }
                        try { ExecuteNonQuery(connection, StringTable.LookupString995()); } catch { }
                        try { ExecuteNonQuery(connection, StringTable.LookupString996()); } catch { }
                        while (reader.Read())
                        {
                            var row = dataTable.NewRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                row[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                            }
                            dataTable.Rows.Add(row);
                        }
                    }
                }
            }
            return dataTable;
        }

        // ========== Settings表便捷访问 ==========

        private readonly Dictionary<string, string> _settingsCache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 读取系统设置
        /// </summary>
        public string GetSetting(string key, string defaultValue = "")
        {
            // The cache is checked and filled under short locks, with the database query outside
            // them. If two threads miss at once, both query, and ContainsKey keeps the first
            // stored value, so a SetSetting made in the meantime is not overwritten.
            lock (_settingsCache)
            {
                if (_settingsCache.TryGetValue(key, out var cached))
                    return cached;
            }
            var sql = StringTable.LookupString997();
            var parameters = new Dictionary<string, object> { [StringTable.LookupString998()] = key };
            var table = QueryDataTable(sql, parameters);
            // With no row, the default is returned; a NULL column yields DBNull's empty text
            // rather than the default, because only a null reference falls back. Either result is
            // cached, so later calls with a different default still get the first value.
            string val = table.Rows.Count > 0 ? table.Rows[0][StringTable.Text688()]?.ToString() ?? defaultValue : defaultValue;
            lock (_settingsCache)
            {
                if (!_settingsCache.ContainsKey(key))
                    _settingsCache[key] = val;
            }
            return val;
        }

        /// <summary>
        /// 写入系统设置
        /// </summary>
        public void SetSetting(string key, string value)
        {
            var sql = StringTable.LookupString999();
            var parameters = new Dictionary<string, object> { [StringTable.LookupString998()] = key, [StringTable.LookupString1000()] = value };
            // The database is written first; if ExecuteUpdate throws, the cache keeps its old
            // value.
            ExecuteUpdate(sql, parameters);
            lock (_settingsCache)
            {
                _settingsCache[key] = value;
            }
        }

        /// <summary>
        /// 在指定连接上写入系统设置
        /// </summary>
        public void SetSettingOn(SqliteConnection connection, string key, string value)
        {
            // This uses a different stored statement from SetSetting and runs it on the caller's
            // connection; the cache is updated as soon as the statement returns.
            var sql = StringTable.LookupString1001();
            var parameters = new Dictionary<string, object> { [StringTable.LookupString998()] = key, [StringTable.LookupString1000()] = value };
            ExecuteWithParams(connection, sql, parameters);
            lock (_settingsCache)
            {
                _settingsCache[key] = value;
            }
        }

        /// <summary>
        /// 移除单条设置
        /// </summary>
        public void RemoveSetting(string key)
        {
            // Only the cached entry is dropped; the stored row is untouched, so the next
            // GetSetting reads it again from the table.
            lock (_settingsCache)
            {
                _settingsCache.Remove(key);
            }
        }

        public void LogEvent(string action, string details)
        {
            // The timestamp is local time formatted with a StringTable pattern, and the insert
            // runs on its own connection through ExecuteUpdate.
            var sql = StringTable.LookupString1002();
            var p = new Dictionary<string, object>
            {
                [StringTable.LookupString1003()] = action,
                [StringTable.LookupString1004()] = details,
                [StringTable.LookupString1005()] = System.DateTime.Now.ToString(StringTable.StringAt10())
            };
            ExecuteUpdate(sql, p);
        }

        public void LogEventOn(SqliteConnection connection, string action, string details)
        {
            // This uses the same statement and parameters as LogEvent, run on the caller's
            // connection instead of a new one.
            var sql = StringTable.LookupString1002();
            var p = new Dictionary<string, object>
            {
                [StringTable.LookupString1003()] = action,
                [StringTable.LookupString1004()] = details,
                [StringTable.LookupString1005()] = System.DateTime.Now.ToString(StringTable.StringAt10())
            };
            ExecuteWithParams(connection, sql, p);
        }
    }
}
