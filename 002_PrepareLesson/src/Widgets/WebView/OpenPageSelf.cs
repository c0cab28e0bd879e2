using CefSharp;

namespace PrepareLesson.Widgets.WebView
{
    /// <summary>
    /// 弹出窗口的地址改在当前浏览器中打开
    /// </summary>
    public class OpenPageSelf : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser browser, string targetUrl, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            browser.Load(targetUrl);
            return true;
        }
    }
}
