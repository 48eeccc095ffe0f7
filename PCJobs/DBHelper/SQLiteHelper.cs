/*
 * Keeps a local SQLite store of queued jobs and upload and download progress, and offers statement
 * execution, bulk insert and typed reads over it. The static constructor creates the three tables
 * before any member runs. Every operation takes the one static lock and opens its own connection,
 * so calls in one process run one after another. BatchInsert opens its own connection to wrap all
 * rows in a transaction. Reads map columns to properties of T by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace PCJobs.DBHelper
{
    /// <summary>
    /// 本地任务与进度队列：应用目录下的 PCNetStationDB.sqlite，表不存在时创建。
    /// 每次操作开一个连接，同一进程内的操作依次执行。
    /// </summary>
    public class SQLiteHelper
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// The database file is resolved against the application's base directory rather than the
        /// working directory.
        /// </summary>
        private static readonly string connectionString = "Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCNetStationDB.sqlite") + ";";

        static SQLiteHelper()
        {
            // Runs once per process before first use, and "if not exists" leaves an existing file
            // untouched. Only the two file queues have an autoincrement Id, which BatchInsert
            // leaves out of its column list.
            ExecuteSql(@"create table if not exists tbOrderSchedule (Guid text, queueAction text, ConsumerContent text, OrderState integer);
create table if not exists tbUploadFileQueue (Id integer primary key autoincrement, OrderNum text, UploadLoacalPath text, ImagePath text, FileName text, UploadState integer, ProcedureValue integer, CreateTime datetime);
create table if not exists tbDownFileQueue (Id integer primary key autoincrement, OrderNum text, DownLoacalPath text, ImagePath text, FileName text, DownloadState integer, ProcedureValue integer, CreateTime datetime);");
        }

        /// <summary>
        /// Under the lock it opens a connection, binds sql and args, and lets action read the
        /// result before the command and connection are disposed. This is why Query builds its
        /// whole list inside action.
        /// </summary>
        private static T Run<T>(string sql, object[] args, Func<SQLiteCommand, T> action)
        {
            lock (lockObj)
            {
                using (var conn = new SQLiteConnection(connectionString))
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();
                    Bind(cmd, sql, args);
                    return action(cmd);
                }
            }
        }

        /// <summary>
        /// args 依次作为 @p0、@p1… 参数
        /// </summary>
        private static void Bind(SQLiteCommand cmd, string sql, object[] args)
        {
            cmd.CommandText = sql;
            // A null args array binds nothing; {"A", 3} gives @p0 = "A" and @p1 = 3.
            for (int i = 0; args != null && i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
        }

        /// <summary>
        /// 逐条插入，公开属性即列；Id 由数据库生成
        /// </summary>
        public static bool BatchInsert<T>(string tableName, List<T> list)
        {
            var props = typeof(T).GetProperties().Where(m => m.Name != "Id").ToArray();
            // Column names and placeholders follow the same property order, so properties OrderNum
            // and FileName give (OrderNum,FileName) values (@p0,@p1).
            string sql = $"insert into {tableName} ({string.Join(",", props.Select(m => m.Name))}) values ({string.Join(",", props.Select((m, i) => "@p" + i))})";
            lock (lockObj)
            {
                using (var conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    // All rows share one transaction. If any insert throws, Commit is not reached
                    // and disposing the transaction rolls back the rows already inserted.
                    using (var tran = conn.BeginTransaction())
                    {
                        foreach (var item in list)
                        {
                            using (var cmd = conn.CreateCommand())
                            {
                                Bind(cmd, sql, props.Select(m => m.GetValue(item)).ToArray());
                                cmd.ExecuteNonQuery();
                            }
                        }
                        tran.Commit();
                    }
                }
            }
            return true;
        }

        public static int ExecuteSql(string sql)
        {
            return Run(sql, null, cmd => cmd.ExecuteNonQuery());
        }

        public static object ExecuteScalar(string sql)
        {
            return Run(sql, null, cmd => cmd.ExecuteScalar());
        }

        public static List<T> GetTableData<T>(string tableName) where T : new()
        {
            return Query<T>("select * from " + tableName, null);
        }

        /// <summary>
        /// sql 中的 {0}、{1}… 按位置取 args 的值，作为参数传入
        /// </summary>
        public static List<T> GetTableData<T>(string sql, object[] args) where T : new()
        {
            // Positional {n} markers become parameter names before binding. With one arg, "...
            // where OrderNum={0}" becomes "... where OrderNum=@p0" and the value is bound as @p0.
            // args must be non-null here.
            return Query<T>(string.Format(sql, args.Select((m, i) => (object)("@p" + i)).ToArray()), args);
        }

        private static List<T> Query<T>(string sql, object[] args) where T : new()
        {
            var props = typeof(T).GetProperties();
            return Run(sql, args, cmd =>
            {
                var list = new List<T>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // A column with no matching property, or a NULL cell, is skipped and
                            // the property keeps its default.
                            var prop = props.FirstOrDefault(m => m.Name.Equals(reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                            if (prop == null || reader.IsDBNull(i)) continue;
                            prop.SetValue(item, Convert.ChangeType(reader.GetValue(i), prop.PropertyType));
                        }
                        list.Add(item);
                    }
                }
                return list;
            });
        }
    }
}
