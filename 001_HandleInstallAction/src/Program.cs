/*
 * Reports one install event to the server. It gathers machine details, reads the install type from
 * the command line and the install result from the registry, then posts them with a millisecond
 * timestamp. Any exception is shown to the user in a message box.
 */
namespace HandleInstallAction
{
    using Microsoft.Win32;
    using RestSharp;
    using System;
    using System.Windows.Forms;

    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                EnvironmentHelper.InitEnvironmentInfo();
                // The first argument replaces the assembly version that InitEnvironmentInfo
                // stored. With no arguments, ClientVersion becomes empty.
                ThreadCache.ClientVersion = (args.Length == 0) ? string.Empty : args[0];
                bool isInstallTypeOne = true;
                // The install type is 1 unless a second argument exists and differs from "1", e.g.
                // "2" or "x" gives 2.
                if ((args.Length > 1) && (args[1] != "1"))
                {
                    isInstallTypeOne = false;
                }
                bool isInstallResultOne = false;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\IxroRia\PrepareLesson\Set"))
                {
                    if ((key != null) && (key.GetValue("InstallResult") != null))
                    {
                        // The result is 1 only when InstallResult reads exactly "1". A missing key
                        // or value, or any other value, gives 2.
                        isInstallResultOne = key.GetValue("InstallResult").ToString() == "1";
                    }
                }
                SaveInstallUserAction(isInstallTypeOne ? 1 : 2, isInstallResultOne ? 1 : 2);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private static void SaveInstallUserAction(int installType, int installResult)
        {
            var input = new
            {
                ActionName = "安装备课客户端",
                BizType = ThreadCache.BizType,
                ClientVersion = ThreadCache.ClientVersion,
                Os = ThreadCache.Os,
                Osbit = ThreadCache.Osbit,
                OsVersion = ThreadCache.OsVersion,
                OfficeVersion = ThreadCache.OfficeVersion,
                Ram = ThreadCache.RAM,
                Resolution = ThreadCache.Resolution,
                Cpu = ThreadCache.Cpu,
                MacId = ThreadCache.MacId,
                ActionType = "INSTALL_CLIENT",
                InstallType = installType,
                InstallResult = installResult,
                TimeStamp = DateTimeHelper.GetTimeStamp()
            };
            // The returned wrapper is not inspected, so a failed post does not reach the message
            // box.
            HttpClientHelper.Post<ReturnReceiveDto<bool>>("/ibook/useraction/useraction-add", input, DataFormat.Json, true);
        }
    }
}
