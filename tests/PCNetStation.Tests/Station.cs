using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCJobs;
using PCJobs.Model;
using PCJobs.RabbitMq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PCNetStation.Tests
{
    /// <summary>
    /// The back-end stand-in (stubs/BackendStandIn) as the tests see it: orders seeded per test,
    /// the order state it keeps, the seeded image bytes.
    /// </summary>
    public static class Backend
    {
        public static readonly string Url = "http://127.0.0.1:5080";
        private static readonly HttpClient http = new HttpClient();

        public static string NewOrder(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Seeds an order whose images (and rough and fine images) use the seeded files 1..count.
        /// </summary>
        public static void Seed(string order, string procedure, int count, string customer = "Li")
        {
            object Images(string kind, int first) => Enumerable.Range(1, count).Select(i => new
            {
                file_id = first + i, file_name = order + "-" + i, original_file_name = "IMG_0" + i + ".jpg",
                origin_order_lineno = "O" + order + "-00" + i, file = kind + i + ".jpg"
            }).ToList();
            var seed = new { orders = new[] { new { order_num = order, origin_order_num = "O" + order, customer_name = customer, procedure_value = procedure, order_state = "30",
                images = Images("orig", 1100), rough_images = Images("rough", 1200), fine_images = Images("fine", 1300) } } };
            http.PostAsync(Url + "/seed/orders", new StringContent(JsonConvert.SerializeObject(seed), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        public static JObject State(string order) => JObject.Parse(http.GetStringAsync(Url + "/state/orders/" + order).Result);

        public static string ImageUrl(string file) => Url + "/images/" + file;

        public static byte[] Image(string file) => http.GetByteArrayAsync(ImageUrl(file)).Result;

        public static List<OrderImageInfo> OrderImages(string order, int count) => Enumerable.Range(1, count).Select(i => new OrderImageInfo
        {
            file_id = 1100 + i, file_name = order + "-" + i, original_file_name = "IMG_0" + i + ".jpg", filelistno = "FL" + order,
            origin_order_no = "O" + order, origin_order_lineno = "O" + order + "-00" + i, ref_file_id = 1100 + i
        }).ToList();
    }

    [CollectionDefinition("station")]
    public class StationCollection : ICollectionFixture<Station> { }

    /// <summary>
    /// PCNetStation's job side as frmBody.FormInit joins it: the work folder and login set, the
    /// host's handlers attached to JobFactory, then JobFactory.Init (listen, then resume the local
    /// queue). One job is left in the local queue beforehand, for ContinueTask.
    /// </summary>
    public class Station
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pcdir-" + Guid.NewGuid().ToString("N"));
        public readonly string Login = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string LeftOrder = Backend.NewOrder("CT");
        public readonly ConcurrentQueue<string> Started = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
        public int Opened;

        public Station()
        {
            Directory.CreateDirectory(Dir);
            ConfigManager.PCDir = Dir;
            ConfigManager.RetoucherID = Login;
            PCJobs.SQLite.OrderScheduleDal.InsertUploadQueue(new List<PCJobs.SQLite.tbOrderSchedule> { new PCJobs.SQLite.tbOrderSchedule
            {
                Guid = Guid.NewGuid().ToString(), queueAction = MqQueueEnum.webPageDownload.ToString(), OrderState = 0,
                ConsumerContent = WebPage(LeftOrder, 1)
            } });
            JobFactory.OnStart += (name, ok, message) => Started.Enqueue(name + " " + message);
            JobFactory.ShowMsg += (message, title) => Messages.Enqueue(title + ": " + message);
            JobFactory.openScheForm += () => Interlocked.Increment(ref Opened);
            Assert.True(JobFactory.Init());
        }

        public static string WebPage(string order, int imageType) => JsonConvert.SerializeObject(new WebPageDownloadModel
        {
            orderNum = order, customerName = "Li", imageType = imageType,
            downloadImages = new List<DownLoadImages> { new DownLoadImages { downloadFileName = order + "-1.jpg", downloadFileUrl = Backend.ImageUrl("orig1.jpg") } }
        });

        /// <summary>
        /// A progress table with the columns that TaskScheTableHandler fills.
        /// </summary>
        public static System.Data.DataTable Table()
        {
            var table = new System.Data.DataTable();
            foreach (var name in new[] { "id", "orderNum", "customName", "ImageTotal", "imageSchedule", "ScheduleValue" }) table.Columns.Add(name);
            return table;
        }

        public string OrderDir(string order, params string[] parts) => Path.Combine(new[] { Dir, order + "_Li" }.Concat(parts).ToArray());

        /// <summary>
        /// Publishes a job to this PC's queue as the back end does.
        /// </summary>
        public void Send(MqQueueEnum action, string content, string login = null)
        {
            var message = JsonConvert.SerializeObject(new ResConsumerModel { queueAction = action, msgContant = content });
            Assert.True(new RabbitProducerToPcStation(ConfigManager.RabbitmqHost).Publish(message, MqQueueName.connect(login ?? Login)));
        }

        public void Send(MqQueueEnum action, object content) => Send(action, JsonConvert.SerializeObject(content));

        /// <summary>
        /// Waits until the job labelled label ("order 原图") reports that it has finished.
        /// </summary>
        public void WaitDone(string job, string label, int seconds = 60)
        {
            var done = job + " [" + label + " 执行完成]";
            for (int i = 0; i < seconds * 10 && !Started.Contains(done); i++) Thread.Sleep(100);
            Assert.Contains(done, Started);
        }

        public int Count(string job, string label) => Started.Count(m => m == job + " [" + label + " 执行中]");
    }
}
