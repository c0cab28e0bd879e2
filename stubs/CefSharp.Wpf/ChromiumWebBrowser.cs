// 内嵌 Chromium 浏览器控件（CefSharp.Wpf，NuGet 未提供）的替身：不渲染页面，
// 只记下地址、绑定对象与处理器，并按调用方的预期发出加载事件。
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser, IBrowser, IFrame, IDisposable
    {
        private string address;

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        /// <summary>
        /// 设为新的地址即导航到该地址
        /// </summary>
        public string Address
        {
            get
            {
                return address;
            }

            set
            {
                if (value != address)
                {
                    Load(value);
                }
            }
        }

        public bool IsDisposed { get; private set; }

        public IFrame MainFrame => this;

        /// <summary>
        /// 导航到 url：依次发出 FrameLoadStart 与 FrameLoadEnd；已释放时发出 LoadError
        /// </summary>
        public void Load(string url)
        {
            if (IsDisposed)
            {
                LoadError?.Invoke(this, new LoadErrorEventArgs(CefErrorCode.Failed));
                return;
            }
            address = url;
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(url));
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(url));
        }

        public IBrowser GetBrowser()
        {
            return this;
        }

        public void CloseBrowser(bool forceClose)
        {
            Dispose();
        }

        /// <summary>
        /// 替身不执行页面脚本
        /// </summary>
        public Task EvaluateScriptAsync(string script)
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
