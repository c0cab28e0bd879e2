/*
 * Drives the client's own classes against the in-process backend from the shared LessonApiFixture:
 * the web-login view model through Messenger, Account, DatabaseTunnel and OfficeFileHandler.
 * Outcomes are checked either through client state or through what the server recorded in its
 * Captchas and Actions. Several tests change shared state: fixture settings, the BK_API profile
 * value and a registry App Paths key. They restore it in finally blocks so later tests in the
 * "LessonApi" collection, which share one fixture and do not run in parallel, see the original
 * values.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using PrepareLesson.Core;
using PrepareLesson.Managers;
using PrepareLesson.ViewModel;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PrepareLesson.Tests
{
    /// <summary>
    /// 客户端的各项工作，经由程序自己的类，对着进程内的后端替身
    /// </summary>
    [Collection("LessonApi")]
    public class ClientJobTests
    {
        /// <summary>
        /// OpenPptStartsWpsAndReportsTheAction writes this key's default value as /bin/true so the
        /// launch succeeds and exits at once, then deletes the key to test the not-installed
        /// branch.
        /// </summary>
        private const string WpsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wpp.exe";
        private readonly LessonApiFixture api;

        public ClientJobTests(LessonApiFixture api)
        {
            this.api = api;
        }

        /// <summary>
        /// Returns only the status code of the current-user request, so a test can tell whether the
        /// server accepts a token passed as the access_token query parameter.
        /// </summary>
        private async Task<HttpStatusCode> CurrentUserStatus(string accessToken)
        {
            using (var client = new HttpClient())
            {
                return (await client.GetAsync(api.ApiUrl + "/ibook/api/user/current-user?access_token=" + accessToken)).StatusCode;
            }
        }

        [Fact]
        public async Task WebLoginWithTicketAnnouncesUserAndKeepsIssuedToken()
        {
            var viewModel = new ViewModelLocator().WebLoginViewModel;
            // A one-element array lets the lambda append to it; starting from "" means a second
            // announcement would show up as a doubled name rather than being lost.
            var announced = new[] { "" };
            // This object's identity is what the finally block unregisters, so the handler does
            // not stay on Messenger.Default for later tests.
            var listener = new object();
            Messenger.Default.Register<string>(listener, "LoginWebWindow_LoginSucced", name => announced[0] += name);
            try
            {
                // An empty payload must show the fixed failure message.
                Messenger.Default.Send(string.Empty, "WebLogin_Login");
                Assert.True(viewModel.IsShowErrorMessage);
                Assert.Equal("登录失败，请重新尝试", viewModel.ErrorMessage);

                Messenger.Default.Send(string.Empty, "WebLogin_Reset");
                // Success is false and code is 1, so no user may be announced even though a
                // username is present.
                Messenger.Default.Send("{\"code\":1,\"message\":\"票据无效\",\"success\":false,\"body\":{\"ticket\":\"t\",\"username\":\"teacher\"}}", "WebLogin_Login");
                Assert.True(viewModel.IsShowErrorMessage);
                Assert.Equal("", announced[0]);

                Messenger.Default.Send(string.Empty, "WebLogin_Reset");
                // Success is true and code is 0, the combination BizSuccess accepts; the server
                // must then also accept the token Account now holds.
                Messenger.Default.Send("{\"code\":0,\"message\":\"\",\"success\":true,\"body\":{\"ticket\":\"ST-1\",\"username\":\"teacher\"}}", "WebLogin_Login");
                Assert.Equal("teacher", announced[0]);
                Assert.False(viewModel.IsShowErrorMessage);
                Assert.Equal(HttpStatusCode.OK, await CurrentUserStatus(Account.Inst.AccessToken));
            }
            finally
            {
                Messenger.Default.Unregister(listener);
            }
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedAndRefusedRefreshKeepsOldToken()
        {
            var lifetime = api.Settings.TokenLifetimeSeconds;
            var secret = api.Settings.ClientSecret;
            try
            {
                // The server holds this same Settings object, so a 1 s lifetime applies to the
                // next token issued; the 1.2 s sleep lets it expire before AccessToken is read
                // again.
                api.Settings.TokenLifetimeSeconds = 1;
                Assert.True(await Account.Inst.LoginAsync("teacher", "ST-2", LoginType.Ticket));
                var first = Account.Inst.AccessToken;
                Thread.Sleep(1200);
                var refreshed = Account.Inst.AccessToken;
                Assert.NotEqual(first, refreshed);
                Assert.Equal(HttpStatusCode.OK, await CurrentUserStatus(refreshed));

                // With a changed secret the server refuses the refresh, and AccessToken must keep
                // the last good token. The finally block restores both values for other tests.
                api.Settings.ClientSecret = "refused";
                Thread.Sleep(1200);
                Assert.Equal(refreshed, Account.Inst.AccessToken);
            }
            finally
            {
                api.Settings.TokenLifetimeSeconds = lifetime;
                api.Settings.ClientSecret = secret;
            }
        }

        [Fact]
        public void UpdateCheckComparesServerVersion()
        {
            var server = DatabaseTunnel.Inst.GetServerVersion();
            Assert.Equal(api.Settings.Version, server.Item1);
            Assert.Equal(api.Settings.Url, server.Item2);
            Assert.True(ValvoroUtil.CompareVersion(server.Item1, "1.0.0.0"));
            Assert.False(ValvoroUtil.CompareVersion(server.Item1, api.Settings.Version));

            // Nothing is expected to listen on port 1, so GetServerVersion must return null rather
            // than throw; BK_API is pointed back at the fixture afterwards.
            ValvoroUtil.SetProfileString("BK_API", "http://127.0.0.1:1");
            try
            {
                Assert.Null(DatabaseTunnel.Inst.GetServerVersion());
            }
            finally
            {
                ValvoroUtil.SetProfileString("BK_API", api.ApiUrl);
            }
        }

        [Fact]
        public async Task VerificationCodeIsSentOnlyToRegisteredPhone()
        {
            // The server keeps the code it sent in Captchas keyed by phone; it must be six digits.
            // The second number must be refused.
            Assert.True(await DatabaseTunnel.Inst.SendVerificationCode("13800000000"));
            Assert.Matches("^[0-9]{6}$", api.Server.Captchas["13800000000"]);
            Assert.False(await DatabaseTunnel.Inst.SendVerificationCode("13700000000"));
        }

        [Fact]
        public void OpenPptStartsWpsAndReportsTheAction()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(WpsKey))
            {
                key.SetValue(string.Empty, "/bin/true");
            }
            try
            {
                // An empty string means OpenPPT succeeded. The OPEN_FILE report reaches the server
                // later, so the loop polls Actions for up to 20 s.
                Assert.Equal(string.Empty, OfficeFileHandler.Inst.OpenPPT("4321", "/tmp/课件.pptx"));
                var deadline = DateTime.Now.AddSeconds(20);
                while (!api.Server.Actions.Any(a => (string)a["ActionType"] == "OPEN_FILE" && (int)a["Lid"] == 4321) && DateTime.Now < deadline)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains(api.Server.Actions, a => (string)a["ActionType"] == "OPEN_FILE" && (int)a["Lid"] == 4321);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(WpsKey, false);
            }
            // Once the key is gone, OpenPPT returns a message instead of starting anything.
            Assert.StartsWith("您的电脑系统未安装office", OfficeFileHandler.Inst.OpenPPT("4322", "/tmp/课件.pptx"));
        }
    }
}
