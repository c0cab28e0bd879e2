// 内嵌 Chromium 浏览器（CefSharp，NuGet 未提供）的替身：浏览器本身是渲染器，不在此重建；
// 这里只有调用方用到的设置、Cookie 管理和事件参数，在 Mono 下也能运行。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum LogSeverity
    {
        Default,
        Verbose,
        Info,
        Warning,
        Error,
        Disable
    }

    public class CefSettings
    {
        public string BrowserSubprocessPath { get; set; }

        public string Locale { get; set; }

        public string CachePath { get; set; }

        public string LogFile { get; set; }

        public LogSeverity LogSeverity { get; set; }

        public bool WindowlessRenderingEnabled { get; set; }

        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public interface IBrowserProcessHandler
    {
    }

    public static class Cef
    {
        private static readonly CookieManager GlobalCookieManager = new CookieManager();

        /// <summary>
        /// Initialize 记下的设置
        /// </summary>
        public static CefSettings Settings { get; private set; }

        /// <summary>
        /// 记下设置；替身不启动浏览器进程，也不写磁盘
        /// </summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            Settings = settings;
            return true;
        }

        /// <summary>
        /// 替身不渲染，无需处理 DPI
        /// </summary>
        public static void EnableHighDPISupport()
        {
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return GlobalCookieManager;
        }
    }

    public class Cookie
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public interface ICookieManager
    {
        Task<List<Cookie>> VisitUrlCookiesAsync(string url, bool includeHttpOnly);

        Task<int> DeleteCookiesAsync(string url, string name);
    }

    /// <summary>
    /// 内存中的 Cookie 存储，按 url 分组
    /// </summary>
    internal class CookieManager : ICookieManager
    {
        private readonly Dictionary<string, List<Cookie>> cookies = new Dictionary<string, List<Cookie>>();

        public Task<List<Cookie>> VisitUrlCookiesAsync(string url, bool includeHttpOnly)
        {
            lock (cookies)
            {
                return Task.FromResult(cookies.TryGetValue(url, out var list) ? list.ToList() : new List<Cookie>());
            }
        }

        public Task<int> DeleteCookiesAsync(string url, string name)
        {
            lock (cookies)
            {
                return Task.FromResult(cookies.TryGetValue(url, out var list) ? list.RemoveAll(c => c.Name == name) : 0);
            }
        }
    }

    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public CefErrorCode ErrorCode { get; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync, BindingOptions options);
    }

    /// <summary>
    /// 按名称保存绑定到页面脚本的对象
    /// </summary>
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        public Dictionary<string, object> Objects { get; } = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
            Objects[name] = objectToBind;
        }
    }

    public interface IWebBrowser
    {
        void Load(string url);
    }

    public interface ILifeSpanHandler
    {
        /// <summary>
        /// 弹出新窗口前调用；返回 true 表示不打开弹出窗口
        /// </summary>
        bool OnBeforePopup(IWebBrowser browser, string targetUrl, out IWebBrowser newBrowser);
    }

    public interface IFrame
    {
        Task EvaluateScriptAsync(string script);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }

        void CloseBrowser(bool forceClose);
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// 替身没有开发者工具，无需关闭
        /// </summary>
        public static void CloseDevTools(IWebBrowser browser)
        {
        }
    }
}
