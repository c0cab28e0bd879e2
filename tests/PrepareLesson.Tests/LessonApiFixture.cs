using LessonApi;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace PrepareLesson.Tests
{
    /// <summary>
    /// 整个测试运行共用一个在进程内托管的后端替身，端口随机
    /// </summary>
    public class LessonApiFixture : IDisposable
    {
        public LessonApiFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ApiUrl = "http://127.0.0.1:" + port;
            Settings = LessonApiSettings.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lessonapi.json"));
            Server = new LessonApiServer(ApiUrl + "/", Settings);
            Server.Start();
        }

        public string ApiUrl { get; }

        public LessonApiSettings Settings { get; }

        public LessonApiServer Server { get; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("LessonApi")]
    public class LessonApiCollection : ICollectionFixture<LessonApiFixture>
    {
    }
}
