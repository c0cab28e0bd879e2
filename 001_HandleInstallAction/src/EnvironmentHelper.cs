/*
 * Collects a snapshot of the local machine and stores it in the static ThreadCache properties: OS
 * name, version and bitness, an Office version taken from the PowerPoint install folder, total
 * RAM, primary screen size, one MAC address, CPU name and assembly version. InitEnvironmentInfo is
 * the only public entry point. Each private helper queries WMI or the registry and catches its own
 * exceptions, returning an empty string, "0" or 0.0 instead. The outer catch means a throw from
 * any other step silently skips the assignments after it, which leaves those ThreadCache fields
 * null.
 */
namespace HandleInstallAction
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Windows.Forms;

    public static class EnvironmentHelper
    {
        public static void InitEnvironmentInfo()
        {
            try
            {
                ThreadCache.Os = GetOSName();
                ThreadCache.OsVersion = Environment.OSVersion.VersionString;
                ThreadCache.Osbit = Environment.Is64BitOperatingSystem ? "64" : "32";
                ThreadCache.OfficeVersion = GetOfficeVersion();
                // RAM is total gibibytes formatted by double.ToString, so 8589934592 bytes gives
                // "8G" and a fractional total such as 12.5 gives "12.5G".
                ThreadCache.RAM = GetPhisicalMemory().ToString() + "G";
                // Only the primary screen is measured, giving text such as "1920 * 1080".
                ThreadCache.Resolution = Screen.PrimaryScreen.Bounds.Width.ToString() + " * " + Screen.PrimaryScreen.Bounds.Height.ToString();
                List<string> macAddresses = GetMacByWMI();
                // Only the first address WMI returns is kept. With no IP-enabled adapter, MacId
                // becomes empty.
                ThreadCache.MacId = macAddresses.Any() ? macAddresses.First() : string.Empty;
                ThreadCache.Cpu = GetCpuName();
                ThreadCache.ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
            }
        }

        private static string GetOSName()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Caption FROM Win32_OperatingSystem");
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = searcher.Get().GetEnumerator())
                {
                    // Only the first Win32_OperatingSystem row is read. If there is no row, the
                    // result is an empty string.
                    if (enumerator.MoveNext())
                    {
                        return ((ManagementObject)enumerator.Current)["Caption"] as string;
                    }
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static double GetPhisicalMemory()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher())
                {
                    searcher.Query = new SelectQuery("Win32_PhysicalMemory ", string.Empty, new[] { "Capacity" });
                    using (ManagementObjectCollection collection = searcher.Get())
                    using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = collection.GetEnumerator())
                    {
                        // Sums Capacity in bytes across every memory module that reports one.
                        // Modules with a null Capacity are skipped.
                        double capacity = 0.0;
                        while (enumerator.MoveNext())
                        {
                            ManagementBaseObject current = enumerator.Current;
                            if (current.Properties["Capacity"].Value != null)
                            {
                                try
                                {
                                    capacity += long.Parse(current.Properties["Capacity"].Value.ToString());
                                }
                                catch
                                {
                                    // A single unparsable Capacity turns the whole result into 0.0
                                    // rather than a partial sum.
                                    return 0.0;
                                }
                            }
                        }
                        // Converts bytes to GiB, e.g. 17179869184 / 1024 / 1024 / 1024 = 16.0.
                        return capacity / 1024.0 / 1024.0 / 1024.0;
                    }
                }
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        private static List<string> GetMacByWMI()
        {
            List<string> list = new List<string>();
            try
            {
                using (ManagementClass adapterClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection instances = adapterClass.GetInstances())
                {
                    foreach (ManagementObject adapter in instances)
                    {
                        // Adapters whose IPEnabled is false are skipped.
                        if ((bool)adapter["IPEnabled"])
                        {
                            list.Add(adapter["MacAddress"].ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure partway through still returns the addresses gathered before it.
                return list;
            }
            return list;
        }

        private static string GetOfficeVersion()
        {
            try
            {
                // Without a PowerPoint App Paths entry, the result is "0".
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\powerpnt.exe");
                if (key != null)
                {
                    string path = key.GetValue("Path").ToString();
                    // The Path value ends in a backslash. Dropping that last character lets
                    // LastIndexOf find the folder name, e.g. "...\Microsoft Office\Office16\"
                    // becomes "Office16", then "16" after lowercasing and removing "office", and
                    // maps to "2016".
                    string version = path.Substring(0, path.Length - 1);
                    version = version.Substring(version.LastIndexOf(@"\") + 1).ToLower().Replace("office", string.Empty);
                    int result = 0;
                    // Folder names that are not purely numeric after the "office" prefix is
                    // removed yield "0".
                    if (!int.TryParse(version, out result))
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
                            // Numbers missing from the table come back as the bare number, e.g.
                            // "17".
                            return version;
                    }
                }
                return "0";
            }
            catch (Exception)
            {
                return "0";
            }
        }

        private static string GetCpuName()
        {
            try
            {
                // Reads the name of processor 0 only. A missing key yields an empty string.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\SYSTEM\CentralProcessor\0", false);
                if (key != null)
                {
                    return key.GetValue("ProcessorNameString").ToString();
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
