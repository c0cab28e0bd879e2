/*
 * Tip settings with the question icon: both constructors forward their arguments to
 * DefaultOptions, then assign a new element from IconElements.Question as IconElement.
 */
using System.Windows;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class QuestionWindowOptions : DefaultOptions
	{
		public QuestionWindowOptions(string text, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) :
			base(text, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Question;
		}

		public QuestionWindowOptions(string text, TipSize size, Theme theme = THEME, double time = TIME, bool isShowCloseButton = false) : base(text
			, size, theme, time, isShowCloseButton)
		{
			IconElement = IconElements.Question;
		}
	}
}
