/*
 * Starts an editor for a courseware file and reports whether that worked. OpenPPT and OpenWord
 * follow the same steps. Each reads the Office install folder from the App Paths registry entry
 * for powerpnt.exe or Winword.exe, takes a version number from that folder's name and accepts 14
 * or above. If that check fails, it falls back to the default value of the wpp.exe or wps.exe App
 * Paths key. The chosen executable is started with the file as its argument, the attempt is
 * recorded through DatabaseTunnel on a background task, and Process_Exited releases each started
 * process object once it ends.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace PrepareLesson.Managers
{
    /// <summary>
    /// office文件处理
    /// </summary>
    public class OfficeFileHandler
    {
        /// <summary>
        /// Backing field for Inst; it stays null until Inst is first read.
        /// </summary>
        private static OfficeFileHandler _Inst;

        /// <summary>
        /// OfficeFileHandler的实例
        /// </summary>
        public static OfficeFileHandler Inst
        {
            get
            {
                // Created on first access; every later read returns the same instance.
                if (_Inst == null)
                {
                    _Inst = new OfficeFileHandler();
                }

                return _Inst;
            }
        }

        /// <summary>
        /// 打开office2013 ppt文件
        /// </summary>
        /// <param name="lid"> 课件ID</param>
        /// <param name="openFile"> 打开文件路径</param>
        /// <returns></returns>
        public string OpenPPT(string lid, string openFile)
        {
            // The returned string carries the result: an empty string means the editor was
            // started, and any other text is a message to show the user.
            try
            {
                var officeError = string.Empty;
                string strPath = string.Empty;
                string officePathRegistry = string.Empty;
                // Only HKEY_LOCAL_MACHINE is read here; a missing key counts as no Office
                // installed, and the alternative key is then tried below.
                RegistryKey reg =
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\powerpnt.exe");
                if (reg == null)
                {
                    officeError = "您的电脑系统未安装office，为保证您能正常使用编辑功能，请先安装office2010及以上版本。office安装问题，可加QQ群123456789咨询。";
                }
                else
                {
                    // A key without a "Path" value makes GetValue return null, which counts as no
                    // Office, so the alternative suite is tried.
                    strPath = reg.GetValue("Path")?.ToString();
                    if (string.IsNullOrEmpty(strPath))
                    {
                        officeError = "您的电脑系统未安装office，为保证您能正常使用编辑功能，请先安装office2010及以上版本。office安装问题，可加QQ群123456789咨询。";
                    }
                    else
                    {
                        // Trailing backslashes are removed so that the last path segment is the
                        // Office folder name.
                        officePathRegistry = strPath.TrimEnd(new[] { '\\' });
                        // Example: "C:\Program Files\Microsoft Office\Office15\" trims to
                        // "...\Office15", whose last segment "Office15" becomes "office15" and
                        // then "15".
                        var officeVersion = officePathRegistry
                            .Substring(officePathRegistry.LastIndexOf("\\") + 1)
                            .ToLower()
                            .Replace("office", string.Empty);
                        int version = 0;
                        // A folder name that is not a plain number once "office" is removed gets
                        // the too-old message.
                        if (!int.TryParse(officeVersion, out version))
                        {
                            officeError = "您安装的office版本过低，为保证您能正常使用编辑功能，在PPT和Word中引用示例平台资源，请您将office升级为2007及以上版本。office安装问题，可加QQ群123456789咨询。";
                        }
                        else if (version < 14)
                        {
                            // Numbers below 14 are rejected, so a folder named "Office12" fails
                            // while "Office15" or "Office16" passes.
                            officeError = "您安装的office版本过低，为保证您能正常使用编辑功能，在PPT和Word中引用示例平台资源，请您将office升级为2010及以上版本。office安装问题，可加QQ群123456789咨询。";
                        }
                    }
                }
                // Closed before the fallback lookup; reg is null when the key was absent.
                reg?.Close();

                var appPath = string.Empty;
                // Any Office error, including a version that is too old, switches to the wpp.exe
                // key instead of failing at once.
                if (!string.IsNullOrEmpty(officeError))
                {
                    // HKEY_LOCAL_MACHINE is checked first, then the current user's hive, so
                    // per-user installs are found too.
                    RegistryKey regWPS =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wpp.exe");
                    if (regWPS == null)
                    {
                        regWPS = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wpp.exe");
                    }
                    if (regWPS == null)
                    {
                        // With no alternative registered, the Office message is returned and
                        // nothing is started.
                        return officeError;
                    }
                    else
                    {
                        // The unnamed default value of an App Paths key holds the full executable
                        // path, so it is started directly.
                        strPath = regWPS.GetValue(string.Empty)?.ToString();
                        regWPS.Close();
                        if (string.IsNullOrEmpty(strPath))
                        {
                            return officeError;
                        }
                        else
                        {
                            appPath = strPath;
                        }
                    }
                }
                else
                {
                    // In the Office case, the program is the registry folder plus the executable
                    // name.
                    appPath = officePathRegistry + "\\POWERPNT.EXE";
                }

                var p = new Process();
                p.StartInfo.FileName = appPath;
                // The quotes keep a file path that contains spaces as a single argument.
                p.StartInfo.Arguments = "\"" + openFile + "\"";
                // Without the shell, FileName must name an executable, which both branches above
                // supply.
                p.StartInfo.UseShellExecute = false;
                // Needed for the Exited event to be raised at all.
                p.EnableRaisingEvents = true;
                p.Exited += Process_Exited;
                // When Start returns false, this is only logged along with the count of running
                // POWERPNT processes; the method still returns an empty string.
                var isSuc = p.Start();
                if (!isSuc)
                {
                    ThreadCache.LogError.Error($"编辑ppt文件失败，返回false。目前的ppt进程数为：" + Process.GetProcessesByName("POWERPNT").Length.ToString());
                }
               
                // The usage record is written on the thread pool and is not awaited, so it neither
                // delays nor changes the return value.
                Task.Run(() =>
                {
                    DatabaseTunnel.SaveUserAction_OpenFile(Convert.ToInt32(lid), "ppt", isSuc);
                });
                
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception, such as no executable at appPath, is logged and recorded as a
                // failed open, and a generic failure message is returned.
                ThreadCache.LogError.Error("编辑ppt文件失败", ex);
                Task.Run(() =>
                {
                    DatabaseTunnel.SaveUserAction_OpenFile(Convert.ToInt32(lid), "ppt", false);
                });
                return "编辑文件失败";
            }

        }

        /// <summary>
        /// 打开office2013 word文件
        /// </summary>
        /// <param name="lid">  课件ID</param>
        /// <param name="filePath">打开文件路径</param>
        /// <returns></returns>
        public string OpenWord(string lid, string filePath)
        {
            // Same flow as OpenPPT, but with Winword.exe, the wps.exe fallback and "word" as the
            // recorded file type.
            try
            {
                var officeError = string.Empty;
                string strPath = string.Empty;
                string officePathRegistry = string.Empty;
                RegistryKey reg =
                    Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe");
                if (reg == null)
                {
                    officeError = "您的电脑系统未安装office，为保证您能正常使用编辑功能，请先安装office2010及以上版本。office安装问题，可加QQ群123456789咨询。";
                }
                else
                {
                    strPath = reg.GetValue("Path")?.ToString();
                    if (string.IsNullOrEmpty(strPath))
                    {
                        officeError = "您的电脑系统未安装office，为保证您能正常使用编辑功能，请先安装office2010及以上版本。office安装问题，可加QQ群123456789咨询。";
                    }
                    else
                    {
                        officePathRegistry = strPath.TrimEnd(new[] { '\\' });
                        var officeVersion = officePathRegistry
                            .Substring(officePathRegistry.LastIndexOf("\\") + 1)
                            .ToLower()
                            .Replace("office", string.Empty);
                        int version;
                        // As in OpenPPT, "Office16" yields 16 and passes, while an unparsable name
                        // or a number below 14 sets an error.
                        if (!int.TryParse(officeVersion, out version))
                        {
                            officeError = "您安装的office版本过低，为保证您能正常使用编辑功能，在PPT和Word中引用示例平台资源，请您将office升级为2010及以上版本。office安装问题，可加QQ群123456789咨询。";
                        }
                        else if (version < 14)
                        {
                            officeError = "您安装的office版本过低，为保证您能正常使用编辑功能，在PPT和Word中引用示例平台资源，请您将office升级为2010及以上版本。office安装问题，可加QQ群123456789咨询。";
                        }
                    }
                }
                reg?.Close();

                var appPath = string.Empty;
                if (!string.IsNullOrEmpty(officeError))
                {
                    // For Word files the fallback is the wps.exe App Paths key, first under
                    // HKEY_LOCAL_MACHINE and then under HKEY_CURRENT_USER.
                    RegistryKey regWPS =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wps.exe");
                    if (regWPS == null)
                    {
                        regWPS = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\wps.exe");
                    }
                    if (regWPS == null)
                    {
                        return officeError;
                    }
                    else
                    {
                        strPath = regWPS.GetValue(string.Empty)?.ToString();
                        regWPS.Close();
                        if (string.IsNullOrEmpty(strPath))
                        {
                            return officeError;
                        }
                        else
                        {
                            appPath = strPath;
                        }
                    }
                }
                else
                {
                    appPath = officePathRegistry + "\\WINWORD.EXE";
                }

                var p = new Process();
                p.StartInfo.FileName = appPath;
                p.StartInfo.Arguments = "\"" + filePath + "\"";
                p.StartInfo.UseShellExecute = false;
                p.EnableRaisingEvents = true;
                p.Exited += Process_Exited;
                var isSuc = p.Start();
                if (!isSuc)
                {
                    ThreadCache.LogError.Error($"编辑word文件失败，返回false。目前的word进程数为：" + Process.GetProcessesByName("WINWORD").Length.ToString());
                }

                Task.Run(() =>
                {
                    DatabaseTunnel.SaveUserAction_OpenFile(Convert.ToInt32(lid), "word", isSuc);
                });
                return string.Empty;
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error("编辑word文件失败", ex);

                Task.Run(() =>
                {
                    DatabaseTunnel.SaveUserAction_OpenFile(Convert.ToInt32(lid), "word", false);
                });
                return "编辑文件失败";
            }
        }

        /// <summary>
        /// 关闭进程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                // sender is the Process whose Exited event fired; Close frees that object's
                // resources and does not affect the program, which has already ended.
                var p = sender as Process;
                if (p == null)
                {
                    return;
                }
                p.Close();
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error("关闭进程出现错误", ex);
            }
        }
    }
}
