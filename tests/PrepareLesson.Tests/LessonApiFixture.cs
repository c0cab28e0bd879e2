/*
 * Hosts one backend for the whole test run on a free loopback port, points the client's BK_API
 * profile value at it, and removes that value and stops the server in Dispose.
 */
using LessonApi;
using PrepareLesson.Managers;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace PrepareLesson.Tests
{
    /// <summary>
    /// 整个测试运行共用一个在进程内托管的后端替身，端口随机
    /// </summary>
    public class LessonApiFixture : IDisposable
    {
        [DllImport("__Internal")]
        private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

        public LessonApiFixture()
        {
            // Mono 没有 Kernel32：ValvoroUtil 的静态构造调用 QueryPerformanceFrequency，
            // 这里把它映射到 libc 的 time()（写入非零值并返回非零），类型才能加载；该值只用于 gettime
            mono_dllmap_insert(IntPtr.Zero, "i:kernel32.dll", "QueryPerformanceFrequency", "libc.so.6", "time");
            // Port 0 makes the OS pick a free port; the probe is stopped at once so the server can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ApiUrl = "http://127.0.0.1:" + port;
            // The same Settings instance goes to the server, so tests that edit Settings change
            // the server's behaviour live.
            Settings = LessonApiSettings.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lessonapi.json"));
            Server = new LessonApiServer(ApiUrl + "/", Settings);
            Server.Start();
            // 如 App 启动时那样建好注册表配置，再让 AppSetting 先读到的 BK_API 指向替身
            ValvoroUtil.CreateProfiles();
            ValvoroUtil.SetProfileString("BK_API", ApiUrl);
        }

        public string ApiUrl { get; }

        public LessonApiSettings Settings { get; }

        public LessonApiServer Server { get; }

        public void Dispose()
        {
            // false means a missing value is not an error.
            ValvoroUtil.OpenDefaultSubKey().DeleteValue("BK_API", false);
            Server.Dispose();
        }
    }

    /// <summary>
    /// Every class marked [Collection("LessonApi")] receives this single fixture instance.
    /// </summary>
    [CollectionDefinition("LessonApi")]
    public class LessonApiCollection : ICollectionFixture<LessonApiFixture>
    {
    }
}
