/*
 * Static, process-wide store for the machine details filled by EnvironmentHelper and Program and
 * read when the install report is built. Only BizType has a preset value; the others stay null
 * until assigned.
 */
namespace HandleInstallAction
{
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
    }
}
