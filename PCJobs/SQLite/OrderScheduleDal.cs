/*
 * Gives static access to the tbOrderSchedule table through SQLiteHelper: batch inserts,
 * single-column updates by Id, deletion by Guid, and queries filtered by queueAction,
 * ConsumerContent and OrderState. The filtered queries pass their values to SQLiteHelper as an
 * array together with {n} markers. The updates and the delete place values directly in the SQL
 * text, doubling any single quotes in strings.
 */
using PCJobs.DBHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCJobs.SQLite
{
    public class OrderScheduleDal
    {
        private static string tableName = "tbOrderSchedule";

        public static bool InsertUploadQueue(List<SQLite.tbOrderSchedule> queue)
        {
            return SQLiteHelper.BatchInsert<SQLite.tbOrderSchedule>(tableName,queue);
        }

        /// <summary>
        /// columnName is placed into the SQL unquoted; a null value is written as an empty string,
        /// and the result is false when no row has this Id.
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
        /// A null Guid builds Guid='', so it matches rows with an empty Guid and never rows where
        /// Guid is NULL.
        /// </summary>
        public static bool DelUploadQueue(string Guid)
        {
            return SQLiteHelper.ExecuteSql("delete from " + tableName + " where Guid='"+Guid?.Replace("'", "''")+"' ") > 0;
        }
      
        public static int GetLastRowid()
        {
            var ret = SQLiteHelper.ExecuteScalar("SELECT last_insert_rowid() from " + tableName);
            return Convert.ToInt32(ret);
        }
        public static List<SQLite.tbOrderSchedule> GetUploadQueues()
        {
            return SQLiteHelper.GetTableData<SQLite.tbOrderSchedule>(tableName);
        }

        /// <summary>
        /// These instance properties mirror three tbOrderSchedule columns; none of the static
        /// methods in this class reads them.
        /// </summary>
        public string queueAction { get; set; }


        public string ConsumerContent { get; set; }

        public int OrderState { get; set; }

        public static List<SQLite.tbOrderSchedule> GetOrderSchedule(string queueAction,string ConsumerContent, int OrderState)
        {
            // The array order must follow the markers: queueAction fills {0}, ConsumerContent {1}
            // and OrderState {2}.
            string sql = "select * from tbOrderSchedule where queueAction={0} and ConsumerContent={1} and OrderState={2} ;";

            return SQLiteHelper.GetTableData<SQLite.tbOrderSchedule>(sql,new object[] 
            { queueAction, ConsumerContent, OrderState });
        }

        /// <summary>
        /// Because this overload leaves out ConsumerContent, it returns matching rows whatever
        /// their consumer content is.
        /// </summary>
        public static List<SQLite.tbOrderSchedule> GetOrderSchedule(string queueAction,  int OrderState)
        {
            string sql = "select * from tbOrderSchedule where queueAction={0} and OrderState={1} ;";

            return SQLiteHelper.GetTableData<SQLite.tbOrderSchedule>(sql, new object[]
            { queueAction, OrderState });
        }

        public static List<SQLite.tbOrderSchedule> GetUploadQueues(string OrderNum, int UploadState)
        {
            // Uses the same marker scheme, with OrderNum filling {0} and UploadState {1}.
            string sql = @"select * from tbOrderSchedule where OrderNum={0} and UploadState={1};";
            return SQLiteHelper.GetTableData<SQLite.tbOrderSchedule>(sql, new object[]
            { OrderNum, UploadState });
        }
    }
}
