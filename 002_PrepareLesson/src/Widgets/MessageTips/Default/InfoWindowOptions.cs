/*
 * Tip settings with the info icon: each constructor passes its arguments to DefaultOptions
 * unchanged, then sets IconElement to a new element from IconElements.Info, so every instance owns
 * its own icon.
 */
using BaseCore.Controls;
using System.Windows.Controls;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class InfoWindowOptions : DefaultOptions
	{
		public InfoWindowOptions(string text, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Info;
		}

		public InfoWindowOptions(string text, TipSize size, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, size, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Info;
		}
	}
}
