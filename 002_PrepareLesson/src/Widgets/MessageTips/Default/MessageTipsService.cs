using CommonServiceLocator;

namespace PrepareLesson.Widgets.MessageTips.Default
{
    /// <summary>
    /// 消息通知框主题
    /// </summary>
    public enum Theme
    {
        /// <summary>
        /// 亮色
        /// </summary>
        LIGHT,
        /// <summary>
        /// 暗色
        /// </summary>
        DRAK
    }

    /// <summary>
    /// 消息通知框类型
    /// </summary>
    public enum TipType
    {
        /// <summary>
        /// 空
        /// </summary>
        NONE,
        /// <summary>
        /// 提醒
        /// </summary>
        INFO,
        /// <summary>
        /// 成功
        /// </summary>
        SUCCESS,
        /// <summary>
        /// 询问
        /// </summary>
        QUESTION,
        /// <summary>
        /// 错误
        /// </summary>
        ERROR,
        /// <summary>
        /// 警告
        /// </summary>
        WARNING,
        /// <summary>
        /// 加载
        /// </summary>
        LOADING
    }
}
