/*
 * Drives the program's WinForms windows inside the test process: the account dialog, the
 * single-instance check in Program.Main, and the tray menu with the windows it opens. Ui polls
 * Application.OpenForms on a background thread and passes each form that has a handle to a
 * test-supplied handler, which answers message boxes or inspects a window. Ui.Run runs the window
 * code on an STA thread and rethrows its failure on the test thread. Private controls and handlers
 * are reached by reflection. The tests share the LoginInfo file beside the test binaries and
 * ConfigManager's static settings, so they do not run in parallel.
 */
using PCJobs;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PCNetStation.UiTests
{
    /// <summary>
    /// Runs window code on a thread of its own, and answers the dialogs it opens the way a user
    /// would: each open form that handle accepts is taken care of by it.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        /// <summary>
        /// Written by Dispose on the test thread and read by the polling thread; volatile keeps the
        /// loop from missing the change.
        /// </summary>
        private volatile bool stopped;
        /// <summary>
        /// The "title: text" of each message box answered, in the order they were answered, for
        /// tests to check after Run returns.
        /// </summary>
        public readonly ConcurrentQueue<string> Seen = new ConcurrentQueue<string>();

        /// <summary>
        /// handle returns true when it has dealt with a form. Such forms are remembered so none is
        /// handled twice, while forms it declines are offered again on every pass.
        /// </summary>
        public Ui(Func<Form, Ui, bool> handle)
        {
            var handled = new ConcurrentDictionary<Form, bool>();
            // A background thread, so a Ui that is never disposed does not keep the test process
            // alive.
            new Thread(() =>
            {
                while (!stopped)
                {
                    Thread.Sleep(100);
                    // Copied to a list first, because forms open and close on the window thread
                    // while this loop enumerates them.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        if (form.IsHandleCreated && !handled.ContainsKey(form) && handle(form, this)) handled[form] = true;
                }
            }) { IsBackground = true }.Start();
        }

        public static void Run(Action action)
        {
            Exception error = null;
            // The exception is captured rather than left unhandled, since an unhandled exception
            // on a thread would end the whole test process.
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits at most 120 seconds; if the window code is still running, the assertion fails.
            Assert.True(thread.Join(120000));
            if (error != null) throw new Exception("window code failed", error);
        }

        /// <summary>
        /// A message box: records "title: text" and presses the button given.
        /// </summary>
        public bool Answer(Form form, DialogResult button)
        {
            // Only message boxes are answered. They are recognised by type name, and their text is
            // read from the private msgbox_text field.
            if (form.GetType().Name != "MessageBoxForm") return false;
            Seen.Enqueue(form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
            // Setting DialogResult must happen on the form's own thread. Doing so ends its modal
            // loop with that button as the result.
            form.BeginInvoke((Action)(() => form.DialogResult = button));
            return true;
        }

        /// <summary>
        /// A misspelt field name fails with a NullReferenceException, because GetField returns
        /// null, and a wrong T fails with an InvalidCastException.
        /// </summary>
        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Takes the tray icon away as frmBody does when the program's message loop ends; Mono
        /// leaves it to a finalizer that hangs at the end of the test run.
        /// </summary>
        public static void EndTray(frmBody body) => Field<NotifyIcon>(body, "ni").Visible = false;

        /// <summary>
        /// Only stops the polling; forms that are still open are left as they are.
        /// </summary>
        public void Dispose() => stopped = true;
    }

    public class WindowTests
    {
        /// <summary>
        /// The program reads and writes its "work folder|login" pair here, as the assertion after
        /// the dialog test shows.
        /// </summary>
        private static readonly string LoginInfo = AppDomain.CurrentDomain.BaseDirectory + "LoginInfo";

        private static string NewDir()
        {
            // A fresh temporary folder for each test, so work folders never collide.
            var dir = Path.Combine(Path.GetTempPath(), "ui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void TheAccountDialogNeedsBothFieldsThenSavesLoginInfoAndStarts()
        {
            // Removed first, so the test can prove the dialog writes it only once both fields are
            // filled.
            File.Delete(LoginInfo);
            var dir = NewDir();
            var login = "ui" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var ui = new Ui((form, u) => u.Answer(form, DialogResult.OK)))
            {
                // Only the login is filled in at first. The click must leave LoginInfo unwritten
                // and the dialog open, and the box it raises is checked after Run returns.
                Ui.Run(() =>
                {
                    var dialog = new LoginInputText();
                    dialog.Show();
                    Ui.Field<TextBox>(dialog, "textBox2").Text = login;
                    Ui.Field<Button>(dialog, "button1").PerformClick();
                    Assert.False(File.Exists(LoginInfo));
                    Assert.True(dialog.Visible);

                    Ui.Field<TextBox>(dialog, "textBox1").Text = dir;
                    Ui.Field<Button>(dialog, "button1").PerformClick();

                    // The tray body it starts is never shown; a job's start still blinks its icon
                    // on this (the window) thread only, while it handles messages.
                    var body = (frmBody)((Delegate)typeof(JobFactory).GetField("OnStart", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).GetInvocationList().Last().Target;
                    var menu = Ui.Field<ContextMenuStrip>(body, "mnuBody");
                    // Raises the start handler from a thread-pool thread and waits for it, as a
                    // job would. Meanwhile this thread pumps no messages.
                    System.Threading.Tasks.Task.Run(() => typeof(frmBody).GetMethod("JobFactory_OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(body, new object[] { "下载", true, "[job 执行中]" })).Wait();
                    var changed = false;
                    // For 60 × 20 ms = 1.2 s without pumping, Tag must stay null, which shows the
                    // menu change is posted to the window thread.
                    for (int i = 0; i < 60; i++) { changed |= menu.Tag != null; Thread.Sleep(20); }
                    Assert.False(changed);
                    // Pumping messages for up to 30 × 50 ms lets the posted change land.
                    for (int i = 0; i < 30 && menu.Tag == null; i++) { Application.DoEvents(); Thread.Sleep(50); }
                    Assert.Equal("1", menu.Tag);
                    Assert.Equal("下载 [job 执行中]", menu.Items["下载"].Text);
                    typeof(frmBody).GetMethod("JobFactory_OnFinish", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(body, new object[] { "下载", true, "" });
                    Ui.EndTray(body);
                });
                // Gives the polling thread, which runs every 100 ms, time to record any late box.
                Thread.Sleep(1500);
                Assert.Equal("信息必填提示: 目录或者修片师账号必填！", ui.Seen.First());
            }
            Assert.Equal(dir + "|" + login, File.ReadAllText(LoginInfo));
            Assert.Equal(dir, ConfigManager.PCDir);
            Assert.Equal(login, ConfigManager.RetoucherID);
            // The tray body it starts listens on the new login's queue.
            var factory = new RabbitMQ.Client.ConnectionFactory { HostName = ConfigManager.RabbitmqHost, UserName = ConfigManager.RabbitmqUser, Password = ConfigManager.RabbitmqPassword, VirtualHost = "CorrectCommonVirtualhost" };
            // QueueDeclarePassive throws if the login's queue does not exist. A ConsumerCount of 1
            // means exactly one consumer is attached to it.
            using (var connection = factory.CreateConnection())
            using (var channel = connection.CreateModel())
                Assert.Equal(1u, channel.QueueDeclarePassive(PCJobs.RabbitMq.MqQueueName.connect(login)).ConsumerCount);
        }

        [Fact]
        public void ASecondStartWhileOneRunsOnlySaysSo()
        {
            // Under Mono the named mutex is shared within a process only (README), so the running
            // instance is a holder in this process.
            var log = AppDomain.CurrentDomain.BaseDirectory + "Log/" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            // Split returns one more piece than there are occurrences of the start marker. Only
            // the difference between two calls matters, so a missing log counts as 0.
            int Starts() => File.Exists(log) ? File.ReadAllText(log).Split(new[] { "管理员身份启动" }, StringSplitOptions.None).Length : 0;
            var before = Starts();
            // This thread takes the mutex first; created being true shows no other holder existed.
            using (var running = new Mutex(true, "PCNetStation", out var created))
            using (var ui = new Ui((form, u) => u.Answer(form, DialogResult.OK)))
            {
                Assert.True(created);
                // Main is private, so it is reached by reflection.
                var main = typeof(frmBody).Assembly.GetType("PCNetStation.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                var watch = Stopwatch.StartNew();
                Ui.Run(() => main.Invoke(null, new object[] { new string[0] }));

                // It only says so (a box that a quit left by an earlier window may close at once),
                // waits and returns, without starting.
                Assert.True(watch.ElapsedMilliseconds >= 4000);
                // Assert.All also passes when no box was recorded; any box that was recorded must
                // have an empty title.
                Assert.All(ui.Seen, m => Assert.Equal(": 应用程序已经在运行中...", m));
                // No new start line was logged.
                Assert.Equal(before, Starts());
                Assert.Empty(Application.OpenForms.OfType<frmBody>());
            }
        }

        [Fact]
        public void TheTrayMenuShowsTheUserAndOpensItsWindows()
        {
            var dir = NewDir();
            var login = "ui" + Guid.NewGuid().ToString("N").Substring(0, 8);
            File.WriteAllText(LoginInfo, dir + "|" + login);
            // Three download rows for this test's order, one with state 0 and two with state 1.
            // The expected 66.67 % is 2 of 3 rows, rounded to two decimals.
            PCJobs.SQLite.DownFileQueueDal.InsertScheduleDetail(new[] { 0, 1, 1 }.Select(m => new PCJobs.SQLite.tbDownFileQueue { OrderNum = "M" + login, DownloadState = m }).ToList());
            string progress = null;
            using (var ui = new Ui((form, u) =>
            {
                // Any other form is treated as a message box and answered No; if any box appears,
                // the test fails on Seen at the end.
                if (!(form is TaskScheduleForm)) return u.Answer(form, DialogResult.No);
                // The grids sit one level inside the form's top-level controls. The download table
                // is the only one with rows.
                var grids = form.Controls.Cast<Control>().SelectMany(m => m.Controls.OfType<DataGridView>()).ToList();
                var down = grids.Select(m => (System.Data.DataTable)m.DataSource).Single(m => m.Rows.Count > 0);
                progress = form.Text + " " + grids.Count + " " + string.Join(",", down.Columns.Cast<System.Data.DataColumn>().Select(m => m.ColumnName))
                    + " " + down.Select("orderNum='M" + login + "'").Single()["ScheduleValue"];
                // Closed on its own thread; returning true keeps it from being handled again.
                form.BeginInvoke((Action)form.Close);
                return true;
            }))
            {
                Ui.Run(() =>
                {
                    var body = new frmBody();
                    body.Show();
                    Assert.Equal("当前用户: " + login, Ui.Field<ToolStripMenuItem>(body, "mnuUserLogin").Text);
                    Assert.Equal("当前版本: 2023001", Ui.Field<ToolStripMenuItem>(body, "mnuVersion").Text);
                    var menu = Ui.Field<ContextMenuStrip>(body, "mnuBody");
                    Assert.Equal(new[] { "上传", "下载", "mnuUserLogin", "mnuVersion" }, menu.Items.Cast<ToolStripItem>().Take(4).Select(m => m.Name));
                    // Calls the protected OnItemClicked so the menu's click handler runs as it
                    // would for a real click, without the menu being shown.
                    void Click(string item) => typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(Ui.Field<ToolStripMenuItem>(body, item)) });

                    Click("mnuSchduleTb");
                    // The window has no message loop of its own: this thread's messages show it.
                    for (int i = 0; i < 100 && progress == null; i++) { Application.DoEvents(); Thread.Sleep(50); }
                    // One more pass processes the Close that the handler posted.
                    Application.DoEvents();
                    Assert.Equal("任务进度明细 2 id,orderNum,customName,ImageTotal,imageSchedule,ScheduleValue 66.67 %", progress);

                    Click("mnuLog");
                    // The account dialog reopens in edit mode (updateflag 1), prefilled from
                    // LoginInfo.
                    var edit = Application.OpenForms.OfType<LoginInputText>().Single(m => m.Visible);
                    Assert.Equal(1, edit.updateflag);
                    Assert.Equal(dir, Ui.Field<TextBox>(edit, "textBox1").Text);
                    Assert.Equal(login, Ui.Field<TextBox>(edit, "textBox2").Text);
                    edit.Close();
                    Ui.EndTray(body);
                });
                Thread.Sleep(1500);
                Assert.Empty(ui.Seen);
            }
        }
    }
}
