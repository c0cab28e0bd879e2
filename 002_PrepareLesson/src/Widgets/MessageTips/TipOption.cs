using System.Windows;
using System.Windows.Media;

namespace PrepareLesson.Widgets.MessageTips
{
	/// <summary>
	/// TipWindow 绑定的外观与内容
	/// </summary>
	public class TipOption
	{
		public Brush Background { get; set; }

		public Brush Foreground { get; set; }

		public CornerRadius CornerRadius { get; set; }

		public double FontSize { get; set; }

		public string Text { get; set; }

		/// <summary>
		/// 自动关闭时间（毫秒）
		/// </summary>
		public double Time { get; set; }

		public TipSize Size { get; set; }

		public UIElement IconElement { get; set; }

		public bool IsShowCloseButton { get; set; }

		public double Width => Size.Width;

		public double Height => Size.Height;
	}

	public class TipSize
	{
		public TipSize(double width, double height)
		{
			Width = width;
			Height = height;
		}

		public double Width { get; }

		public double Height { get; }
	}
}
