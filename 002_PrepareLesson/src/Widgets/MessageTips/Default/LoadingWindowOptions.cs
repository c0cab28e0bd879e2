/*
 * Tip settings with the animated loading icon: the constructors forward their arguments to
 * DefaultOptions, then build a new GIF image through IconElements.GetLoadingIconElement. With the
 * default 3000 ms, this tip closes itself like any other.
 */
using BaseCore.Controls;
using System.Windows.Controls;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class LoadingWindowOptions : DefaultOptions
	{
		public LoadingWindowOptions(string text, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.GetLoadingIconElement(theme);
		}

		public LoadingWindowOptions(string text, TipSize size, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, size, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.GetLoadingIconElement(theme);
		}
	}
}
