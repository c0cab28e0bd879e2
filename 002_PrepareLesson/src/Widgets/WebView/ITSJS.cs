using System;
using System.Windows;

namespace PrepareLesson.Widgets.WebView
{
    /// <summary>
    /// 绑定到网页脚本的对象（window.ITSJS）：页面调用 messageClient，在宿主窗口的线程上发出事件
    /// </summary>
    public class ITSJS
    {
        private readonly Window window;

        public ITSJS(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// 页面发来的事件（事件名，参数）
        /// </summary>
        public event Action<string, string> OnITSJSGeneralEvent;

        public void messageClient(string eventName, string eventArgs)
        {
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                OnITSJSGeneralEvent?.Invoke(eventName, eventArgs);
            }));
        }
    }
}
