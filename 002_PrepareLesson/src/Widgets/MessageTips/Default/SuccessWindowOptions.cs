/*
 * Tip settings with the success icon: the constructors forward every argument to DefaultOptions,
 * then set IconElement to a new element from IconElements.Success.
 */
namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class SuccessWindowOptions : DefaultOptions
	{
		public SuccessWindowOptions(string text, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Success;
		}

		public SuccessWindowOptions(string text, TipSize size, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) : base(
			text, size, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Success;
		}
	}
}
