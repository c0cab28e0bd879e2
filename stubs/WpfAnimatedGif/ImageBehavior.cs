// WpfAnimatedGif 的替身（NuGet 未提供）：只把图片源显示在 Image 上，不播放动画。
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        /// <summary>
        /// 将 source 显示在 image 中（静止的第一帧）
        /// </summary>
        public static void SetAnimatedSource(Image image, ImageSource source)
        {
            image.Source = source;
        }
    }
}
