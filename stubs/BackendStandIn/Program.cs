// Stand-in for the servers PCNetStation talks to over HTTP, which can't be had here: the studio
// back end (api/OfficeManagmentApi/*, /api/FileServerCenterApi/*, /api/CorrectTask/*,
// /api/HPWebApi/*), the file server (every route of ApiRoutePath), the image URLs the download
// jobs fetch, and the log events of the Exceptionless replacement. Everything is kept in memory,
// seeded from seed/seed.json (or POST /seed/orders with the same order shape); files are stored
// under the folder given by --store (default: a temp folder) and served back at /files/{id}/{name}.
// Usage: dotnet BackendStandIn.dll --urls http://127.0.0.1:5080 [--seed seed/seed.json]
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

// Answers the back-end, file-server, image and log-event routes from memory. Orders, stored files,
// file lists, tokens and events sit in concurrent collections and vanish when the process stops.
// Orders come from the seed JSON at startup, if that file exists, and from POST /seed/orders; a
// later order replaces one with the same order_num. Store writes each upload or copy under the
// store folder, named by an id from the one counter that also numbers file lists. Order routes
// change an order under a lock on it, and /sign/file routes need a token issued less than two
// hours ago.
var app = WebApplication.CreateBuilder(args).Build();
var json = new JsonSerializerOptions { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All) };
var seedFile = app.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed", "seed.json");
var imageDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedFile))!, "images");
var store = Path.GetFullPath(app.Configuration["store"] ?? Path.Combine(Path.GetTempPath(), "backend-standin-" + Environment.ProcessId));
Directory.CreateDirectory(store);

var orders = new ConcurrentDictionary<string, Order>();
var files = new ConcurrentDictionary<long, StoredFile>();
var fileLists = new ConcurrentDictionary<string, List<long>>();
var tokens = new ConcurrentDictionary<string, DateTime>();
var events = new ConcurrentQueue<JsonNode>();
long nextId = 100000;

void Seed(JsonNode node)
{
    foreach (var o in node["orders"]!.AsArray())
    {
        var order = new Order
        {
            order_num = S(o, "order_num")!,
            origin_order_num = S(o, "origin_order_num"),
            customer_name = S(o, "customer_name"),
            procedure_value = S(o, "procedure_value"),
            order_state = S(o, "order_state"),
            images = Images(o, "images"),
            rough_images = Images(o, "rough_images"),
            fine_images = Images(o, "fine_images")
        };
        orders[order.order_num] = order;
    }
}
if (File.Exists(seedFile)) Seed(JsonNode.Parse(File.ReadAllText(seedFile))!);

// ---------- helpers ----------
static string? S(JsonNode? n, string key) => n?[key] switch { null => null, JsonValue v => v.ToString(), var x => x.ToJsonString() };
static List<SeedImage> Images(JsonNode o, string key) =>
    o[key]?.AsArray().Select(m => new SeedImage(long.Parse(S(m, "file_id")!), S(m, "file_name")!, S(m, "original_file_name"), S(m, "origin_order_lineno"), S(m, "file")!)).ToList() ?? new();
async Task<JsonNode> Body(HttpRequest r) => (await JsonNode.ParseAsync(r.Body)) ?? new JsonObject();
IResult Api(object? data, int code = 0, string msg = "OK") => Results.Json(new { code, msg, data }, json);
IResult Fs(object? data) => Results.Json(new { code = 200, msg = "OK", data, timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds(), traceId = Guid.NewGuid().ToString("N"), success = true }, json);
IResult FsFail(int code, string msg) => Results.Json(new { code, msg, data = (object?)null, success = false }, json);
string Host(HttpRequest r) => $"{r.Scheme}://{r.Host}";
string NewToken() { var t = Guid.NewGuid().ToString("N"); tokens[t] = DateTime.Now.AddHours(2); return t; }
bool ValidToken(string? t) => t != null && tokens.TryGetValue(t, out var end) && end > DateTime.Now;
long NewId() => Interlocked.Increment(ref nextId);
Order? Find(string? num) => num == null ? null : orders.TryGetValue(num, out var o) ? o : orders.Values.FirstOrDefault(m => m.origin_order_num == num);
object ImageInfo(HttpRequest r, SeedImage m) => new { m.file_id, m.file_name, m.original_file_name, m.origin_order_lineno, file_path = $"{Host(r)}/images/{m.file}", file_ext = Path.GetExtension(m.file).TrimStart('.') };

StoredFile Store(HttpRequest r, byte[] bytes, string fileName, JsonNode? f, long? mainFileId = null)
{
    var id = NewId();
    var path = Path.Combine(store, id.ToString());
    File.WriteAllBytes(path, bytes);
    var (w, h, format) = ImageHeader.Read(bytes);
    var file = new StoredFile
    {
        fileId = id, fileName = fileName, path = path, size = bytes.Length, width = w, height = h, format = format,
        md5 = Convert.ToHexStringLower(MD5.HashData(bytes)), url = $"{Host(r)}/files/{id}/{Uri.EscapeDataString(fileName)}",
        type = int.TryParse(S(f, "type"), out var t) ? t : 0, state = int.TryParse(S(f, "state"), out var st) ? st : 0,
        creater = S(f, "creater"), mainFileId = mainFileId, createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
    };
    files[id] = file;
    var listNo = S(f, "fileListNo");
    if (!string.IsNullOrEmpty(listNo)) Link(listNo, id);
    return file;
}
void Link(string listNo, long id) { var list = fileLists.GetOrAdd(listNo, _ => new List<long>()); lock (list) if (!list.Contains(id)) list.Add(id); }
List<long> ListOf(string? listNo) => listNo != null && fileLists.TryGetValue(listNo, out var l) ? l.ToList() : new();
StoredFile? Thumb(StoredFile f) => files.Values.FirstOrDefault(m => m.mainFileId == f.fileId && m.isThumb);
object ListNos(StoredFile f) => fileLists.Where(m => m.Value.Contains(f.fileId)).Select(m => new { id = f.fileId, fileListNo = m.Key, fileId = f.fileId, type = f.type, bizNo = m.Key, createTime = f.createTime, position = m.Value.IndexOf(f.fileId) }).ToList();
object Son(StoredFile f) => new
{
    f.fileId, f.fileName, f.type, oriType = f.format, thumbnSize = f.isThumb ? "1" : null, f.state, fileExtension = Path.GetExtension(f.fileName).TrimStart('.'),
    f.size, ossSize = f.size, f.width, f.height, f.md5, createAppId = "standin", f.createTime, f.creater, bucket = "standin", ossKey = f.fileId.ToString(),
    uploadType = 2, step = 0, f.url, fileListNos = ListNos(f), mainFileId = f.mainFileId ?? 0
};
object Record(StoredFile f)
{
    var thumb = Thumb(f);
    return new
    {
        f.fileId, f.fileName, oriUrl = f.url, oriFileName = f.fileName, oriFileExtension = Path.GetExtension(f.fileName).TrimStart('.'), f.type, oriType = f.format,
        thumbnSize = thumb != null ? 1 : (int?)null, f.state, fileExtension = Path.GetExtension(f.fileName).TrimStart('.'), f.size, ossSize = f.size, f.width, f.height, f.md5,
        createAppId = "standin", f.createTime, f.creater, bucket = "standin", ossKey = f.fileId.ToString(), uploadType = 2, step = 0, f.url, ext = (string?)null,
        fileListNos = ListNos(f), mainFileId = f.mainFileId ?? 0, pres = new object[0], refs = new object[0], thumbs = thumb != null ? new[] { Son(thumb) } : new object[0],
        shifts = new object[0], shis = new object[0], action = 0, label = "0"
    };
}
StoredFile? FileOf(JsonNode b) => long.TryParse(S(b, "fileId"), out var id) && files.TryGetValue(id, out var f) ? f : null;
IResult WithOrder(JsonNode b, Func<Order, object?> act)
{
    var order = Find(S(b, "order_num"));
    if (order == null) return Api(null, 1, "订单不存在");
    lock (order) return Api(act(order));
}

// ---------- seeded images, stored files, log events, seeding ----------
app.MapGet("/images/{name}", (string name) =>
{
    var path = Path.Combine(imageDir, Path.GetFileName(name));
    return File.Exists(path) ? Results.File(path, "image/" + Path.GetExtension(name).TrimStart('.')) : Results.NotFound();
});
app.MapGet("/files/{id:long}/{name}", (long id, string name) => files.TryGetValue(id, out var f) ? Results.File(f.path, "application/octet-stream") : Results.NotFound());
app.MapPost("/api/v2/events", async (HttpRequest r) =>
{
    // Any non-empty bearer value passes here, while the Exceptionless server refuses an API key
    // that belongs to none of its projects.
    if (!(r.Headers.Authorization.ToString().StartsWith("Bearer ") && r.Headers.Authorization.ToString().Length > 7)) return Results.Unauthorized();
    foreach (var e in (await Body(r)).AsArray()) events.Enqueue(e!.DeepClone());
    return Results.Accepted();
});
// This returns every queued event with no authorization and no paging, unlike the Exceptionless
// API, which requires authorization for reads and pages its results.
app.MapGet("/api/v2/events", () => Results.Json(events.ToArray(), json));
app.MapPost("/seed/orders", async (HttpRequest r) => { Seed(await Body(r)); return Results.Ok(); });
app.MapGet("/state/orders/{num}", (string num) => Find(num) is Order o ? Results.Json(o, json) : Results.NotFound());

// ---------- back end: api/OfficeManagmentApi ----------
var office = app.MapGroup("/api/OfficeManagmentApi");
office.MapPost("/UpdateDownloadState", async (HttpRequest r) =>
{
    var b = await Body(r);
    return WithOrder(b, o =>
    {
        o.is_download = S(b, "is_download");
        o.client_proc_sync = S(b, "client_proc_sync");
        if (!string.IsNullOrEmpty(S(b, "procedure_value"))) o.procedure_value = S(b, "procedure_value");
        o.history.Add($"UpdateDownloadState {b.ToJsonString()}");
        return "OK";
    });
});
office.MapPost("/UpdateOrderState", async (HttpRequest r) =>
{
    var b = await Body(r);
    return WithOrder(b, o => { o.order_state = S(b, "order_state"); o.history.Add($"UpdateOrderState {S(b, "order_state")}"); return "OK"; });
});
office.MapPost("/UpdateActualScheduleCount", async (HttpRequest r) =>
{
    var b = await Body(r);
    return WithOrder(b, o => { o.actual_counts[S(b, "procedure_value") ?? ""] = int.Parse(S(b, "actual_schedule_count") ?? "0"); return "OK"; });
});
office.MapPost("/UpdateProcTotalCount", async (HttpRequest r) =>
{
    var b = await Body(r);
    return WithOrder(b, o => { o.total_counts[S(b, "procedure_value") ?? ""] = int.Parse(S(b, "actual_schedule_count") ?? "0"); return "OK"; });
});
office.MapPost("/GetCorrectRealstate", async (HttpRequest r) =>
{
    var b = await Body(r);
    return WithOrder(b, o => new { o.order_num, o.origin_order_num, branch_id = 0, store_id = 0, o.order_state, o.procedure_value, is_download = int.TryParse(o.is_download, out var d) ? d : 0, client_proc_sync = int.TryParse(o.client_proc_sync, out var c) ? c : 0, user_login = "", workoffice_id = 0 });
});
office.MapPost("/GetImGalsavanImgCount", async (HttpRequest r) =>
{
    var b = await Body(r);
    var except = (S(b, "exceptFilenames") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
    return WithOrder(b, o => o.rough_images.Count(m => !except.Contains(m.file_name)));
});
office.MapPost("/GetGalsavanPhotos", async (HttpRequest r) =>
{
    var b = await Body(r);
    var result = new List<object>();
    foreach (var p in JsonNode.Parse(S(b, "galsavanPhotosParam") ?? "[]")!.AsArray())
    {
        var order = Find(S(p, "order_num"));
        if (order == null) return Api(null, 1, "订单不存在");
        var has = (S(p, "has_ids") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        result.Add(new { order_num = S(p, "order_num"), originImages = order.rough_images.Where(m => !has.Contains(m.file_name)).Select(m => ImageInfo(r, m)).ToList() });
    }
    return Api(result);
});
office.MapPost("/GetFinePhotos", async (HttpRequest r) =>
{
    var b = await Body(r);
    return WithOrder(b, o =>
    {
        // A registered fine image stands in place of the seeded one of its name, the latest of a
        // name in place of the earlier ones.
        var registered = o.registered_fine.GroupBy(m => Path.GetFileNameWithoutExtension(m.FileName) ?? "").ToDictionary(g => g.Key, g => g.Last());
        return new
        {
            o.order_num, origin_order_no = o.origin_order_num, o.customer_name,
            originImages = o.fine_images.Where(m => !registered.ContainsKey(m.file_name)).Select(m => ImageInfo(r, m)).Concat(registered.Values.Select(m => (object)new
            {
                file_id = m.FileId, file_name = Path.GetFileNameWithoutExtension(m.FileName), original_file_name = m.OriginalFileName, file_path = m.FileURL, file_ext = Path.GetExtension(m.FileName).TrimStart('.')
            })).ToList()
        };
    });
});
office.MapPost("/UploadImageZD", async (HttpRequest r) =>
{
    var form = await r.ReadFormAsync();
    var order = Find(form["OrderNum"]);
    if (order == null) return Api(null, 1, "订单不存在");
    if (form.Files.Count == 0) return Api(null, 1, "没有文件");
    var upload = form.Files[0];
    using var ms = new MemoryStream();
    await upload.CopyToAsync(ms);
    var fields = new JsonObject { ["fileListNo"] = form["file_list_no"].ToString(), ["creater"] = "PCNet" };
    var stored = Store(r, ms.ToArray(), form["new_name"].ToString() is { Length: > 0 } n ? n : upload.FileName, fields);
    lock (order) order.converted.Add(new { stored.fileId, stored.fileName, file_id = form["file_id"].ToString(), task_id = form["task_id"].ToString(), ref_ori_file_id = form["ref_ori_file_id"].ToString() });
    return Api(new { FileName = stored.fileName, OriginFileName = upload.FileName, Error = 0, Message = "OK", fileId = stored.fileId.ToString(), filePath = stored.url, originFileLength = stored.size.ToString() });
});

// ---------- back end: file-server center, fine images, job details ----------
app.MapGet("/api/FileServerCenterApi/GetToken", () => Api(NewToken()));
app.MapPost("/api/FileServerCenterApi/CreateFileList", async (HttpRequest r) =>
{
    var b = await Body(r);
    if (!ValidToken(S(b, "token"))) return Api(null, 1, "token无效");
    var listNo = "FL" + NewId();
    fileLists[listNo] = new List<long>();
    return Api(new { fileListNo = listNo, createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
});
app.MapPost("/api/CorrectTask/UploadFineImageInfo", async (HttpRequest r) =>
{
    var b = await Body(r);
    var order = Find(S(b, "BusinessOrderNo"));
    if (order == null) return Api(false, 1, "订单不存在");
    var infos = b["ImageInfos"]!.Deserialize<List<FineImage>>(json)!;
    lock (order) order.registered_fine.AddRange(infos);
    return Api(true);
});
app.MapPost("/api/HPWebApi/PostUpdateJobDtlStatus", async (HttpRequest r) =>
{
    var b = await Body(r);
    var status = int.Parse(S(b, "OrderProcedureValue") ?? "0");
    if (Find(S(b, "OriginOrderNum")) is Order o) lock (o) o.job_detail_status = status;
    return Api(true);
});

// ---------- file server ----------
app.MapPost("/anon/file/auth/getToken", async (HttpRequest r) =>
{
    var b = await Body(r);
    if (string.IsNullOrEmpty(S(b, "accessKey"))) return FsFail(400, "accessKey必填");
    var t = NewToken();
    return Fs(new { token = t, createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), endTime = tokens[t].ToString("yyyy-MM-dd HH:mm:ss") });
});
var sign = app.MapGroup("/sign/file");
sign.AddEndpointFilter(async (ctx, next) => ValidToken(ctx.HttpContext.Request.Headers["token"]) ? await next(ctx) : FsFail(401, "token无效"));
sign.MapPost("/upload/uploadFile", async (HttpRequest r) =>
{
    var form = await r.ReadFormAsync();
    var upload = form.Files["file"];
    if (upload == null) return FsFail(400, "没有文件");
    using var ms = new MemoryStream();
    await upload.CopyToAsync(ms);
    var fields = new JsonObject();
    foreach (var kv in form) fields[kv.Key] = kv.Value.ToString();
    var name = form["fileName"].ToString() is { Length: > 0 } n ? n : upload.FileName;
    var main = Store(r, ms.ToArray(), name, fields, long.TryParse(form["mainFileId"], out var mid) ? mid : null);
    if (form["thumbnail"] == "1")
    {
        var thumb = Store(r, ms.ToArray(), "thumb_" + name, null, main.fileId);
        thumb.isThumb = true;
    }
    return Fs(Record(main));
});
sign.MapPost("/upload/checkFile", async (HttpRequest r) =>
{
    var b = await Body(r);
    var f = files.Values.FirstOrDefault(m => m.md5 == S(b, "md5") && m.size.ToString() == S(b, "size"));
    return Fs(new { resultCode = f != null ? 0 : 1, fileId = f?.fileId ?? 0, url = f?.url, chunkList = new object[0] });
});
sign.MapPost("/upload/copyFileById", async (HttpRequest r) =>
{
    var b = await Body(r);
    var f = FileOf(b);
    return f == null ? FsFail(404, "文件不存在") : Fs(Record(Store(r, File.ReadAllBytes(f.path), S(b, "fileName") ?? f.fileName, b)));
});
sign.MapPost("/upload/copyFileByMd5", async (HttpRequest r) =>
{
    var b = await Body(r);
    var f = files.Values.FirstOrDefault(m => m.md5 == S(b, "md5") && m.size.ToString() == S(b, "size"));
    return f == null ? FsFail(404, "文件不存在") : Fs(Record(Store(r, File.ReadAllBytes(f.path), S(b, "fileName") ?? f.fileName, b)));
});
sign.MapPost("/fileRel/createFileList", async (HttpRequest r) =>
{
    var b = await Body(r);
    var listNo = "FL" + NewId();
    fileLists[listNo] = new List<long>();
    foreach (var id in b["fileIdList"]?.AsArray() ?? new JsonArray()) Link(listNo, long.Parse(id!.ToString()));
    return Fs(new { fileListNo = listNo, createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
});
sign.MapPost("/fileRel/incorporateFileList", async (HttpRequest r) =>
{
    var b = await Body(r);
    var listNo = S(b, "fileListNo");
    if (listNo == null || !fileLists.TryGetValue(listNo, out var list)) return Fs(new { resultCode = 1, msg = "文件单号不存在" });
    if (S(b, "relType") == "1") lock (list) list.Clear();
    foreach (var id in b["fileIdList"]?.AsArray() ?? new JsonArray()) Link(listNo, long.Parse(id!.ToString()));
    return Fs(new { resultCode = 0, msg = "OK" });
});
sign.MapPost("/listFile/getFileById", async (HttpRequest r) => FileOf(await Body(r)) is StoredFile f ? Fs(Record(f)) : FsFail(404, "文件不存在"));
sign.MapPost("/listFile/getFileByIdS", async (HttpRequest r) =>
    Fs((await Body(r)).AsArray().Select(m => long.Parse(m!.ToString())).Where(files.ContainsKey).Select(m => Record(files[m])).ToList()));
sign.MapPost("/listFile/getFileExifById", async (HttpRequest r) => FileOf(await Body(r)) is StoredFile f
    ? Fs(new { exif = new { ImageWidth = new { value = f.width.ToString() }, ImageHeight = new { value = f.height.ToString() }, FileSize = new { value = f.size.ToString() }, Format = new { value = f.format } } })
    : FsFail(404, "文件不存在"));
sign.MapPost("/listFile/getThumbnailById", async (HttpRequest r) => FileOf(await Body(r)) is StoredFile f
    ? Fs(files.Values.Where(m => m.mainFileId == f.fileId && m.isThumb).Select(m => Son(m)).ToList())
    : FsFail(404, "文件不存在"));
sign.MapPost("/listFile/getFileByListNo", async (HttpRequest r) =>
{
    var b = await Body(r);
    var all = ListOf(S(b, "fileListNo")).Select(m => files[m]).Where(m => OfType(m, S(b, "type"))).ToList();
    int pageNo = int.TryParse(S(b, "pageNo"), out var pn) && pn > 0 ? pn : 1, pageSize = int.TryParse(S(b, "pageSize"), out var ps) && ps > 0 ? ps : 1000;
    return Fs(new { totalCount = all.Count, pageSize, totalPage = (all.Count + pageSize - 1) / pageSize, currPage = pageNo, list = all.Skip((pageNo - 1) * pageSize).Take(pageSize).Select(Record).ToList() });
});
sign.MapPost("/listFile/getFileByKey", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Fs(files.Values.Where(m => m.fileId.ToString() == S(b, "ossKey")).Select(Record).ToList());
});
// Type 5 is all types, as is a type left out (0).
bool OfType(StoredFile f, string? type) => type is null or "0" or "5" || f.type.ToString() == type;
List<object> SetState(IEnumerable<StoredFile> list, string? state) { var l = list.ToList(); foreach (var f in l) if (int.TryParse(state, out var s)) f.state = s; return l.Select(Son).ToList(); }
sign.MapPost("/dealFile/updateStateByIds", async (HttpRequest r) =>
    Fs((await Body(r)).AsArray().SelectMany(m => SetState(FileOf(m!) is StoredFile f ? new[] { f } : new StoredFile[0], S(m, "state"))).ToList()));
sign.MapPost("/dealFile/updateStateByListNo", async (HttpRequest r) =>
{
    var b = await Body(r);
    return Fs(SetState(ListOf(S(b, "fileListNo")).Select(m => files[m]).Where(m => OfType(m, S(b, "type"))), S(b, "state")));
});
sign.MapPost("/dealFile/synchStateByIds", async (HttpRequest r) => FileOf(await Body(r)) is StoredFile f ? Fs(new[] { Son(f) }) : FsFail(404, "文件不存在"));
sign.MapPost("/dealFile/synchStateByListNo", async (HttpRequest r) => Fs(ListOf(S(await Body(r), "fileListNo")).Select(m => Son(files[m])).ToList()));

app.Run();

record SeedImage(long file_id, string file_name, string? original_file_name, string? origin_order_lineno, string file);

class Order
{
    public string order_num { get; set; } = "";
    public string? origin_order_num { get; set; }
    public string? customer_name { get; set; }
    public string? procedure_value { get; set; }
    public string? order_state { get; set; }
    public string? is_download { get; set; }
    public string? client_proc_sync { get; set; }
    public int? job_detail_status { get; set; }
    public Dictionary<string, int> actual_counts { get; } = new();
    public Dictionary<string, int> total_counts { get; } = new();
    public List<SeedImage> images { get; set; } = new();
    public List<SeedImage> rough_images { get; set; } = new();
    public List<SeedImage> fine_images { get; set; } = new();
    public List<object> converted { get; } = new();
    public List<FineImage> registered_fine { get; } = new();
    public List<string> history { get; } = new();
}

class FineImage
{
    public long FileId { get; set; }
    public long? OriginFileId { get; set; }
    public string? FileName { get; set; }
    public int FileSize { get; set; }
    public string? FileMD5 { get; set; }
    public string? FileURL { get; set; }
    public string? OriginalFileName { get; set; }
    public string? FileListNo { get; set; }
    public JsonElement ThumbInfos { get; set; }
}

class StoredFile
{
    public long fileId; public string fileName = ""; public string path = ""; public int size; public int width; public int height;
    public string format = ""; public string md5 = ""; public string url = ""; public int type; public int state; public string? creater;
    public long? mainFileId; public string createTime = ""; public bool isThumb;
}

/// <summary>
/// Width, height and format from the header of a PNG, GIF, BMP or JPEG file; 0 x 0 otherwise.
/// </summary>
static class ImageHeader
{
    public static (int, int, string) Read(byte[] b)
    {
        if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P') return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23], "png");
        if (b.Length > 10 && b[0] == 'G' && b[1] == 'I') return (b[6] | (b[7] << 8), b[8] | (b[9] << 8), "gif");
        if (b.Length > 26 && b[0] == 'B' && b[1] == 'M') return (BitConverter.ToInt32(b, 18), Math.Abs(BitConverter.ToInt32(b, 22)), "bmp");
        if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
        {
            int i = 2;
            while (i + 9 < b.Length && b[i] == 0xFF)
            {
                int marker = b[i + 1], len = (b[i + 2] << 8) | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6], "jpeg");
                i += 2 + len;
            }
            return (0, 0, "jpeg");
        }
        return (0, 0, "");
    }
}
