using log4net;

namespace PrepareLesson
{
    /// <summary>
    /// 进程内共享的本机信息与日志
    /// </summary>
    public static class ThreadCache
    {
        public static string Os { get; set; }

        public static string Osbit { get; set; }

        public static string OsVersion { get; set; }

        public static string OfficeVersion { get; set; }

        public static string Cpu { get; set; }

        public static string RAM { get; set; }

        public static string Resolution { get; set; }

        public static string MacId { get; set; }

        public static string ClientVersion { get; set; }

        public static string BizType = "LECTURE_CLIENT";

        /// <summary>
        /// 信息日志（App.config 中的 loginfo）
        /// </summary>
        public static ILog LogInfo { get; } = LogManager.GetLogger("loginfo");

        /// <summary>
        /// 错误日志（App.config 中的 logerror）
        /// </summary>
        public static ILog LogError { get; } = LogManager.GetLogger("logerror");
    }
}
