/*
 * Runs HandleInstallAction.exe as a separate Mono process, as the installer would, from a temp
 * copy whose config sends BK_API to the fixture's server. It then checks the INSTALL_CLIENT action
 * the server recorded.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PrepareLesson.Tests
{
    [Collection("LessonApi")]
    public class InstallActionTests
    {
        private readonly LessonApiFixture api;

        public InstallActionTests(LessonApiFixture api)
        {
            this.api = api;
        }

        /// <summary>
        /// 如安装程序那样启动 HandleInstallAction.exe（其配置改写为替身的端口），替身收到安装行为
        /// </summary>
        [Fact]
        public void InstallReportIsReceivedByBackEnd()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\IxroRia\PrepareLesson\Set"))
            {
                // The report's InstallResult of 1 is expected to come from this registry value.
                key.SetValue("InstallResult", "1");
            }
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // A GUID-named temp folder keeps repeated runs from colliding; the exe, its two
            // libraries and a config with only BK_API are placed there.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (var file in new[] { "HandleInstallAction.exe", "RestSharp.dll", "Newtonsoft.Json.dll" })
            {
                File.Copy(Path.Combine(baseDir, file), Path.Combine(dir, file));
            }
            File.WriteAllText(Path.Combine(dir, "HandleInstallAction.exe.config"),
                "<configuration><connectionStrings><add name=\"BK_API\" connectionString=\"" + api.ApiUrl + "\" /></connectionStrings></configuration>");

            // The arguments are 2.3.4 and 3; the report is expected to carry ClientVersion 2.3.4
            // and InstallType 2.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "HandleInstallAction.exe") + "\" 2.3.4 3") { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                // The process gets at most 60 s; a hang fails the test.
                Assert.True(process.WaitForExit(60000));
            }

            // Actions accumulates over the whole run, so the last report with this version is
            // taken.
            var action = api.Server.Actions.Last(a => (string)a["ClientVersion"] == "2.3.4");
            Assert.Equal(2, (int)action["InstallType"]);
            Assert.Equal(1, (int)action["InstallResult"]);
            Assert.Equal("INSTALL_CLIENT", (string)action["ActionType"]);
            Assert.Equal("LECTURE_CLIENT", (string)action["BizType"]);
        }
    }
}
