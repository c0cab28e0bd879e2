using System;
using System.IO;
using System.Threading;

namespace LessonApi
{
    internal class Program
    {
        /// <summary>
        /// LessonApi.exe [prefix]，默认 http://127.0.0.1:5080/
        /// </summary>
        private static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var settings = LessonApiSettings.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lessonapi.json"));
            var server = new LessonApiServer(prefix, settings);
            server.Start();
            Console.WriteLine("课程后端替身已启动：" + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
