/*
 * Tip settings with the error icon: both constructors forward every argument to DefaultOptions,
 * then set IconElement to a new element from IconElements.Error.
 */
namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class ErrorWindowOptions : DefaultOptions
	{
		public ErrorWindowOptions(string text, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Error;
		}

		public ErrorWindowOptions(string text, TipSize size, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) : base(
			text, size, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Error;
		}
	}
}
