/*
 * Collects machine and client details and stores them in ThreadCache fields: OS name, version and
 * bitness, Office version, RAM, primary screen resolution, a MAC address, CPU name and assembly
 * version. InitEnvironmentInfo is the entry point and calls each private probe in turn. Every
 * probe queries WMI or the registry and catches its own errors, returning an empty string, "0" or
 * 0 instead. This way one failed probe does not stop the others. Most probes also log the error
 * through ThreadCache.LogError, but GetOfficeVersion and a capacity parse failure return quietly.
 */
using log4net;
using Microsoft.Win32;
using PrepareLesson.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows.Forms;

namespace PrepareLesson.Core.Helpers
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// 会打开wmi
        /// </summary>
        public static void InitEnvironmentInfo()
        {
            // There is a single try around every assignment, so an exception from a line outside
            // the probes, such as Screen access, leaves all later fields unset.
            try
            {
                ThreadCache.Os = GetOSName();
                ThreadCache.OsVersion = Environment.OSVersion.VersionString;
                ThreadCache.Osbit = Environment.Is64BitOperatingSystem ? "64" : "32";
                ThreadCache.OfficeVersion = GetOfficeVersion();
                // The probe returns gigabytes as a double, so 8.0 formats as "8G", and a failed
                // probe gives "0G".
                ThreadCache.RAM = GetPhisicalMemory().ToString() + "G";
                ThreadCache.Resolution = Screen.PrimaryScreen.Bounds.Width.ToString()
                                         + " * " + Screen.PrimaryScreen.Bounds.Height.ToString();

                var macIds = GetMacByWMI();
                // Only the first collected address is kept, and an empty list stores string.Empty.
                ThreadCache.MacId = macIds.Any() ? macIds.First() : string.Empty;
                ThreadCache.Cpu = GetCpuName();
                ThreadCache.ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception e)
            {
                ThreadCache.LogError.Error("初始化环境信息出错", e);
            }
        }

        /// <summary>
        /// 会打开wmi
        /// </summary>
        /// <returns></returns>
        private static string GetOSName()
        {
            try
            {
                using (var osInfo = new ManagementObjectSearcher(@"root\CIMV2",
                "SELECT Caption FROM Win32_OperatingSystem"))
                using (var results = osInfo.Get())
                {
                    // Only the first result's Caption is returned. A result that is not a
                    // ManagementObject yields null rather than an empty string.
                    foreach (var oj in results)
                    {
                        var os = oj as ManagementObject;
                        return os?["Caption"] as string;
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                ThreadCache.LogError.Error("获取操作系统名称出错", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取当前计算机物理内存总大小
        /// </summary>
        /// <returns>物理内存大小，单位为 GB</returns>
        private static double GetPhisicalMemory()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher())
                {
                    // Only the Capacity property is requested, one row per installed memory
                    // module.
                    searcher.Query = new SelectQuery("Win32_PhysicalMemory ", "", new[] { "Capacity" });
                    using (var collection = searcher.Get())
                    using (var enumerator = collection.GetEnumerator())
                    {
                        double capacity = 0;
                        while (enumerator.MoveNext())
                        {
                            ManagementBaseObject baseObj = enumerator.Current;
                            if (baseObj.Properties["Capacity"].Value != null)
                            {
                                // Capacities in bytes are summed across modules. A single
                                // unparsable value makes the whole result 0.0, and this case is
                                // not logged.
                                try
                                {
                                    capacity += long.Parse(baseObj.Properties["Capacity"].Value.ToString());
                                }
                                catch
                                {
                                    return 0.0;
                                }
                            }
                        }

                        // Converts bytes to GB. For example, two modules of 4294967296 bytes sum
                        // to 8589934592, which divided by 1024 three times gives 8.0.
                        return capacity / 1024.0 / 1024 / 1024;
                    }
                }
            }
            catch (Exception e)
            {
                ThreadCache.LogError.Error("获取内存出错", e);
                return 0;
            }
        }

        /// <summary>
        /// 通过WMI获取MAC地址
        /// </summary>
        /// <returns></returns>
        private static List<string> GetMacByWMI()
        {
            var addresses = new List<string>();
            try
            {
                using (var adapterClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (var instances = adapterClass.GetInstances())
                {
                    foreach (var adapter in instances)
                    {
                        // Only adapters whose IPEnabled is true contribute. If this cast or the
                        // MacAddress read throws, the catch returns the addresses gathered up to
                        // that point.
                        if ((bool)adapter["IPEnabled"])
                        {
                            addresses.Add(adapter["MacAddress"].ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ThreadCache.LogError.Error("获取MAC地址出错", e);
                return addresses;
            }

            return addresses;
        }

        private static string GetOfficeVersion()
        {
            try
            {
                // The Office version is taken from the App Paths registry entry for powerpnt.exe,
                // and an absent key yields "0".
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\powerpnt.exe"))
                {
                    if (key != null)
                    {
                        var value = key.GetValue("Path").ToString();
                        var path = value.TrimEnd('\\');
                        // Takes the last path segment, lowercases it and removes "office". For
                        // example, a Path of "C:\Program Files\Microsoft Office\Office16\" trims
                        // to "...\Office16", becomes "office16" and then "16".
                        var version = path.Substring(path.LastIndexOf("\\") + 1).ToLower().Replace("office", string.Empty);
                        var verVal = 0;
                        // A remainder that is not an integer returns "0" before the mapping below.
                        if (!int.TryParse(version, out verVal))
                        {
                            return "0";
                        }
                        switch (version)
                        {
                            case "11":
                                return "2003";
                            case "12":
                                return "2007";
                            case "14":
                                return "2010";
                            case "15":
                                return "2013";
                            case "16":
                                return "2016";
                            default:
                                // Numbers without a mapping are returned as the raw number, for
                                // example "17".
                                return version;
                        }
                    }
                }
                return "0";
            }
            catch (Exception)
            {
                // Any failure, including a missing Path value, returns "0".
                return "0";
            }
        }

        private static string GetCpuName()
        {
            try
            {
                // Reads the name of processor 0 only. A missing key gives an empty string.
                using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\SYSTEM\CentralProcessor\0"))
                {
                    if (key != null)
                    {
                        return key.GetValue("ProcessorNameString").ToString();
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                ThreadCache.LogError.Error("获取Cpu信息出错", e);
                return string.Empty;
            }
        }
    }
}
