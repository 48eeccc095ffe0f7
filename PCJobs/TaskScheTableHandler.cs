/*
 * Keeps two static DataTables of per-order progress rows, supplied by the constructor: one for
 * uploads (actype 1) and one for downloads (any other actype). GetUpdatas and GetDndatas fill them
 * from the SQLite queues, and DownloadFile calls AddGridData and UpdateGridData as files finish.
 * Until the constructor runs, both tables are null and every add or update returns without effect.
 */
using PCJobs.Model;
using PCJobs.SQLite;
using System.Data;
using System.Linq;

namespace PCJobs
{
    public class TaskScheTableHandler
    {
        /// <summary>
        /// Sets the shared static tables, so constructing another instance replaces them for all
        /// callers.
        /// </summary>
        public TaskScheTableHandler(DataTable parmupgriddata, DataTable parmdngriddata)
        {
            upgriddata = parmupgriddata;
            dngriddata = parmdngriddata;
        }

        /// <summary>
        /// Adds one upload row per order, counting queue rows with UploadState 1 as done. A null
        /// queue list adds nothing.
        /// </summary>
        public static void GetUpdatas()
        {
            var upload_queues = UploadFileQueueDal.GetUploadQueues();
            if (upload_queues==null) return ;
            var group = upload_queues.GroupBy(x => x.OrderNum);
            foreach (var g in group)
            {
                AddGridData(1,new TaskScheduleModel { 
                imageSchedule = g.Count(m=>m.UploadState==1),
                ImageTotal = g.Count(),
                orderNum = g.Key
                });
            }
        }

        /// <summary>
        /// 初始化下载进度
        /// </summary>
        public static void GetDndatas()
        {
            // Works like GetUpdatas for the download queue, counting DownloadState 1 as done. The
            // model sets no customName, and UpdateGridData can fill it in later.
            var upload_queues = DownFileQueueDal.GetUploadQueues();
            if (upload_queues == null) return;
            var group = upload_queues.GroupBy(x => x.OrderNum);
            foreach (var g in group)
            {
                AddGridData(2, new TaskScheduleModel
                {
                    imageSchedule = g.Count(m=>m.DownloadState==1),
                    ImageTotal = g.Count(),
                    orderNum = g.Key
                });
            }
        }

        /// <summary>
        /// 增加表格数据
        /// </summary>
        public static void AddGridData(int actype,TaskScheduleModel model)
        {
            DataTable convertdataTable;
            if (actype == 1)
            {

                convertdataTable = upgriddata;
            }
            else
            {
                convertdataTable = dngriddata;
            }
            if (convertdataTable == null) return;
            // Jobs add and update rows from several tasks at once; a DataTable takes one writer.
            lock (convertdataTable)
            {
            // The first existing row for the same order is removed, so the add replaces it rather
            // than duplicating it.
            var removediterm = convertdataTable.AsEnumerable().FirstOrDefault(m => m["orderNum"]?.ToString() == model.orderNum);
            if (null!= removediterm)
            {
                convertdataTable.Rows.Remove(removediterm);
            }
            DataRow row = convertdataTable.NewRow();
            int maxid = 0;
            if (convertdataTable.Rows.Count == 0)
                maxid= 0;
            else
            { 
                // The new id is the highest id plus one, e.g. ids 1 and 3 give 4; an empty table
                // starts at 1.
                maxid = convertdataTable.AsEnumerable().Max(m => System.Convert.ToInt32(m["id"]??0));
            }

            row["id"] = maxid+1;
            row["orderNum"] = model.orderNum;
            row["customName"] = model.customName;
            row["ImageTotal"] = model.ImageTotal; ;
            row["imageSchedule"] = model.imageSchedule;
            // The percentage has two decimals, e.g. 3 of 8 gives 37.50 %. ImageTotal must be
            // nonzero, because 0 makes the quotient NaN or infinity, which Convert.ToDecimal
            // rejects with an OverflowException.
            row["ScheduleValue"] = (System.Convert.ToDecimal((model.imageSchedule * 1.0) / (model.ImageTotal * 1.0) * 1.0 * 100.00).ToString("0.00") + " %");
            convertdataTable.Rows.Add(row);
            convertdataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// 更新表格数据
        /// </summary>
        public static void UpdateGridData(int actype,TaskScheduleModel model)
        {
            DataTable convertdataTable;
            if (actype == 1)
            {

                convertdataTable = upgriddata;
            }
            else
            {
                convertdataTable = dngriddata;
            }
            if (convertdataTable == null) return;
            lock (convertdataTable)
            {
            // Single quotes in the order number are doubled to fit the filter's quoted literal,
            // e.g. A'1 becomes 'A''1'. The matching row with the highest id is updated.
            var results = convertdataTable.Select("orderNum='" + model.orderNum?.Replace("'", "''") + "'").OrderByDescending(m=>m["id"]).ToArray();
            // model.ImageTotal is used only for the percentage; the stored total column keeps the
            // value it was added with. With no row yet, AddGridData adds one, and because Monitor
            // locks are reentrant, its lock on the same table does not block this thread.
            if (results != null&& results.Length > 0)
            {
                // An empty cell holds DBNull, not null, so a blank customer name is filled here.
                if (results[0]["customName"] == System.DBNull.Value)
                    results[0]["customName"] = model.customName;
                results[0]["imageSchedule"] = model.imageSchedule;
                results[0]["ScheduleValue"] = (System.Convert.ToDecimal((model.imageSchedule * 1.0) / (model.ImageTotal * 1.0) * 1.0 * 100.00).ToString("0.00") + " %");
            }
            else
            {
                AddGridData(actype, model);
            }
            }
        }

        static DataTable upgriddata;
        static DataTable dngriddata;
    }
}
