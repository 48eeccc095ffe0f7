/*
 * End-to-end tests for each queue job the station consumes. Each test makes a fresh order number
 * through Backend and sends a message to the matching MqQueueEnum queue through the shared
 * Station. It then waits for the matching upload or download entry to finish. Finally it checks
 * the files under the order's folders, the state Backend records and the local SQLite queues. The
 * collection attribute gives all tests one Station, with one login, folder and queue. Distinct
 * order prefixes keep their files and rows apart.
 */
using Newtonsoft.Json;
using PCJobs;
using PCJobs.Enum;
using PCJobs.Model;
using PCJobs.RabbitMq;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PCNetStation.Tests
{
    /// <summary>
    /// Each queue job, sent to this PC's queue and run by ConsumerHandler against the hosts and
    /// the stand-in.
    /// </summary>
    [Collection("station")]
    public class JobTests
    {
        private readonly Station station;

        public JobTests(Station station)
        {
            this.station = station;
        }

        [Fact]
        public void OriginDownloadsTheImagesAndSortsThePlateImages()
        {
            var order = Backend.NewOrder("OR");
            var up = Station.Table();
            var down = Station.Table();
            // Gives this test its own progress tables so the download row can be read afterwards.
            new TaskScheTableHandler(up, down);
            // The second original is also listed as a plate image, so its bytes must appear both
            // under the original-image folder and under a plate product folder.
            station.Send(MqQueueEnum.origin, new BeginInfoModel
            {
                order_num = order, customer_name = "Li", procedure_value = ProcedureValueEnum.转档, is_automatic = 2,
                originImages = Enumerable.Range(1, 2).Select(i => new OriginImageInfo { file_name = order + "-" + i, file_path = Backend.ImageUrl("orig" + i + ".jpg") }).ToList(),
                plateToFineImages = new List<PlateToFineImageInfo> { new PlateToFineImageInfo { file_name = order + "-2", file_ext = "jpg", origin_order_lineno = "O" + order + "-012", product_name = "A4" } }
            });
            station.WaitDone("下载", order + " 原图");

            Assert.Equal(Backend.Image("orig1.jpg"), File.ReadAllBytes(station.OrderDir(order, "文件下载", "原图", order + "-1.jpg")));
            // The product folder name is built from the line number's last segment and the product
            // name: "O{order}-012" with "A4" gives "012-A4".
            Assert.Equal(Backend.Image("orig2.jpg"), File.ReadAllBytes(station.OrderDir(order, "文件下载", "套版设计", "012-A4", order + "-2.jpg")));
            // The origin job also prepares the upload and rough-image folders, though nothing is
            // written into them here.
            Assert.True(Directory.Exists(station.OrderDir(order, "文件上传", "转档上传")));
            Assert.True(Directory.Exists(station.OrderDir(order, "文件上传", "精修上传")));
            Assert.True(Directory.Exists(station.OrderDir(order, "文件下载", "初修图")));
            var row = down.Select("orderNum='" + order + "'").Single();
            // The progress column reads "100.00 %" once both images are in.
            Assert.Equal("100.00 %", row["ScheduleValue"]);
            Assert.False(PCJobs.SQLite.DownFileQueueDal.ExistRow(order));
            Assert.True(station.Opened > 0);

            // Without a customer name the folders are named after the order alone.
            var bare = Backend.NewOrder("OB");
            station.Send(MqQueueEnum.origin, new BeginInfoModel
            {
                order_num = bare, customer_name = "", procedure_value = ProcedureValueEnum.转档, is_automatic = 2,
                originImages = new List<OriginImageInfo> { new OriginImageInfo { file_name = bare + "-1", file_path = Backend.ImageUrl("orig1.jpg") } },
                plateToFineImages = new List<PlateToFineImageInfo> { new PlateToFineImageInfo { file_name = bare + "-1", file_ext = "jpg", origin_order_lineno = "O" + bare + "-001", product_name = "A4" } }
            });
            station.WaitDone("下载", bare + " 原图");
            Assert.Equal(Backend.Image("orig1.jpg"), File.ReadAllBytes(Path.Combine(station.Dir, bare, "文件下载", "套版设计", "001-A4", bare + "-1.jpg")));
        }

        [Fact]
        public void ZduploadingUploadsTheConvertedImagesAndReportsTheCounts()
        {
            var order = Backend.NewOrder("ZD");
            // Seeds the order at stage "10" with two images. The assertions expect the job to move
            // it to "30" and count both images.
            Backend.Seed(order, "10", 2);
            var folder = station.OrderDir(order, "文件上传", "转档上传");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "IMG_01.jpg"), Backend.Image("orig1.jpg"));
            // One local file has a camera-style name and one already has the order-based name. The
            // reported names must still be {order}-1.jpg and {order}-2.jpg, following the order's
            // image list rather than the local names.
            File.WriteAllBytes(Path.Combine(folder, order + "-2.jpg"), Backend.Image("orig2.jpg"));
            station.Send(MqQueueEnum.zduploading, new EndInfoModel
            {
                order_num = order, origin_order_num = "O" + order, procedure_value = ProcedureValueEnum.转档, order_state = OrderStateEnum.已派发,
                customer_name = "Li", route_type = 1, realstate_id = 7, orderImages = Backend.OrderImages(order, 2)
            });
            station.WaitDone("上传", order + " 转档图");

            var state = Backend.State(order);
            Assert.Equal(new[] { order + "-1.jpg", order + "-2.jpg" }, state["converted"].Select(m => (string)m["fileName"]).OrderBy(m => m));
            Assert.Equal("30", (string)state["procedure_value"]);
            Assert.Equal(2, (int)state["total_counts"]["30"]);
            Assert.Equal(2, (int)state["actual_counts"]["10"]);
            Assert.False(File.Exists(Path.Combine(folder, "UploadTemp")));
            Assert.False(PCJobs.SQLite.UploadFileQueueDal.ExistRow(order));
        }

        [Fact]
        public void ARejectedUploadComesBackAsAMessage()
        {
            var order = Backend.NewOrder("ZR");
            Backend.Seed(order, "10", 1);
            var folder = station.OrderDir(order, "文件上传", "转档上传");
            Directory.CreateDirectory(folder);
            // The only file's name has no relation to the order, so the upload must be refused.
            File.WriteAllBytes(Path.Combine(folder, "wrong.jpg"), Backend.Image("orig1.jpg"));
            station.Send(MqQueueEnum.zduploading, new EndInfoModel
            {
                order_num = order, procedure_value = ProcedureValueEnum.转档, customer_name = "Li", route_type = 1, orderImages = Backend.OrderImages(order, 1)
            });
            station.WaitDone("上传", order + " 转档图");

            // The message starts with the conversion-upload error prefix, carries the refusal
            // reason and ends with the rejected file name without its extension.
            Assert.Contains(station.Messages, m => m.StartsWith("转档图上传错误: ") && m.Contains("名称不符合") && m.EndsWith("wrong"));
        }

        [Fact]
        public void ChuxiudownloadFetchesTheRoughImagesUntilTheCountIsReached()
        {
            var order = Backend.NewOrder("CX");
            Backend.Seed(order, "30", 2);
            // Seeded at stage "30" with two images. The job fetches until it holds two, and then
            // the order must read "40".
            station.Send(MqQueueEnum.chuxiudownload, new GalsavanInfo { order_num = order, origin_order_num = "O" + order, customer_name = "Li" });
            station.WaitDone("下载", order + " 初修图");

            Assert.Equal(Backend.Image("rough2.jpg"), File.ReadAllBytes(station.OrderDir(order, "文件下载", "初修图", order + "-2.jpg")));
            var state = Backend.State(order);
            Assert.Equal(2, (int)state["actual_counts"]["30"]);
            Assert.Equal("40", (string)state["procedure_value"]);

            // A photo service answer without data fetches nothing and reports the local count.
            var none = Backend.NewOrder("CN");
            Backend.Seed(none, "30", 1);
            // Called directly rather than through the queue so its false result can be checked.
            // The "X" prefix gives an origin number for which the photo service returns no data.
            Assert.False(new DownloadGalsavan(ConfigManager.ApiServerAdress).DownloadImg(none, "X" + none, "Li", 1));
            Assert.Equal(0, (int)Backend.State(none)["actual_counts"]["30"]);
        }

        [Fact]
        public void JingxiuuploadRegistersTheFineImagesAndTheNoticeBringsThemBack()
        {
            var order = Backend.NewOrder("JU");
            // The local fine files differ from the seeded images, so the later download can prove
            // it brought back the uploaded bytes.
            Backend.Seed(order, "40", 2);
            var folder = station.OrderDir(order, "文件上传", "精修上传");
            Directory.CreateDirectory(folder);
            // Fine images other than the ones the order was seeded with.
            File.WriteAllBytes(Path.Combine(folder, order + "-1.jpg"), Backend.Image("rough1.jpg"));
            // A camera-style name is registered as {order}-2.jpg, which is checked below by its
            // MD5.
            File.WriteAllBytes(Path.Combine(folder, "IMG_02.jpg"), Backend.Image("rough2.jpg"));
            station.Send(MqQueueEnum.jingxiuupload, new JingXiuInfo
            {
                EndInfo = new EndInfoModel
                {
                    order_num = order, origin_order_num = "O" + order, procedure_value = ProcedureValueEnum.精修, order_state = OrderStateEnum.精修中,
                    customer_name = "Li", route_type = 1, orderImages = Backend.OrderImages(order, 2)
                },
                FinishedInfos = new List<GetTaskFinishedInfoModel> { new GetTaskFinishedInfoModel { order_num = order, origin_order_num = "O" + order, retoucher_id = station.Login } }
            });
            station.WaitDone("上传", order + " 精修图");

            var state = Backend.State(order);
            var fine = state["registered_fine"].OrderBy(m => (string)m["FileName"]).ToList();
            Assert.Equal(new[] { order + "-1.jpg", order + "-2.jpg" }, fine.Select(m => (string)m["FileName"]));
            // The second registered entry, {order}-2.jpg, came from IMG_02.jpg, so its FileMD5
            // must equal that file's hash.
            Assert.Equal(RedisHelper.Common.GetMD5HashFromFile(Path.Combine(folder, "IMG_02.jpg"), out _), (string)fine[1]["FileMD5"]);
            Assert.Equal("70", (string)state["order_state"]);
            Assert.Equal("50", (string)state["procedure_value"]);

            // The notice to the retoucher (this PC) runs its jingxiudownload job, which brings back
            // the uploaded images in place of the seeded ones.
            station.WaitDone("下载", order + " 精修图");
            // Rough bytes, not the seeded fine ones, show the download took the newly registered
            // images.
            Assert.Equal(Backend.Image("rough1.jpg"), File.ReadAllBytes(station.OrderDir(order, "文件下载", "精修图", order + "-1.jpg")));
            Assert.Equal(Backend.Image("rough2.jpg"), File.ReadAllBytes(station.OrderDir(order, "文件下载", "精修图", order + "-2.jpg")));
        }

        [Fact]
        public void JingxiudownloadFetchesTheFineImages()
        {
            var order = Backend.NewOrder("JD");
            Backend.Seed(order, "50", 2);
            station.Send(MqQueueEnum.jingxiudownload, new GetTaskFinishedInfoModel { order_num = order, origin_order_num = "O" + order, order_state = OrderStateEnum.精修完成 });
            station.WaitDone("下载", order + " 精修图");

            Assert.Equal(Backend.Image("fine1.jpg"), File.ReadAllBytes(station.OrderDir(order, "文件下载", "精修图", order + "-1.jpg")));
            // Besides fetching, the job must create the folder for correction uploads.
            Assert.True(Directory.Exists(station.OrderDir(order, "文件上传", "改片上传")));
        }

        [Fact]
        public void PlateImgDownloadSortsThePlateImagesIntoProductFolders()
        {
            var order = Backend.NewOrder("PL");
            Backend.Seed(order, "70", 2);
            // Creates the folders an order already has at this stage before the plate job runs.
            foreach (var dir in new[] { station.OrderDir(order, "文件下载", "精修图"), station.OrderDir(order, "文件下载", "原图"), station.OrderDir(order, "文件上传", "精修上传") })
                Directory.CreateDirectory(dir);
            // This queue carries a list of models. Each plate entry sends a fine image to a
            // product folder, so line "O{order}-001" with product "A1" gives "001-A1".
            station.Send(MqQueueEnum.plateImgDownload, new List<GetTaskFinishedInfoModel> { new GetTaskFinishedInfoModel
            {
                order_num = order, origin_order_num = "O" + order,
                plateToFineImages = Enumerable.Range(1, 2).Select(i => new PlateToFineImageInfo { file_name = order + "-" + i, file_ext = "jpg", origin_order_lineno = "O" + order + "-00" + i, product_name = "A" + i }).ToList()
            } });
            station.WaitDone("下载", order + " 精修图");

            var plate = station.OrderDir(order, "文件下载", "套版设计");
            Assert.Equal(Backend.Image("fine1.jpg"), File.ReadAllBytes(Path.Combine(plate, "001-A1", order + "-1.jpg")));
            Assert.Equal(Backend.Image("fine2.jpg"), File.ReadAllBytes(Path.Combine(plate, "002-A2", order + "-2.jpg")));
            // Every plate image must sit in a product folder, and none may be left at the top of
            // the plate folder.
            Assert.Empty(Directory.GetFiles(plate));
        }

        [Fact]
        public void WebPageDownloadFetchesIntoTheFolderOfTheImageType()
        {
            var order = Backend.NewOrder("WP");
            // WebPage(order, 4) builds a message whose image type places the file in the plate
            // folder checked below.
            station.Send(MqQueueEnum.webPageDownload, Station.WebPage(order, 4));
            station.WaitDone("下载", order + " 网页端的下载");

            Assert.Equal(Backend.Image("orig1.jpg"), File.ReadAllBytes(station.OrderDir(order, "文件下载", "套版设计", order + "-1.jpg")));
        }

        [Fact]
        public void AJobLeftInTheLocalQueueRunsAgainAtStart()
        {
            // Nothing is sent here. The job for station.LeftOrder must come from the local queue
            // at start, and once done, its content must be gone from the schedule table.
            station.WaitDone("下载", station.LeftOrder + " 网页端的下载");

            Assert.True(File.Exists(station.OrderDir(station.LeftOrder, "文件下载", "原图", station.LeftOrder + "-1.jpg")));
            Assert.DoesNotContain(PCJobs.SQLite.OrderScheduleDal.GetUploadQueues(), m => m.ConsumerContent.Contains(station.LeftOrder));
        }

        [Fact]
        public void TheSameJobArrivingAgainWhilePendingIsDropped()
        {
            var order = Backend.NewOrder("DU");
            var content = Station.WebPage(order, 1);
            station.Send(MqQueueEnum.webPageDownload, content);
            // The same content arrives twice, back to back, while the first is still pending.
            station.Send(MqQueueEnum.webPageDownload, content);
            station.WaitDone("下载", order + " 网页端的下载");
            // The extra wait gives a second run time to appear before counting.
            Thread.Sleep(2000);

            Assert.Equal(1, station.Count("下载", order + " 网页端的下载"));
            Assert.DoesNotContain(PCJobs.SQLite.OrderScheduleDal.GetUploadQueues(), m => m.ConsumerContent == content);
            // Both messages were acknowledged: none waits in the queue or goes back to it.
            var factory = new RabbitMQ.Client.ConnectionFactory { HostName = ConfigManager.RabbitmqHost, UserName = ConfigManager.RabbitmqUser, Password = ConfigManager.RabbitmqPassword, VirtualHost = "CorrectCommonVirtualhost" };
            using (var connection = factory.CreateConnection())
            using (var channel = connection.CreateModel())
                Assert.Equal(0u, channel.QueueDeclarePassive(MqQueueName.connect(station.Login)).MessageCount);
        }
    }
}
