/*
 * Talks to a live Redis server through RedisServer and a live FTP server through FtpClientHelper.
 * Each test uses a key, channel or folder built from a new GUID so runs can't collide. The Redis
 * tests cover key prefixing, list and hash reads and their defaults, JSON detection, and publish
 * and subscribe; async members are waited on synchronously with GetAwaiter().GetResult(). The FTP
 * test uploads a folder tree, checks it remotely, downloads it back whole and file by file,
 * including eight parallel downloads, and shows that an unreachable host surfaces as a
 * SocketException.
 */
using RedisHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PCNetStation.Tests
{
    /// <summary>
    /// RedisServer against the Redis host, FtpClientHelper against the FTP host (hosts/start.sh).
    /// </summary>
    public class RedisHelperTests
    {
        /// <summary>
        /// test: followed by 32 hex digits, new on each call.
        /// </summary>
        private static string NewKey() => "test:" + Guid.NewGuid().ToString("N");

        [Fact]
        public void AnInstancePrefixWinsOverTheSharedOne()
        {
            var key = NewKey();
            var plain = new RedisServer();
            var prefixed = new RedisServer();
            // Only this instance gets the prefix. Its StringSet stores the value under pre:key, so
            // plain, which has no prefix, sees pre:key exist but not the bare key. Reading through
            // prefixed adds the prefix again and finds v.
            prefixed.SetSysCustomKey("pre:");

            prefixed.StringSet(key, "v").GetAwaiter().GetResult();

            Assert.True(plain.KeyExists("pre:" + key));
            Assert.False(plain.KeyExists(key));
            Assert.Equal("v", prefixed.StringGet<string>(key).GetAwaiter().GetResult());
            // GetDBAllKeys takes a pattern; given the full prefixed key as the pattern, it lists
            // that key.
            Assert.Contains("pre:" + key, plain.GetDBAllKeys("pre:" + key).GetAwaiter().GetResult());
        }

        [Fact]
        public void ListRangeReadsCountItemsAndZeroReadsAll()
        {
            var key = NewKey();
            var redis = new RedisServer();
            redis.ListRightPush(key, new List<int> { 1, 2, 3, 4 }).GetAwaiter().GetResult();

            // A count of 2 returns the first two items in push order; a count of 0 returns the
            // whole list, 1 to 4.
            Assert.Equal(new[] { 1, 2 }, redis.ListRange<int>(key, 2));
            Assert.Equal(new[] { 1, 2, 3, 4 }, redis.ListRange<int>(key, 0));
        }

        [Fact]
        public void AMissingFieldOrAnEmptyListReadsAsDefault()
        {
            var key = NewKey();
            var redis = new RedisServer();
            redis.HashSet(key, "a", 5);

            Assert.Equal(5, redis.HashGet<int>(key, "a").GetAwaiter().GetResult());
            // A missing field reads as default(int), 0, and a missing key read as string gives
            // null.
            Assert.Equal(0, redis.HashGet<int>(key, "missing").GetAwaiter().GetResult());
            Assert.Null(redis.HashGet<string>(NewKey(), "a").GetAwaiter().GetResult());
            // Popping from a list that doesn't exist gives null for string and 0 for int, on the
            // default path and with asy set to false alike.
            Assert.Null(redis.ListLeftPop<string>(NewKey()).GetAwaiter().GetResult());
            Assert.Equal(0, redis.ListLeftPop<int>(NewKey(), asy: false).GetAwaiter().GetResult());
        }

        [Fact]
        public void JsonObjectTextIsToldFromOtherText()
        {
            var redis = new RedisServer();
            // Text holding a JSON object is accepted, while a bare word such as A1 is not.
            Assert.True(redis.IsJson("{\"OrderNum\":\"A1\",\"Count\":2}"));
            Assert.False(redis.IsJson("A1"));
        }

        [Fact]
        public void APublishedMessageReachesTheSubscriberUntilItUnsubscribes()
        {
            var channel = NewKey();
            var redis = new RedisServer();
            var received = new ManualResetEventSlim();
            string message = null;
            Action<string> handler = m => { message = m; received.Set(); };
            redis.SubscribeAsync(channel, handler).GetAwaiter().GetResult();

            // Publish returns how many subscribers received the message: 1 while the handler is
            // subscribed, and 0 once UnsubscribeAsync has removed it.
            Assert.Equal(1, redis.Publish(channel, "hello"));
            // The handler runs on another thread, so the test waits up to 5 seconds for the event
            // before reading message.
            Assert.True(received.Wait(5000));
            Assert.Equal("hello", message);

            redis.UnsubscribeAsync(channel, handler).GetAwaiter().GetResult();
            Assert.Equal(0, redis.Publish(channel, "again"));
        }

        [Fact]
        public void TheApiServerIsOnlineWhenTheConfiguredRedisHostAnswers()
        {
            // The configured Redis host is the local one, and ApiServerOnline is expected to be
            // true while it answers.
            Assert.Equal("127.0.0.1", RedisConnectionHelp.ServerIP);
            Assert.True(PCJobs.ConfigManager.ApiServerOnline);
        }

        [Fact]
        public void AFolderGoesUpAndComesBackOverFtp()
        {
            var local = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(local, "sub"));
            File.WriteAllText(Path.Combine(local, "a.txt"), "a");
            File.WriteAllText(Path.Combine(local, "sub", "b.txt"), "b");
            // The remote folder reuses the local folder's GUID name under tests/.
            var remote = "tests/" + Path.GetFileName(local);
            // The host is read from the FtpHost app setting.
            var ftp = new FtpClientHelper(System.Configuration.ConfigurationManager.AppSettings["FtpHost"]);

            ftp.UploadDirectory(local, remote);
            Assert.True(ftp.DirectoryExists(remote));
            Assert.True(ftp.FileExists(remote + "/sub/b.txt"));
            // An absent remote file reads as false rather than throwing.
            Assert.False(ftp.FileExists(remote + "/none.txt"));

            var back = local + "-back";
            ftp.DownloadDirectory(back, remote);
            // Only file names are compared, so a.txt from the top and b.txt from sub must both
            // come back; they are sorted so the comparison is stable.
            var files = Directory.GetFiles(back, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(m => m);
            Assert.Equal(new[] { "a.txt", "b.txt" }, files);
            Assert.Equal(FluentFTP.FtpStatus.Success, ftp.DownloadFile(back + "/single.txt", remote + "/a.txt"));
            Assert.Equal("a", File.ReadAllText(back + "/single.txt"));

            // Transfers on several threads at once each keep their own connection.
            System.Threading.Tasks.Parallel.For(0, 8, i => Assert.Equal(FluentFTP.FtpStatus.Success, ftp.DownloadFile(back + "/p" + i + ".txt", remote + "/sub/b.txt")));
            Assert.All(Enumerable.Range(0, 8), i => Assert.Equal("b", File.ReadAllText(back + "/p" + i + ".txt")));

            // A host that can't be reached is reported as such.
            var down = new FtpClientHelper("127.0.0.1:1");
            // Nothing listens on port 1 of localhost, so the connect fails and FileExists throws a
            // SocketException instead of returning false.
            Assert.IsType<System.Net.Sockets.SocketException>(Record.Exception(() => down.FileExists(remote + "/a.txt")));
        }
    }
}
