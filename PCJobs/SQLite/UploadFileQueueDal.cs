/*
 * Reads and writes tbUploadFileQueue, one row per file to upload for an order, through static
 * calls to SQLiteHelper. Rows are inserted in batches, updated in one named column by Id, marked
 * as uploaded by order and file name, checked for existence per order, and deleted by Id or by
 * order number. String values go into the SQL text with single quotes doubled, while the filtered
 * list query hands its values to SQLiteHelper with {n} markers.
 */
using PCJobs.DBHelper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace PCJobs.SQLite
{
    public class UploadFileQueueDal
    {
        private static string tableName = "tbUploadFileQueue";

        public static bool InsertUploadQueue(List<SQLite.tbUploadFileQueue> queue)
        {
            return SQLiteHelper.BatchInsert<SQLite.tbUploadFileQueue>(tableName,queue);
        }

        /// <summary>
        /// columnName is interpolated unquoted, so callers must pass a real column name; the result
        /// is true only when a row with this Id changed.
        /// </summary>
        public static bool UpdateUploadQueue(string columnName, string updateValstr, int Id)
        {
            return SQLiteHelper.ExecuteSql($"update {tableName} set {columnName}='{updateValstr?.Replace("'", "''")}' where Id = {Id}") > 0;
        }
        public static bool UpdateUploadQueue(string columnName, int updateValint, int Id)
        {
            return SQLiteHelper.ExecuteSql($"update {tableName} set {columnName}={updateValint} where Id = {Id}") > 0;
        }
        /// <summary>
        /// Marks UploadState=1 on every row that matches both the order and the file name, so
        /// duplicate rows are all marked together.
        /// </summary>
        public static bool UpdateUploadState(string OrderNum,string FileName)
        {
            return SQLiteHelper.ExecuteSql("update " + tableName + " set UploadState=1 where OrderNum = '" + OrderNum?.Replace("'", "''") + "' and FileName='" + FileName?.Replace("'", "''") + "' ") > 0;
        }
        /// <summary>
        /// The int overload removes a single row by Id, while the string overload below removes
        /// every row belonging to the order.
        /// </summary>
        public static bool DelUploadQueue(int Id)
        {
            return SQLiteHelper.ExecuteSql($"delete from {tableName} where Id={Id}") > 0;
        }
        public static bool DelUploadQueue(string OrderNum)
        {
            return SQLiteHelper.ExecuteSql("delete from " + tableName + " where OrderNum='" + OrderNum?.Replace("'", "''") + "'") > 0;
        }
     
        /// <summary>
        /// last_insert_rowid() reflects the last insert on the connection, whichever table it went
        /// into.
        /// </summary>
        public static int GetLastRowid()
        {
            var ret = SQLiteHelper.ExecuteScalar("SELECT last_insert_rowid() from "+ tableName);
            return Convert.ToInt32(ret);
        }
        /// <summary>
        /// A null OrderNum builds OrderNum='', so rows where OrderNum is NULL are never counted.
        /// </summary>
        public static bool ExistRow(string OrderNum)
        {
            
            return Convert.ToInt32(SQLiteHelper.ExecuteScalar("SELECT count(1) from " + tableName + " where OrderNum='" + OrderNum?.Replace("'", "''") + "' ")) > 0; 
        }
        public static List<SQLite.tbUploadFileQueue> GetUploadQueues()
        {
            return SQLiteHelper.GetTableData<SQLite.tbUploadFileQueue>(tableName);
        }
        public static List<SQLite.tbUploadFileQueue> GetUploadQueues(string OrderNum, int UploadState)
        {
            // SQLiteHelper fills {0} with OrderNum and {1} with UploadState, taken in that order
            // from the array.
            string sql = @"select * from tbUploadFileQueue where OrderNum={0} and UploadState={1};";
            return SQLiteHelper.GetTableData<SQLite.tbUploadFileQueue>(sql, new object[]
            { OrderNum, UploadState });
        }
    }
}
