/*
 * Tip settings with the warning icon: the constructors forward each argument to DefaultOptions,
 * then set IconElement to a new element from IconElements.Warning.
 */
namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class WarningWindowOptions : DefaultOptions
	{
		public WarningWindowOptions(string text, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Warning;
		}

		public WarningWindowOptions(string text, TipSize size, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) : base(
			text, size, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Warning;
		}
	}
}
