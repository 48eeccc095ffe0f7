/*
 * Reads and writes the tbDownFileQueue SQLite table, one row per file to download for an order,
 * through static calls to SQLiteHelper. Rows are inserted in batches. They are then updated by Id
 * or marked as downloaded by order and file name, counted per order, and deleted by order number,
 * Id or QueueID. String values go straight into the SQL text with single quotes doubled, while the
 * filtered list query passes its values to SQLiteHelper as arguments. The row classes for the
 * download, upload and order-schedule tables are declared here too.
 */
using PCJobs.DBHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCJobs.SQLite
{
    public class DownFileQueueDal
    {
        private static string tableName = "tbDownFileQueue";

        public static bool InsertScheduleDetail(List<SQLite.tbDownFileQueue> queue)
        {
            return SQLiteHelper.BatchInsert<SQLite.tbDownFileQueue>(tableName,queue);
        }

        /// <summary>
        /// columnName goes into the SQL unquoted, so callers must pass a real column name. Quotes
        /// in the value are doubled: O'Neil becomes 'O''Neil'. A null value is stored as an empty
        /// string. The method returns false when no row has this Id.
        /// </summary>
        public static bool UpdateScheduleDetail(string columnName, string updateValstr, int Id)
        {
            return SQLiteHelper.ExecuteSql($"update {tableName} set {columnName}='{updateValstr?.Replace("'", "''")}' where Id = {Id}") > 0;
        }
        public static bool UpdateScheduleDetail(string columnName, int updateValint, int Id)
        {
            return SQLiteHelper.ExecuteSql($"update {tableName} set {columnName}={updateValint} where Id = {Id}") > 0;
        }

        /// <summary>
        /// Sets DownloadState to 1 on every row that matches both the order and the file name; the
        /// result is true if at least one row changed.
        /// </summary>
        public static bool UpdateDownloadState(string OrderNum,string FileName)
        {
            return SQLiteHelper.ExecuteSql("update " + tableName + " set DownloadState=1 where OrderNum = '" + OrderNum?.Replace("'", "''") + "' and FileName='" + FileName?.Replace("'", "''") + "' ") > 0;
        }
        public static bool ExistRow(string OrderNum)
        {

            return Convert.ToInt32(SQLiteHelper.ExecuteScalar("SELECT count(1) from " + tableName + " where OrderNum='" + OrderNum?.Replace("'", "''") + "' ")) > 0;
        }
        /// <summary>
        /// Counts only rows already marked with DownloadState=1, whereas ExistRow counts every row
        /// for the order.
        /// </summary>
        public static int GetExistCount(string OrderNum)
        {
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar("SELECT count(1) from " + tableName + " where OrderNum='" + OrderNum?.Replace("'", "''") + "' and DownloadState=1 "));
        }

        public static bool DelScheduleDetail(string OrderNum)
        {
            return SQLiteHelper.ExecuteSql("delete from " + tableName + " where OrderNum='" + OrderNum?.Replace("'", "''") + "'") > 0;
        }
        public static bool DelScheduleDetail(int Id)
        {
            return SQLiteHelper.ExecuteSql($"delete from {tableName} where Id={Id}") > 0;
        }

        public static bool DelScheduleDetailByQueueID(int QueueID)
        {
            return SQLiteHelper.ExecuteSql($"delete from {tableName} where QueueID={QueueID}") > 0;
        }

        /// <summary>
        /// SQLite's last_insert_rowid() reports the most recent insert on the same connection,
        /// whichever table it went into; the FROM clause only decides how many rows the query
        /// returns.
        /// </summary>
        public static int GetLastRowid()
        {
            var ret = SQLiteHelper.ExecuteScalar("SELECT last_insert_rowid() from " + tableName);
            return Convert.ToInt32(ret);
        }
        /// <summary>
        /// Returns every row of tbDownFileQueue without filtering.
        /// </summary>
        public static List<SQLite.tbDownFileQueue> GetUploadQueues()
        {
            return SQLiteHelper.GetTableData<SQLite.tbDownFileQueue>(tableName);
        }
        public static List<SQLite.tbDownFileQueue> GetUploadQueues(string OrderNum,int DownloadState)
        {
            // SQLiteHelper receives the {0} and {1} markers together with the array, and fills
            // them in that order: OrderNum, then DownloadState.
            string sql = @"select * from tbDownFileQueue where OrderNum={0} and DownloadState={1} ";
            return SQLiteHelper.GetTableData<SQLite.tbDownFileQueue>(sql,new object[] 
            { OrderNum, DownloadState });
        }
    }


    /// <summary>
    /// Row shape for tbOrderSchedule, read and written by OrderScheduleDal.
    /// </summary>
    public class tbOrderSchedule
    {
        public string Guid { get; set; }

        /// <summary>
        /// 注意这个值，唯一标识是执行的消息开始的queue
        /// login_1
        /// </summary>
        public string queueAction { get; set; }

        /// <summary>
        /// connect\origin\calle等
        /// </summary>
        public string ConsumerContent { get; set; }

        public int OrderState { get; set; }
    }

    public class tbUploadFileQueue
    {
        public int Id { get; set; }


        public string OrderNum { get; set; }

        public string UploadLoacalPath { get; set; }

        public string ImagePath { get; set; }


        public string FileName { get; set; }

        public int UploadState { get; set; }


        public int ProcedureValue { get; set; }

        /// <summary>
        /// Defaults to the local time at which the object is created, unless the caller sets it.
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;

    }

    public class tbDownFileQueue
    {
        public int Id { get; set; }


        public string OrderNum { get; set; }

        public string DownLoacalPath { get; set; }

        public string ImagePath { get; set; }


        public string FileName { get; set; }

        /// <summary>
        /// UpdateDownloadState sets this to 1, and GetExistCount counts rows with that value.
        /// </summary>
        public int DownloadState { get; set; }


        public int ProcedureValue { get; set; }

        public DateTime CreateTime { get; set; } = DateTime.Now;

    }
}
