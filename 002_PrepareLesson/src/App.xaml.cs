/*
 * Enforces a single running instance through a named mutex and prepares the embedded browser for
 * the first instance. Exception handlers, log4net configuration and the working directory are set
 * before the instance check, so both paths can log. The first instance clears two cached browser
 * folders and then initializes CefSharp once for the process. A second instance looks for the
 * other process, asks it through MessageHelper to come forward, and shuts itself down. The three
 * unhandled-exception handlers log failures; the dispatcher and task handlers also mark them
 * handled so the process keeps running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf;
using log4net;
using log4net.Config;
using PrepareLesson.Core;
using PrepareLesson.Core.Helpers;
using PrepareLesson.Managers;

namespace PrepareLesson
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private Mutex _appMutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            bool createNew;
            // createNew is true only for the process that created the mutex; every later instance
            // sees false and takes the second-instance branch.
            _appMutex = new Mutex(true, "9F772A05-FA9E-4C10-BF7B-98FE0102C600", out createNew);
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            log4net.Config.XmlConfigurator.Configure();
            // Resets the working directory to the executable folder so relative paths used
            // afterwards, such as BrowserSubprocessPath, resolve there and not in the launcher's
            // folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            if (createNew)
            {
                base.OnStartup(e);
                EnvironmentHelper.InitEnvironmentInfo();
                // Both folders lie under CachePath and are removed before Cef.Initialize, so each
                // start begins without cached pages or local storage from earlier runs.
                DeleteDir(Path.GetTempPath() + "\\xkwcef3\\Cache");
                DeleteDir(Path.GetTempPath() + "\\xkwcef3\\Local Storage");
                try
                {
                    CefSettings cefSettings = new CefSettings
                    {
                        BrowserSubprocessPath = "CefSharp.BrowserSubprocess.exe"
                    };
                    cefSettings.Locale = "zh-CN";
                    // Sets the value whether or not the key already exists, so the switch ends up
                    // as "1" in either case.
                    if (cefSettings.CefCommandLineArgs.ContainsKey("enable-system-flash"))
                    {
                        cefSettings.CefCommandLineArgs["enable-system-flash"] = "1";
                    }
                    else
                    {
                        cefSettings.CefCommandLineArgs.Add("enable-system-flash", "1");
                    }
                    cefSettings.CachePath = Path.GetTempPath() + "\\xkwcef3";
                    cefSettings.LogFile = Path.GetTempPath() + "cefsharp-debug.log";
                    cefSettings.LogSeverity = LogSeverity.Disable;
                    cefSettings.WindowlessRenderingEnabled = true;
                    cefSettings.CefCommandLineArgs.Add("disable-gpu", "1");
                    CefSharpSettings.LegacyJavascriptBindingEnabled = true;
                    // Cef.Initialize may run only once per process; an exception here is logged by
                    // the catch below and startup is not aborted.
                    Cef.Initialize(cefSettings, performDependencyCheck: false, browserProcessHandler:null);
                    Cef.EnableHighDPISupport();
                    ValvoroUtil.CreateProfiles();
                }
                catch (Exception ex)
                {
                    ThreadCache.LogError.Error("初始化浏览器出错", ex);
                }
            }
            else
            {
                Process current = Process.GetCurrentProcess();
                Process process = null;
                // Takes the first process with this name whose Id differs from ours; the process
                // found is only used for logging, because the message is sent through
                // MessageHelper.
                Process[] processesByName = Process.GetProcessesByName("PrepareLesson");
                foreach (Process other in processesByName)
                {
                    if (other.Id != current.Id)
                    {
                        process = other;
                        break;
                    }
                }

                if (process == null)
                {
                    // Reached when the mutex exists but no other process with this name is found,
                    // so only a notice is shown.
                    MessageBox.Show("已有一个程序在运行中，请点击电脑右下角e备课图标进行备课");
                }
                else
                {
                    ThreadCache.LogInfo.Info("发送请求，ProcessId为：" + process.Id);
                    MessageHelper.SendMessage("学科网e备课", "Evocation");
                }
                // Both branches of the second instance end here, so only the first instance keeps
                // running.
                Shutdown();
            }
        }

        /// <summary>
        /// Cannot stop termination; it builds one message, prefixed with a notice when
        /// IsTerminating is true, and logs it. A non-Exception payload is logged through its
        /// ToString.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string msg = String.Empty;
            if (e.IsTerminating)
            {
                msg = "程序发生致命错误，将终止，请联系运营商！\n";
            }
            if(e.ExceptionObject is Exception ex)
            {
                msg += ex.Message;
                ThreadCache.LogError.Error("App CurrentDomain Crashed:", ex);
                Console.WriteLine("App CurrentDomain Crashed:\r\n" + ex);
            }
            else
            {
                msg += e.ExceptionObject?.ToString();
            }
            ThreadCache.LogError.Error("App CurrentDomain Crashed:\r\n" + msg);
            Console.WriteLine("App CurrentDomain Crashed:\r\n" + msg);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            ThreadCache.LogError.Error("App TaskScheduler Crashed:", e.Exception);
            Console.WriteLine("App TaskScheduler Crashed:\r\n" + e.Exception.Message);
            // Marks the exception observed so the task's finalizer does not escalate it into a
            // process-level failure.
            e.SetObserved();
        }
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ThreadCache.LogError.Error("App Crashed:",e.Exception);
            Console.WriteLine("App Crashed:\r\n" + e.Exception.StackTrace);
            // Handled = true keeps the UI thread running after the exception has been logged.
            e.Handled = true;
        }

        /// <summary>
        /// Deletes a folder depth-first: files are deleted and logged, subfolders recurse, then the
        /// emptied folder is deleted. A missing folder does nothing. Each call has its own try, so
        /// a locked file in a subfolder is logged there; the parent then continues, but its own
        /// Directory.Delete fails on the non-empty folder and is logged too.
        /// </summary>
        private void DeleteDir(string file)
        {
            try
            {
                //去除文件夹和子文件的只读属性
                if (Directory.Exists(file))
                {
                    //去除文件夹的只读属性
                    DirectoryInfo fileInfo = new DirectoryInfo(file);
                    fileInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;

                    //去除文件的只读属性
                    File.SetAttributes(file, FileAttributes.Normal);
                    //遍历文件夹
                    foreach (string f in Directory.GetFileSystemEntries(file))
                    {
                        if (File.Exists(f))
                        {
                            //如果有子文件删除文件
                            File.Delete(f);
                            ThreadCache.LogInfo.Info(f);
                            Console.WriteLine(f);
                        }
                        else
                        {
                            //循环递归删除子文件夹
                            DeleteDir(f);
                        }
                    }
                    //删除空文件夹
                    Directory.Delete(file);
                    Console.WriteLine(file);
                    ThreadCache.LogInfo.Info(file);
                }
            }
            catch (Exception e)
            {
                ThreadCache.LogError.Error("DeleteDir",e);
                Console.WriteLine(e.Message.ToString());
            }
        }
    }
}
