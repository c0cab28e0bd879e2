/*
 * Drives the embedded-browser QR-code login. The constructor subscribes to messenger channels,
 * exposes an `ITSJS` bridge object to page script, and starts loading a fixed login address. A
 * page-raised "ticket-login" event is forwarded on "WebLogin_Login". A non-empty name arriving on
 * "LoginWebWindow_LoginSucced" stores `TeacherName`, closes this window and opens the main window.
 * Load start, end and error events drive a loading panel, re-inject a focus listener into the
 * page, and report network failures through the messenger.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using CefSharp;
using GalaSoft.MvvmLight.Messaging;
using PrepareLesson.Core;
using PrepareLesson.Managers;
using PrepareLesson.Widgets.WebView;

namespace PrepareLesson.View
{
    /// <summary>
    /// LoginWebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWebWindow : Window

    {
        #region LoadUrl
        /// <summary>
        /// Built once, when the type is first used, from `DatabaseTunnel` values. The service
        /// address is URL-encoded into the sign-in address, and that whole result is encoded again
        /// as the `url` parameter of the logout endpoint. The browser therefore first reaches
        /// logout, which receives the sign-in address as its `url` parameter.
        /// </summary>
        private static readonly string WebLoginUrl = DatabaseTunnel.Inst.ApiUrl + "/ibook/users/logout?url=" + HttpUtility.UrlEncode("https://sso.lesson-portal.example/login?dialogTheme=true&loginStyle=3&service=" + HttpUtility.UrlEncode(DatabaseTunnel.Inst.LectureUrl + "/login.html?type=qrcode"));
        #endregion Url

        /// <summary>
        /// Stays empty unless `LoginSucced` gets a non-empty name. `LoginWindow` reads it after
        /// `ShowDialog` returns to decide whether to show itself again.
        /// </summary>
        public string TeacherName = "";
        public LoginWebWindow()
        {
            InitializeComponent();

            // Registered before anything is loaded so a success message cannot be missed. The
            // Unloaded handler below removes this and any other registration for this window.
            Messenger.Default.Register<string>(this, "LoginWebWindow_LoginSucced", LoginSucced);
            Messenger.Default.Send(string.Empty, "WebLogin_Reset");
            // Page script reaches this object as `window.ITSJS`, both for the ticket event and for
            // the focus messages injected in `AddTextboxFocusedListener`.
            var itsJs = new ITSJS(this);
            itsJs.OnITSJSGeneralEvent += OnITSJSGeneralEvent;
            LoginWebBrowser.JavascriptObjectRepository.Register(
                 "ITSJS",
                 itsJs,
                 false,
                 BindingOptions.DefaultBinder);
            LoginWebBrowser.LifeSpanHandler = new OpenPageSelf();
            // Needs the `ITSJS` registration above to be in place first, so the page finds it when
            // it loads.
            LoadLoginPage();

            Unloaded += (sender, args) =>
            {
                Messenger.Default.Unregister(this);
            };
        }

        /// <summary>
        /// Only "ticket-login" is acted on, and its argument is passed through unchanged. Every
        /// other event name is ignored.
        /// </summary>
        private void OnITSJSGeneralEvent(string eventName, string eventArgs)
        {
            if (eventName == "ticket-login")
            {
                Messenger.Default.Send(eventArgs, "WebLogin_Login");
            }
        }

        /// <summary>
        /// 登录成功
        /// </summary>
        /// <param name="teacherName"></param>
        private void LoginSucced(string teacherName)
        {
            ThreadCache.LogInfo.Info("登录信息：" + teacherName);
            // An empty name is only logged. The window stays open and `TeacherName` stays empty,
            // so the caller will show its own login window again.
            if (string.IsNullOrEmpty(teacherName))
            {
                ThreadCache.LogInfo.Info("登录失败！" + teacherName);
                return;
            }

            TeacherName = teacherName;
            // `BeginInvoke` puts the window switch on the UI thread whichever thread delivered the
            // message. The main window is created before `Close` runs the blocking logout and
            // closes this window, and it is then shown modally from the same callback.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var mainWindow = new PrepareLessonWindow();
                Close();
                mainWindow.ShowDialog();
            }));
            
        }

        private void LoginWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Uses the Win32 handle of the now-created window so that it comes to the front when it
        /// opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SetForegroundWindow(helper.Handle);
        }

        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern int PostMessage(uint hWnd, uint Msg, int wParam, int lParam);

        #region 页面按钮事件

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// This hides Window.Close, so every close made through this class first waits
        /// synchronously for LogoutAsync. If the first logout throws, it is tried once more, a
        /// second failure is logged, and base.Close runs at that point.
        /// </summary>
        private void Close()
        {
            try
            {
                Account.Inst.LogoutAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error("退出问题：" + ex.Message);
                try
                {
                    Account.Inst.LogoutAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                }
                catch (Exception retryEx)
                {
                    ThreadCache.LogError.Error("退出问题：" + retryEx.Message);
                }
                base.Close();
            }

            base.Close();
        }
        #endregion 页面按钮事件

        private void DestroyCef()
        {
            if (LoginWebBrowser.IsDisposed == false)
            {
                WebBrowserExtensions.CloseDevTools(LoginWebBrowser);

                LoginWebBrowser.GetBrowser().CloseBrowser(true);

                LoginWebBrowser.Dispose();
            }
        }

        /// <summary>
        /// CefSharp raises frame events off the UI thread, so the panel change is queued through
        /// the Dispatcher.
        /// </summary>
        private void LoginWebBrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LodingPanel.Visibility = Visibility.Visible;
            }));
        }

        private void LoginWebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LodingPanel.Visibility = Visibility.Hidden;
            }));
            // Runs after every frame load ends, so inputs on each newly loaded page get the focus
            // handler attached again.
            AddTextboxFocusedListener();
        }

        private void LoginWebBrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Aborted loads are skipped without an error message. Any other error code shows the
            // network message.
            if (e.ErrorCode == CefErrorCode.Aborted)
            {
                return;
            }

            ShowErrorMessage("请求失败，请检查您的网络连接");
        }

        /// <summary>
        /// This window shows no text itself. The message is published for whoever listens on
        /// "WebLogin_ShowErrorMessage".
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            Messenger.Default.Send(message, "WebLogin_ShowErrorMessage");
        }

        private void AddTextboxFocusedListener()
        {
            // Attaches an onfocus handler to each text or password input found at evaluation time.
            // The handler calls `ITSJS.messageClient` with "web-login-textbox-focused" only if the
            // bridge object can be read.
            var script = @"var inputs = document.getElementsByTagName('input')
                                    for (var i = 0; i < inputs.length; i++) {
                                        if (inputs[i].type === 'text' || inputs[i].type === 'password') {
                                            inputs[i].onfocus = () => {
                                                let jsdk
                                                try {
                                                    jsdk = window.ITSJS
                                                } catch (e) {
                                                    console.error(e)
                                                }
                                                if (jsdk) {
                                                    jsdk.messageClient('web-login-textbox-focused', '')
                                                }
                                            }
                                        }
                                    }";
            // Evaluated in the main frame only. The null-conditional chain skips the call when the
            // browser or its main frame is not available yet.
            LoginWebBrowser?.GetBrowser()?.MainFrame?.EvaluateScriptAsync(script);
        }

        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            // Sends the same reset as the constructor before reloading, so reload starts from the
            // same state as opening the window.
            Messenger.Default.Send(string.Empty, "WebLogin_Reset");
            LoadLoginPage();
        }

        private void LoadLoginPage()
        {
            // Assigning an `Address` equal to the current one is not a change and would not
            // navigate, so an explicit `Load` is needed to force a reload in that case.
            if (LoginWebBrowser.Address == WebLoginUrl)
            {
                LoginWebBrowser.Load(WebLoginUrl);
            }
            else
            {
                LoginWebBrowser.Address = WebLoginUrl;
            }
        }
    }
}
