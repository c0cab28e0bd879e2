/*
 * Base class for the per-icon tip settings. Property initializers set the defaults: 14-point font,
 * corner radius 5, Sizes.Small and 3000 ms. A constructor then overwrites the text, theme, time
 * and close-button flag, and a subclass constructor picks IconElement. GetOptions copies
 * everything into a fresh TipOption for TipWindow, taking the brushes from Theme through
 * Backgrounds and Foregrounds.
 */
using System.Windows;
using System.Windows.Media;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	/// <summary>
	/// TipWindow默认配置
	/// </summary>
	public abstract class DefaultOptions
	{
		/// <summary>
		/// 默认背景色
		/// </summary>
		public static Brush DefaultBackground { get; } = Backgrounds.Light;

		/// <summary>
		/// 默认主题
		/// </summary>
		public const Theme THEME = Theme.LIGHT;

		/// <summary>
		/// 默认自动关闭时间
		/// </summary>
		public const double TIME = 3000;

		/// <summary>
		/// 默认前景色
		/// </summary>
		public static Brush DefaultForeground { get; } = Foregrounds.Dark;

		public Brush Background { get; set; } = DefaultBackground;

		public Brush Foreground { get; set; } = DefaultForeground;

		public CornerRadius CornerRadius { get; set; } = new CornerRadius(5);

		public double FontSize { get; set; } = 14;

		public double Time { get; set; } = TIME;

		public TipSize Size { get; set; } = Sizes.Small;

		/// <summary>
		/// Size stays Sizes.Small here, because the property initializers run before this body.
		/// </summary>
		public DefaultOptions(string text, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false)
		{
			Text = text;

			Theme = theme;

			Time = time;

			IsShowCloseButton = isShowCloseButton;
		}

		public DefaultOptions(string text, TipSize size, Theme theme = THEME, double time = TIME,
			bool isShowCloseButton = false)
		{
			Text = text;

			Size = size;

			Theme = theme;

			Time = time;

			IsShowCloseButton = isShowCloseButton;
		}

		public Theme Theme { get; set; }

		public string Text { get; set; }

		public bool IsShowCloseButton { get; set; }

		public UIElement IconElement { get; set; }

		/// <summary>
		/// Each call builds a new TipOption, so TipWindow can resize and rewrap it without changing
		/// these settings. The IconElement reference is passed on as is, not rebuilt.
		/// </summary>
		public TipOption GetOptions()
		{
			var back = Backgrounds.GetBackground(Theme);

			var fore = Foregrounds.GetForeground(Theme);

			return new TipOption()
			{
				Background = back,
				CornerRadius = CornerRadius,
				FontSize = FontSize,
				Foreground = fore,
				Text = Text,
				Time = Time,
				Size = Size,
				IconElement = IconElement,
				IsShowCloseButton = IsShowCloseButton
			};
		}
	}
}
