/*
 * Runs the built installer under mono after putting a value named by the installer's path in the
 * current user's Run key. It checks that the installer removes that value within about 30 s and is
 * still running 2 s later. The finally block kills the process if it is still alive and deletes
 * the value, so a failed run leaves neither behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class InstallerStartTests
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// The installer built beside these tests, in the same configuration.
        /// </summary>
        private static string InstallerPath()
        {
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // With the tests' output in root/P/bin/Debug/F, four parents up is root, and the
            // installer is looked for in root/ApplicationDriversInstallerNameSpace/bin/Debug/F.
            string root = output.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(root, "ApplicationDriversInstallerNameSpace", "bin", output.Parent.Name, output.Name, "ApplicationDriversInstaller.exe");
        }

        private static bool HasRunValue(string name)
        {
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                return run != null && run.GetValue(name) != null;
            }
        }

        [Fact]
        public void StartRemovesItsRunValueAndKeepsItsWindowOpen()
        {
            string installer = InstallerPath();
            using (var run = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                run.SetValue(installer, "\"" + installer + "\"");
            }
            Assert.True(HasRunValue(installer));

            var process = Process.Start(new ProcessStartInfo("mono", "\"" + installer + "\"") { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 300 && HasRunValue(installer); i++) Thread.Sleep(100);
                Assert.False(HasRunValue(installer));
                Thread.Sleep(2000);
                Assert.False(process.HasExited);
            }
            finally
            {
                if (!process.HasExited) process.Kill();
                using (var run = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    // Passing false keeps DeleteValue from throwing when the installer has already
                    // removed the value.
                    run.DeleteValue(installer, false);
                }
            }
        }
    }
}
