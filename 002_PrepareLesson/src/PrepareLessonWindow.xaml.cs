/*
 * Main window: hosts the lesson page in a CefSharp browser and turns named events raised by page
 * script through the ITSJS object into native actions. Those actions are downloading a file,
 * opening it in Word or PowerPoint, and exiting. Its WndProc hook also receives the "Evocation"
 * WM_COPYDATA message sent by a second App instance and brings this window to the front. Opening a
 * file reuses the local copy when one exists and otherwise downloads it first through a modal
 * DownloadWindow.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using CefSharp;
using Newtonsoft.Json.Linq;
using PrepareLesson.Core;
using PrepareLesson.Managers;
using PrepareLesson.Widgets;
using PrepareLesson.Widgets.MessageTips;
using PrepareLesson.Widgets.MessageTips.Default;
using PrepareLesson.Widgets.WebView;

namespace PrepareLesson
{
    /// <summary>
    /// PrepareLessonWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PrepareLessonWindow : Window
    {
        public PrepareLessonWindow()
        {
            InitializeComponent();
            var itsJs = new ITSJS(this);
            itsJs.OnITSJSGeneralEvent += OnITSJSGeneralEvent;
            // Exposes itsJs to page script under the name ITSJS as a synchronous object (isAsync
            // false); its general event is wired up first, so no call from the page is missed.
            LessonWebBrowser.JavascriptObjectRepository.Register(
                 "ITSJS",
                 itsJs,
                 false,
                 BindingOptions.DefaultBinder);
            LessonWebBrowser.LifeSpanHandler = new OpenPageSelf();
            // The token is URL-encoded so characters such as + or & cannot break the query string;
            // Account.Inst must already hold the token when this window is created.
            LessonWebBrowser.Address = DatabaseTunnel.Inst.LectureUrl + "?access_token=" + HttpUtility.UrlEncode(Account.Inst.AccessToken);
        }

        /// <summary>
        /// 接收第二个实例发来的 "Evocation"（WM_COPYDATA）
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        /// <summary>
        /// Only WM_COPYDATA whose string is exactly "Evocation" is handled; every other message
        /// passes on with handled left false.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == MessageHelper.WM_COPYDATA)
            {
                var data = (MessageHelper.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(MessageHelper.CopyDataStruct));
                if (data.lpData == "Evocation")
                {
                    // Activate alone does not restore a minimized window, so it is set to Normal
                    // first.
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    Activate();
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        private void OnITSJSGeneralEvent(string eventName, string eventArgs)
        {
            // Names that are not ITSJSEVENT members are ignored; TryParse is case-sensitive here,
            // so "DOWNLOAD_FILE" matches and "download_file" does not.
            if (!Enum.TryParse(eventName, out ITSJSEVENT itsEvent))
            {
                return;
            }
            switch (itsEvent)
            {
                case ITSJSEVENT.DOWNLOAD_FILE:
                    var downloadArgs = JObject.Parse(eventArgs);
                    DownloadFile(ValvoroUtil.GetJsonString(downloadArgs, "url"), ValvoroUtil.GetJsonString(downloadArgs, "title"));
                    break;
                case ITSJSEVENT.OPEN_FILE_IN_PPT:
                    OpenFile(JObject.Parse(eventArgs));
                    break;
                case ITSJSEVENT.EXIT_APPLICATION:
                    Application.Current.Shutdown();
                    break;
            }
        }

        private static string GetFilePath(string title)
        {
            return Path.Combine(ValvoroUtil.GetPrepareLessonDir("PrepareLesson"), ValvoroUtil.GetFileNameByTitle(title));
        }

        /// <summary>
        /// 下载文件，返回下载成功的文件路径，失败时为 null
        /// </summary>
        private string DownloadFile(string url, string title)
        {
            // ShowDialog blocks until the download thread closes the window; FilePath is null
            // unless the download finished.
            var downloadWindow = new DownloadWindow(url, GetFilePath(title)) { Owner = this };
            downloadWindow.ShowDialog();
            return downloadWindow.FilePath;
        }

        /// <summary>
        /// 打开课件：本地没有时先下载，doc/docx 用 Word，其余用 PPT
        /// </summary>
        private void OpenFile(JObject args)
        {
            var title = ValvoroUtil.GetJsonString(args, "title");
            var filePath = GetFilePath(title);
            // Thanks to short-circuiting, a download runs only when the file is not found locally,
            // and a failed download (null path) stops the open.
            if (!ValvoroUtil.Exists(filePath) && DownloadFile(ValvoroUtil.GetJsonString(args, "url"), title) == null)
            {
                return;
            }
            var lid = ValvoroUtil.GetJsonString(args, "lid");
            // The lowercase comparison sends, for example, "Plan.DOCX" to Word; ".pptx", ".pdf"
            // and files without an extension all go to OpenPPT.
            var extension = Path.GetExtension(filePath).ToLower();
            var result = extension == ".doc" || extension == ".docx"
                ? OfficeFileHandler.Inst.OpenWord(lid, filePath)
                : OfficeFileHandler.Inst.OpenPPT(lid, filePath);
            // A non-empty result is shown to the user as the error text.
            if (!string.IsNullOrEmpty(result))
            {
                new TipWindow(TipOptions.GetTipOption(TipType.ERROR, result)).Show(this);
            }
        }

        /// <summary>
        /// 主窗口关闭即退出程序（登录窗口仍隐藏在其后）
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
