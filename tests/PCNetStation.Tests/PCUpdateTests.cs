/*
 * Runs PCUpdate.exe under mono as a child process inside a fresh temp folder, so everything it
 * copies and logs lands in that folder. Its single argument is a version folder path and a program
 * name joined by a bar. The first test builds that version folder and checks three things: its
 * files overwrite the work folder except PCUpdate.exe itself, a log file holds the expected line,
 * and the named program is started. The second test shows that with no argument no Log folder is
 * created.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PCNetStation.Tests
{
    public class PCUpdateTests
    {
        /// <summary>
        /// Resolved against the test assembly's base directory, so PCUpdate.exe must be deployed
        /// beside the tests.
        /// </summary>
        private static readonly string UpdateExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCUpdate.exe");

        private static string NewWorkFolder()
        {
            // A GUID in the folder name keeps repeated runs apart, and a copy of the updater is
            // placed inside so it runs from the work folder.
            var work = Path.Combine(Path.GetTempPath(), "pcupdate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            File.Copy(UpdateExe, Path.Combine(work, "PCUpdate.exe"));
            return work;
        }

        private static void RunUpdate(string work, params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so each one must be free of spaces.
            var info = new ProcessStartInfo("mono", "PCUpdate.exe " + string.Join(" ", args))
            {
                WorkingDirectory = work,
                UseShellExecute = false
            };
            // MONO_IOMAP=all makes mono match paths without regard to case and accept backslashes,
            // so Windows-style paths the updater builds resolve on a Unix file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                // Waits at most 60 seconds; a hang or a non-zero exit code fails the test.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void CopiesTheVersionFolderOverTheWorkingFolderAndStartsTheTarget()
        {
            var work = NewWorkFolder();
            // Mirrors the relative path passed before the bar in the argument below.
            var version = Path.Combine(work, "PCUpdate", "PCVersion", "PCNetStationVersion", "2023002");
            Directory.CreateDirectory(Path.Combine(version, "sub"));
            File.WriteAllText(Path.Combine(version, "PCJobs.dll"), "new");
            // The version folder's own PCUpdate.exe must be skipped, so the running updater's file
            // keeps the bytes it was copied with.
            File.WriteAllText(Path.Combine(version, "PCUpdate.exe"), "must not be copied");
            File.WriteAllText(Path.Combine(version, "sub", "inner.txt"), "inner");
            File.WriteAllText(Path.Combine(work, "PCJobs.dll"), "old");
            var marker = Path.Combine(work, "started");
            // When run, target.sh writes the marker, so the marker's existence proves the updater
            // started it; chmod makes the script executable first.
            File.WriteAllText(Path.Combine(work, "target.sh"), "#!/bin/sh\necho started > \"" + marker + "\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(work, "target.sh") + "\"").WaitForExit();

            RunUpdate(work, "PCUpdate/PCVersion/PCNetStationVersion/2023002|target.sh");

            Assert.Equal("new", File.ReadAllText(Path.Combine(work, "PCJobs.dll")));
            Assert.Equal("inner", File.ReadAllText(Path.Combine(work, "sub", "inner.txt")));
            Assert.NotEqual("must not be copied", File.ReadAllText(Path.Combine(work, "PCUpdate.exe")));
            var log = File.ReadAllText(Directory.GetFiles(Path.Combine(work, "Log"))[0]);
            Assert.Contains("收到更新的参数", log);
            // The target may finish after the updater has exited, so this polls up to 50 times at
            // 100 ms, about 5 seconds in all.
            for (int i = 0; i < 50 && !File.Exists(marker); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void DoesNothingWithoutAnArgument()
        {
            var work = NewWorkFolder();
            RunUpdate(work);
            Assert.False(Directory.Exists(Path.Combine(work, "Log")));
        }
    }
}
