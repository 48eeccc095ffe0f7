/*
 * Shows upload and download progress in two read-only grids fed from two DataTables that
 * TaskScheTableHandler fills. The constructor hands both tables over, loads the current rows,
 * shows them at once and then refreshes on the designer's 500 ms timer.
 */
using System;
using System.Data;
using System.Windows.Forms;
using PCJobs;

namespace PCNetStation
{
    /// <summary>
    /// 任务进度明细：上传与下载进度各一个表格
    /// </summary>
    public partial class TaskScheduleForm : Form
    {
        private readonly DataTable updata = NewScheduleTable();
        private readonly DataTable dndata = NewScheduleTable();

        public TaskScheduleForm()
        {
            InitializeComponent();
            // The object is not kept; only the constructor call is used, and the loads below are
            // static calls.
            new TaskScheTableHandler(updata, dndata);
            TaskScheTableHandler.GetUpdatas();
            TaskScheTableHandler.GetDndatas();
            ShowProgress();
            refreshTimer.Tick += (s, e) => ShowProgress();
            refreshTimer.Start();
        }

        /// <summary>
        /// 任务在后台线程更新进度表，表格在界面线程定时显示其副本
        /// </summary>
        private void ShowProgress()
        {
            // Copying under a lock on the table means a writer locking the same object cannot
            // change it mid-copy, and the grid then binds to a copy nobody else writes.
            lock (updata) gridUpload.DataSource = updata.Copy();
            lock (dndata) gridDownload.DataSource = dndata.Copy();
        }

        private static DataTable NewScheduleTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("orderNum", typeof(string));
            table.Columns.Add("customName", typeof(string));
            table.Columns.Add("ImageTotal", typeof(int));
            table.Columns.Add("imageSchedule", typeof(int));
            table.Columns.Add("ScheduleValue", typeof(string));
            return table;
        }
    }
}
