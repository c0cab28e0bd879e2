using Newtonsoft.Json.Linq;
using System.Windows;

namespace PrepareLesson.Widgets.WebView
{
    /// <summary>
    /// Implemented by windows that can be opened from the embedded web page, exposing the window
    /// and the JSON arguments it was opened with.
    /// </summary>
    public interface IRedirectWindow
    {
        Window GetWindow();

        JObject GetArgs();
    }

    /// <summary>
    /// Event names the embedded web page can raise; callers may match them by name, so renaming a
    /// member can break the page link.
    /// </summary>
    public enum ITSJSEVENT
    {
        /// <summary>
        /// 下载文件
        /// </summary>
        DOWNLOAD_FILE, 
        /// <summary>
        /// (web)ppt打开文件
        /// </summary>
        OPEN_FILE_IN_PPT,
        /// <summary>
        /// 退出应用程序
        /// </summary>
        EXIT_APPLICATION,
        /// <summary>
        /// 开始备课
        /// </summary>
        START_TEACHING,
        /// <summary>
        /// 跳转至账号界面
        /// </summary>
        JUMP_ACCOUNT,
        /// <summary>
        /// 跳转至帮助
        /// </summary>
        JUMP_HELP
    }
}
