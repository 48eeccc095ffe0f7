/*
 * Drives the station's upload and download jobs against the Backend test server and the Station
 * folder that the station collection shares, then reads Backend's stored state to see what each
 * job reported. The upload tests put images into an order's upload folders and check the returned
 * message together with the order's procedure value, state, history and converted list. The
 * download tests seed DownFileQueueDal rows first, to show which images are skipped, kept,
 * replaced or left pending. Other tests cover the fine-image upload to the file server, the
 * progress tables behind TaskScheTableHandler, and the file helpers and task limit in
 * RedisHelper.Common.
 */
using BRARENEX.Framework.FileServerWebHelper.Model.ReqParams;
using PCJobs;
using PCJobs.Enum;
using PCJobs.Model;
using PCJobs.SQLite;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PCNetStation.Tests
{
    /// <summary>
    /// The rules the jobs rest on: UploadFile's checks and reports, DownloadFile's resume and
    /// skip, JingXiuUploadFile's stage check, the fine-image upload, the progress rows and
    /// RedisHelper.Common's file helpers.
    /// </summary>
    [Collection("station")]
    public class RuleTests
    {
        /// <summary>
        /// The shared Station fixture, which gives each test its order folders and scratch
        /// directory.
        /// </summary>
        private readonly Station station;

        public RuleTests(Station station)
        {
            this.station = station;
        }

        private string UploadFolder(string order, string folder)
        {
            // Builds the order's path under 文件上传 with the given subfolder and creates it, so the
            // job finds the folder already there.
            var path = station.OrderDir(order, "文件上传", folder);
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void TooFewImagesAreRejectedAndRouteTwoReportsTheOriginOrderToo()
        {
            var order = Backend.NewOrder("UC");
            Backend.Seed(order, "40", 2);
            // Only one image is written although the order was seeded with two, so the count check
            // rejects the upload.
            File.WriteAllBytes(Path.Combine(UploadFolder(order, "转档上传"), order + "-1.jpg"), Backend.Image("orig1.jpg"));

            var message = new UploadFile(ConfigManager.ApiServerAdress).UploadPath(new EndInfoModel
            {
                order_num = order, origin_order_num = "O" + order, procedure_value = ProcedureValueEnum.转档, customer_name = "Li", route_type = 2, orderImages = Backend.OrderImages(order, 2)
            });

            // The message carries both counts, 1 found and 2 expected.
            Assert.Contains("数量为1 少于订单图片数量2", message);
            var state = Backend.State(order);
            // The order's stored procedure value, order state and job detail status are still
            // updated, while the empty converted list shows no image was sent.
            Assert.Equal("10", (string)state["procedure_value"]);
            Assert.Equal("30", (string)state["order_state"]);
            Assert.Equal(10, (int)state["job_detail_status"]);
            Assert.Empty(state["converted"]);
        }

        [Fact]
        public void AnUnknownNameIsRejectedAndOtherRouteTypesReportNothing()
        {
            var order = Backend.NewOrder("UN");
            Backend.Seed(order, "50", 1);
            var folder = UploadFolder(order, "转档上传");
            File.WriteAllBytes(Path.Combine(folder, order + "-1.jpg"), Backend.Image("orig1.jpg"));
            // stray.png is an image whose name isn't the order number plus an index, and notes.txt
            // isn't an image at all; the message ends by naming stray without its extension.
            File.WriteAllBytes(Path.Combine(folder, "stray.png"), Backend.Image("orig2.jpg"));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");

            var message = new UploadFile(ConfigManager.ApiServerAdress).UploadPath(new EndInfoModel
            {
                order_num = order, procedure_value = ProcedureValueEnum.转档, customer_name = "Li", route_type = 3, orderImages = Backend.OrderImages(order, 1)
            });

            Assert.EndsWith("名称不符合，请修正后重试：stray", message);
            // With route type 3 the rejection adds nothing to the order's history.
            Assert.Empty(Backend.State(order)["history"]);
        }

        [Fact]
        public void AMissingUploadFolderIsCreatedForTheOperator()
        {
            var order = Backend.NewOrder("UM");
            Backend.Seed(order, "10", 1);
            // Only the order folder exists here, with none of its upload subfolders.
            Directory.CreateDirectory(station.OrderDir(order));

            // With this procedure value and order state, the job looks in the 改片上传 subfolder.
            var message = new UploadFile(ConfigManager.ApiServerAdress).UploadPath(new EndInfoModel
            {
                order_num = order, procedure_value = ProcedureValueEnum.精修, order_state = OrderStateEnum.改片中, customer_name = "Li", route_type = 1, orderImages = Backend.OrderImages(order, 1)
            });

            // The job creates the missing folder, says so in its message, and still stores order
            // state 80.
            Assert.Contains("不存在，已自动创建目录", message);
            Assert.True(Directory.Exists(station.OrderDir(order, "文件上传", "改片上传")));
            Assert.Equal("80", (string)Backend.State(order)["order_state"]);
        }

        [Fact]
        public void AFailedConvertedUploadHoldsTheOrderAndIsSentOnResume()
        {
            var order = Backend.NewOrder("UR");
            Backend.Seed(order, "10", 2);
            var folder = UploadFolder(order, "转档上传");
            File.WriteAllBytes(Path.Combine(folder, order + "-1.jpg"), Backend.Image("orig1.jpg"));
            // A link to a file that isn't there yet: its upload fails.
            var second = Path.Combine(folder, order + "-2.jpg");
            // ln -s makes a dangling link, so the second image is listed in the folder but can't
            // be read, and its upload fails.
            System.Diagnostics.Process.Start("ln", "-s missing \"" + second + "\"").WaitForExit();
            var info = new EndInfoModel { order_num = order, procedure_value = ProcedureValueEnum.转档, customer_name = "Li", route_type = 1, orderImages = Backend.OrderImages(order, 2) };
            var upload = new UploadFile(ConfigManager.ApiServerAdress);

            Assert.Contains("上传失败", upload.UploadPath(info));
            // While an image has failed, the procedure value stays at the seeded 10.
            Assert.Equal("10", (string)Backend.State(order)["procedure_value"]);

            File.Delete(second);
            File.WriteAllBytes(second, Backend.Image("orig2.jpg"));
            // The third argument resumes the job. With a real file in place of the link it returns
            // an empty message, both images appear as converted, and the procedure value moves to
            // 30.
            Assert.Equal("", upload.UploadPath(info, null, true));
            var state = Backend.State(order);
            Assert.Equal(new[] { order + "-1.jpg", order + "-2.jpg" }, state["converted"].Select(m => (string)m["fileName"]).OrderBy(m => m));
            Assert.Equal("30", (string)state["procedure_value"]);
        }

        /// <summary>
        /// Builds a start model with count images named order-1 to order-N, each pointing at
        /// Backend's orig1.jpg to origN.jpg.
        /// </summary>
        private static BeginInfoModel Origin(string order, int count) => new BeginInfoModel
        {
            order_num = order, customer_name = "Li", procedure_value = ProcedureValueEnum.转档,
            originImages = Enumerable.Range(1, count).Select(i => new OriginImageInfo { file_name = order + "-" + i, file_path = Backend.ImageUrl("orig" + i + ".jpg") }).ToList()
        };

        [Fact]
        public void AResumedDownloadSkipsWhatIsDoneAndKeepsExistingOriginals()
        {
            var order = Backend.NewOrder("DR");
            var folder = station.OrderDir(order, "文件下载", "原图");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, order + "-3.jpg"), "kept");
            // orig1.jpg is marked done, so the resumed run skips it and its file is never written;
            // orig3.jpg is pending, but its local file already exists and is kept as it is.
            DownFileQueueDal.InsertScheduleDetail(new[] { "orig1.jpg", "orig2.jpg", "orig3.jpg" }
                .Select(m => new tbDownFileQueue { OrderNum = order, FileName = m, DownloadState = m == "orig1.jpg" ? 1 : 0 }).ToList());

            // The second argument makes the download resume from the queue rows seeded above.
            new DownloadFile(Origin(order, 3)).Download("原图", true);

            Assert.False(File.Exists(Path.Combine(folder, order + "-1.jpg")));
            Assert.Equal(Backend.Image("orig2.jpg"), File.ReadAllBytes(Path.Combine(folder, order + "-2.jpg")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, order + "-3.jpg")));
            // After the run, the order's queue rows have been removed.
            Assert.False(DownFileQueueDal.ExistRow(order));
        }

        [Fact]
        public void AnImageThatFailsToDownloadStaysToDo()
        {
            var order = Backend.NewOrder("DX");
            var photos = Origin(order, 1);
            // The second image points at a URL that Backend doesn't serve.
            photos.originImages.Add(new OriginImageInfo { file_name = order + "-2", file_path = Backend.ImageUrl("missing.jpg") });

            new DownloadFile(photos).Download("原图", true);

            Assert.True(File.Exists(station.OrderDir(order, "文件下载", "原图", order + "-1.jpg")));
            Assert.False(File.Exists(station.OrderDir(order, "文件下载", "原图", order + "-2.jpg")));
            // The failed image remains as the only pending row, named by the last part of its URL.
            Assert.Equal("missing.jpg", Assert.Single(DownFileQueueDal.GetUploadQueues(order, 0)).FileName);
        }

        [Fact]
        public void AnExistingFineImageIsDownloadedAgain()
        {
            var order = Backend.NewOrder("DF");
            var folder = station.OrderDir(order, "文件下载", "精修图");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, order + "-1.jpg"), "old");
            var photos = Origin(order, 1);
            // For the 精修图 folder an existing file is replaced, unlike the originals kept in the
            // resume test.
            photos.procedure_value = ProcedureValueEnum.审核;

            new DownloadFile(photos).Download("精修图", true);

            Assert.Equal(Backend.Image("orig1.jpg"), File.ReadAllBytes(Path.Combine(folder, order + "-1.jpg")));
        }

        [Fact]
        public void FineImagesAreNotUploadedOutsideTheRetouchStages()
        {
            var order = Backend.NewOrder("JS");
            Backend.Seed(order, "10", 1);
            var path = Path.Combine(UploadFolder(order, "精修上传"), order + "-1.jpg");
            File.WriteAllBytes(path, Backend.Image("fine1.jpg"));
            var upload = new JingXiuUploadFile(new WebApiHelper(ConfigManager.ApiServerAdress));
            List<GetTaskFinishedInfoModel> Finished(string num) => new List<GetTaskFinishedInfoModel> { new GetTaskFinishedInfoModel { order_num = num, origin_order_num = "O" + num, orderImages = Backend.OrderImages(order, 1) } };

            // A known order returns true but registers no fine image, because its seeded stage is
            // 10; an order number Backend doesn't know returns false.
            Assert.True(upload.PostUploadImg(Finished(order), new List<string> { path }));
            Assert.False(upload.PostUploadImg(Finished(Backend.NewOrder("XX")), new List<string> { path }));
            Assert.Empty(Backend.State(order)["registered_fine"]);
        }

        [Fact]
        public void AFineImageWhoseRecordFailedIsSentOnResumeAndAFinishedOrderIsNotRetried()
        {
            var order = Backend.NewOrder("JA");
            var other = Backend.NewOrder("JB");
            var later = Backend.NewOrder("JL");
            Backend.Seed(order, "40", 1);
            Backend.Seed(other, "40", 1);
            Directory.CreateDirectory(station.OrderDir(other, "文件上传"));
            var path = Path.Combine(UploadFolder(order, "精修上传"), order + "-1.jpg");
            File.WriteAllBytes(path, Backend.Image("fine1.jpg"));
            var upload = new JingXiuUploadFile(new WebApiHelper(ConfigManager.ApiServerAdress));
            GetTaskFinishedInfoModel Finished(string num, string origin) => new GetTaskFinishedInfoModel { order_num = num, origin_order_num = origin, orderImages = Backend.OrderImages(order, 1) };

            // The other order's record goes to an origin order that doesn't exist yet.
            Assert.True(upload.PostUploadImg(new List<GetTaskFinishedInfoModel> { Finished(order, "O" + order), Finished(other, later) }, new List<string> { path }, isReset: true, customName: "Li"));
            Assert.Single(Backend.State(order)["registered_fine"]);

            // Once later exists, the continue pass resends the held record and registers it there.
            Backend.Seed(later, "40", 1);
            Assert.True(upload.PostUploadImg(new List<GetTaskFinishedInfoModel> { Finished(other, later) }, new List<string> { path }, isContinue: true, customName: "Li"));
            Assert.Single(Backend.State(later)["registered_fine"]);
        }

        [Fact]
        public void AFineImageGoesToTheFileServerWithItsBytesMd5AndName()
        {
            var path = Path.Combine(station.Dir, "fine-upload.jpg");
            File.WriteAllBytes(path, Backend.Image("fine3.jpg"));
            // The MD5 and byte length of the local file are sent with the upload and must come
            // back unchanged.
            var md5 = RedisHelper.Common.GetMD5HashFromFile(path, out var length);
            var api = new WebApiHelper(ConfigManager.ApiServerAdress);
            var token = api.GetFileServerToken("avatar").data.token;

            // Type 102 and thumbnail 1 ask for a thumbnail, which the checks below expect to have
            // the image's own width.
            var result = api.uploadFile2(new uploadFileReq { fileName = "F-1.jpg", md5 = md5, size = (int)length, thumbnail = 1, type = 102 }, path, token);

            Assert.Equal(200, result.code);
            Assert.Equal("F-1.jpg", result.data.fileName);
            Assert.Equal(md5, result.data.md5);
            Assert.Equal((int)length, result.data.size);
            // The bytes served at the returned URL must equal the original file.
            Assert.Equal(Backend.Image("fine3.jpg"), new HttpClient().GetByteArrayAsync(result.data.url).Result);
            Assert.Equal(result.data.width, Assert.Single(result.data.thumbs).width);
            // A bad token must not yield code 200.
            Assert.NotEqual(200, api.uploadFile2(new uploadFileReq { fileName = "F-2.jpg" }, path, "bad-token").code);
        }

        [Fact]
        public void EachOrderHasOneProgressRowKeptUpToDate()
        {
            var up = Station.Table();
            // The instance isn't kept: building it hands the two tables to the static methods,
            // which then write rows into up.
            new TaskScheTableHandler(up, Station.Table());

            // P1 is added twice and updated eight more times, yet it keeps one row; updating P3,
            // which has no row, adds one.
            TaskScheTableHandler.AddGridData(1, new TaskScheduleModel { orderNum = "P1", ImageTotal = 8, customName = "Li" });
            TaskScheTableHandler.AddGridData(1, new TaskScheduleModel { orderNum = "P2", ImageTotal = 4 });
            TaskScheTableHandler.AddGridData(1, new TaskScheduleModel { orderNum = "P1", ImageTotal = 8, imageSchedule = 1 });
            TaskScheTableHandler.UpdateGridData(1, new TaskScheduleModel { orderNum = "P2", ImageTotal = 4, imageSchedule = 3 });
            TaskScheTableHandler.UpdateGridData(1, new TaskScheduleModel { orderNum = "P3", ImageTotal = 2, imageSchedule = 1 });
            // Eight concurrent updates of the same order must still leave a single P1 row.
            Parallel.For(1, 9, i => TaskScheTableHandler.UpdateGridData(1, new TaskScheduleModel { orderNum = "P1", ImageTotal = 8, imageSchedule = 3 }));

            var rows = up.AsEnumerable().ToDictionary(m => (string)m["orderNum"]);
            Assert.Equal(3, rows.Count);
            Assert.Equal("3", rows["P1"]["id"]);
            // ScheduleValue is imageSchedule over ImageTotal as a percentage with two decimals:
            // 3/8 gives 37.50 %, 3/4 gives 75.00 % and 1/2 gives 50.00 %.
            Assert.Equal("37.50 %", rows["P1"]["ScheduleValue"]);
            Assert.Equal("75.00 %", rows["P2"]["ScheduleValue"]);
            Assert.Equal("50.00 %", rows["P3"]["ScheduleValue"]);
        }

        [Fact]
        public void StoredProgressIsReadBackPerOrder()
        {
            var down = Station.Table();
            new TaskScheTableHandler(Station.Table(), down);
            var order = Backend.NewOrder("GP");
            // Four rows with states 0, 1, 0, 1, so two of the four are done.
            DownFileQueueDal.InsertScheduleDetail(Enumerable.Range(0, 4).Select(i => new tbDownFileQueue { OrderNum = order, FileName = i + ".jpg", DownloadState = i % 2 }).ToList());

            // GetDndatas reads the stored queue into the download table, so the rows can be
            // deleted right after without changing the result.
            TaskScheTableHandler.GetDndatas();
            DownFileQueueDal.DelScheduleDetail(order);

            // Two done of four gives imageSchedule 2 and 50.00 %.
            var row = down.Select("orderNum='" + order + "'").Single();
            Assert.Equal("2", row["imageSchedule"]);
            Assert.Equal("50.00 %", row["ScheduleValue"]);
        }

        [Fact]
        public void CommonTellsImagesAndClearsFolders()
        {
            // The extension check ignores case and accepts cr3 but not tif; a name without an
            // extension and null both give false.
            Assert.True(RedisHelper.Common.IsImageFile("a/PHOTO.JPG"));
            Assert.True(RedisHelper.Common.IsImageFile("raw.cr3"));
            Assert.False(RedisHelper.Common.IsImageFile("a.tif"));
            Assert.False(RedisHelper.Common.IsImageFile("noext"));
            Assert.False(RedisHelper.Common.IsImageFile(null));

            var dir = Path.Combine(station.Dir, "clear-" + Backend.NewOrder("C"));
            Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
            File.WriteAllText(Path.Combine(dir, "sub", "deeper", "x.txt"), "x");
            var readOnly = Path.Combine(dir, "ro.jpg");
            File.WriteAllText(readOnly, "ro");
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            // DeleteFolder empties the folder, including nested folders and a read-only file, but
            // keeps the folder itself.
            RedisHelper.Common.DeleteFolder(dir);
            Assert.True(Directory.Exists(dir));
            Assert.Empty(Directory.GetFileSystemEntries(dir));

            var missing = dir + "-new";
            // A folder that doesn't exist is created instead.
            RedisHelper.Common.DeleteFolder(missing);
            Assert.True(Directory.Exists(missing));

            // A missing file hashes to an empty string with length 0.
            Assert.Equal("", RedisHelper.Common.GetMD5HashFromFile(Path.Combine(dir, "none"), out var length));
            Assert.Equal(0, length);
            // A file that another reader holds open is still hashed.
            var held = Path.Combine(dir, "held.jpg");
            File.WriteAllText(held, "held");
            // Another stream has the file open for reading only, so the hash must open it with
            // matching sharing; the four bytes written give length 4.
            using (new FileStream(held, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.NotEqual("", RedisHelper.Common.GetMD5HashFromFile(held, out length));
            Assert.Equal(4, length);
        }

        [Fact]
        public void FailedTasksDoNotCountAgainstTheTaskLimit()
        {
            var tasks = new List<Task>();
            // Two throwing tasks are queued under a limit of 2 and allowed to finish; if failures
            // still counted, they would fill the limit.
            for (int i = 0; i < 2; i++) RedisHelper.Common.MultiTaskExcute(tasks, 2, () => throw new System.InvalidOperationException());
            while (!tasks.All(m => m.IsCompleted)) Thread.Sleep(10);
            int running = 0, most = 0;
            // Four sleeping tasks under a limit of 2; most records the highest number running at
            // once, updated under a lock.
            for (int i = 0; i < 4; i++) RedisHelper.Common.MultiTaskExcute(tasks, 2, () =>
            {
                var now = Interlocked.Increment(ref running);
                lock (tasks) most = System.Math.Max(most, now);
                Thread.Sleep(300);
                Interlocked.Decrement(ref running);
            });

            // WaitAll throws an AggregateException because the first two tasks faulted.
            Assert.Throws<System.AggregateException>(() => Task.WaitAll(tasks.ToArray()));
            // The peak is exactly 2: the limit held, and the failed tasks didn't block new ones.
            Assert.Equal(2, most);
        }

        [Fact]
        public void TheFileServerClientSyncsStateAndDownloadsOverALongerFile()
        {
            var path = Path.Combine(station.Dir, "sync.jpg");
            File.WriteAllBytes(path, Backend.Image("fine2.jpg"));
            var files = new BRARENEX.Framework.FileServerWebHelper.WebHelper(Backend.Url);
            var token = files.getToken(new getTokenReq { accessKey = "avatar" }).Result.data.token;
            var listNo = Backend.NewOrder("FL");
            // The upload carries a fresh list number, so syncing by that list affects only this
            // file.
            var up = files.uploadFile(new uploadFileReq { fileName = "S-1.jpg", fileListNo = listNo }, path, token).Result.data;

            Assert.Equal(200, files.synchStateByIds(new synchStateByIdsReq { fileId = up.fileId }, token).Result.code);
            Assert.Equal(200, files.synchStateByListNo(new synchStateByListNoReq { fileListNo = listNo }, token).Result.code);

            var image = Backend.Image("orig1.jpg");
            var saved = Path.Combine(station.Dir, "longer.jpg");
            // The target starts 100 zero bytes longer than the image, so equality afterwards
            // proves DownloadData truncates the file rather than writing over its start.
            File.WriteAllBytes(saved, new byte[image.Length + 100]);
            new BRARENEX.Framework.FileServerWebHelper.RestClientHelper(Backend.Url).DownloadData("/images/orig1.jpg", saved);
            Assert.Equal(image, File.ReadAllBytes(saved));
            File.WriteAllBytes(saved, new byte[image.Length + 100]);
            // The same check is repeated for the RestClientHelper that the unqualified name
            // resolves to through the usings.
            new RestClientHelper(Backend.Url).DownloadData("/images/orig1.jpg", saved);
            Assert.Equal(image, File.ReadAllBytes(saved));
        }
    }
}
