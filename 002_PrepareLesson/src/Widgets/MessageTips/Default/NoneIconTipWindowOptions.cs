/*
 * Tip settings with no icon: IconElement is null, which makes TipWindow collapse the icon area.
 * The close-button flag passed to DefaultOptions is false whatever isShowCloseButton holds.
 */
using System.Windows;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class NoneIconTipWindowOptions : DefaultOptions
	{
		public NoneIconTipWindowOptions(string text, Theme theme = THEME, double time = TIME,
			bool isShowCloseButton = false) :
			base(text, theme, time, false)
		{
			IconElement = null;
		}

		public NoneIconTipWindowOptions(string text, TipSize size, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) : base(
			text, size, theme, time, false)
		{
			IconElement = null;
		}
	}
}
