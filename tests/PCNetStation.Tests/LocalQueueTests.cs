/*
 * Exercises the local SQLite queue tables through their static DAL classes, and each test works on
 * a fresh order number or GUID so that rows left by earlier runs can't match. The download test
 * inserts three files for one order, marks one done and checks that reads by state split them one
 * and two, then deletes the order. The job test finds a row by action, state and content until it
 * is deleted by GUID. The quote test shows that an apostrophe in an order number or file name is
 * kept as part of one value through insert, lookup, update and delete.
 */
using PCJobs.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PCNetStation.Tests
{
    /// <summary>
    /// The local SQLite queue (PCNetStationDB.sqlite beside the assembly) that the jobs rest on.
    /// </summary>
    public class LocalQueueTests
    {
        /// <summary>
        /// A Q followed by the first ten hex digits of a new GUID, such as Q3f9a0c12be, so ExistRow
        /// starts out false for it.
        /// </summary>
        private static string NewOrder() => "Q" + Guid.NewGuid().ToString("N").Substring(0, 10);

        [Fact]
        public void ADownloadResumesFromTheFilesMarkedDone()
        {
            var order = NewOrder();
            Assert.False(DownFileQueueDal.ExistRow(order));
            // ProcedureValue is the 1-based index, so a.jpg, b.jpg and c.jpg get 1, 2 and 3; the
            // check further down reads these back to show three separate rows were stored.
            DownFileQueueDal.InsertScheduleDetail(new[] { "a.jpg", "b.jpg", "c.jpg" }
                .Select((m, i) => new tbDownFileQueue { OrderNum = order, FileName = m, ImagePath = "http://h/" + m, ProcedureValue = i + 1 }).ToList());

            Assert.True(DownFileQueueDal.ExistRow(order));
            // Marking a file done returns true only when a row with that order and file name
            // exists; none.jpg was never inserted, so the next call returns false.
            Assert.True(DownFileQueueDal.UpdateDownloadState(order, "b.jpg"));
            Assert.False(DownFileQueueDal.UpdateDownloadState(order, "none.jpg"));

            // State 1 reads the done rows and state 0 the pending ones; after b.jpg is marked they
            // split 1 and 2, and GetExistCount matches the done count.
            var done = DownFileQueueDal.GetUploadQueues(order, 1);
            Assert.Equal("b.jpg", Assert.Single(done).FileName);
            Assert.Equal(2, DownFileQueueDal.GetUploadQueues(order, 0).Count);
            Assert.Equal(1, DownFileQueueDal.GetExistCount(order));
            // The parameterless read returns rows of every order, so it is filtered to this one;
            // three distinct ids show the batch insert wrote three rows.
            var rows = DownFileQueueDal.GetUploadQueues().Where(m => m.OrderNum == order).ToList();
            Assert.Equal(3, rows.Select(m => m.Id).Distinct().Count());
            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(m => m.ProcedureValue).OrderBy(m => m));

            Assert.True(DownFileQueueDal.DelScheduleDetail(order));
            Assert.False(DownFileQueueDal.ExistRow(order));
        }

        [Fact]
        public void TheDataContextRunsOverSQLite()
        {
            // An in-memory database is enough, because only the type of the context's connection
            // is checked.
            using (var context = new PCJobs.DBHelper.SQLiteDataContext("Data Source=:memory:", new System.Data.Linq.Mapping.AttributeMappingSource()))
                Assert.IsType<System.Data.SQLite.SQLiteConnection>(context.Connection);
        }

        [Fact]
        public void AJobIsFoundByActionAndStateUntilItIsDeleted()
        {
            // The content is JSON holding a fresh order number, so matching on content finds only
            // this test's row.
            var content = "{\"order_num\":\"" + NewOrder() + "\"}";
            var guid = Guid.NewGuid().ToString();
            OrderScheduleDal.InsertUploadQueue(new List<tbOrderSchedule> { new tbOrderSchedule { Guid = guid, queueAction = "origin", ConsumerContent = content, OrderState = 0 } });

            Assert.Contains(OrderScheduleDal.GetOrderSchedule("origin", 0), m => m.ConsumerContent == content && m.Guid == guid);
            // A row is returned only when both action and state agree: another action, or state 1,
            // leaves it out.
            Assert.DoesNotContain(OrderScheduleDal.GetOrderSchedule("zduploading", 0), m => m.ConsumerContent == content);
            Assert.DoesNotContain(OrderScheduleDal.GetOrderSchedule("origin", 1), m => m.ConsumerContent == content);
            // The overload that also filters by content finds exactly this one row.
            Assert.Single(OrderScheduleDal.GetOrderSchedule("origin", content, 0));

            Assert.True(OrderScheduleDal.DelUploadQueue(guid));
            Assert.DoesNotContain(OrderScheduleDal.GetUploadQueues(), m => m.Guid == guid);
        }

        [Fact]
        public void AnOrderNumberWithAQuoteStaysOneValue()
        {
            // The apostrophe follows the O, so Substring(2) is the same number without the O'
            // prefix and must not match.
            var order = "O'" + NewOrder();
            UploadFileQueueDal.InsertUploadQueue(new List<tbUploadFileQueue> { new tbUploadFileQueue { OrderNum = order, FileName = "x'1.jpg" } });

            Assert.True(UploadFileQueueDal.ExistRow(order));
            Assert.False(UploadFileQueueDal.ExistRow(order.Substring(2)));
            // The file name also holds an apostrophe, and the update still finds the row by order
            // and name.
            Assert.True(UploadFileQueueDal.UpdateUploadState(order, "x'1.jpg"));
            Assert.Equal("x'1.jpg", Assert.Single(UploadFileQueueDal.GetUploadQueues(order, 1)).FileName);
            Assert.True(UploadFileQueueDal.DelUploadQueue(order));
            Assert.False(UploadFileQueueDal.ExistRow(order));
        }
    }
}
