/*
 * Turns a tip type plus its text into a finished TipOption. Each overload switches on TipType,
 * constructs the matching DefaultOptions subclass and returns its GetOptions result. The overload
 * that takes a TipSize sets the size, while the other keeps Sizes.Small. Any type outside the
 * listed cases is handled like NONE, with no icon and no close button.
 */
using System.Windows;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public class TipOptions
	{
		/// <summary>
		/// For example, GetTipOption(TipType.ERROR, "Saved", Sizes.Medium) yields the error icon,
		/// the LIGHT theme's brushes, 3000 ms and Sizes.Medium; TipWindow may later enlarge that
		/// size to fit the text.
		/// </summary>
		public static TipOption GetTipOption(TipType type, string text, TipSize size, Theme theme = Theme.LIGHT,
			double time = DefaultOptions.TIME, bool isShowCloseButton = false)
		{
			switch (type)
			{
				case TipType.NONE:
					return new NoneIconTipWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();

				case TipType.INFO:
					return new InfoWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();

				case TipType.SUCCESS:
					return new SuccessWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();

				case TipType.QUESTION:
					return new QuestionWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();

				case TipType.ERROR:
					return new ErrorWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();

				case TipType.WARNING:
					return new WarningWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();
				case TipType.LOADING:
					return new LoadingWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();

				default:
					return new NoneIconTipWindowOptions(text, size, theme, time, isShowCloseButton).GetOptions();
			}
		}

		/// <summary>
		/// Same mapping without a size argument; theme defaults to LIGHT, the same value as
		/// DefaultOptions.THEME.
		/// </summary>
		public static TipOption GetTipOption(TipType type, string text, Theme theme = Theme.LIGHT, double time = DefaultOptions.TIME,
			bool isShowCloseButton = false)
		{
			switch (type)
			{
				case TipType.NONE:
					return new NoneIconTipWindowOptions(text, theme, time, isShowCloseButton).GetOptions();

				case TipType.INFO:
					return new InfoWindowOptions(text, theme, time, isShowCloseButton).GetOptions();

				case TipType.SUCCESS:
					return new SuccessWindowOptions(text, theme, time, isShowCloseButton).GetOptions();

				case TipType.QUESTION:
					return new QuestionWindowOptions(text, theme, time, isShowCloseButton).GetOptions();

				case TipType.ERROR:
					return new ErrorWindowOptions(text, theme, time, isShowCloseButton).GetOptions();

				case TipType.WARNING:
					return new WarningWindowOptions(text, theme, time, isShowCloseButton).GetOptions();
				case TipType.LOADING:
					return new LoadingWindowOptions(text, theme, time, isShowCloseButton).GetOptions();

				default:
					return new NoneIconTipWindowOptions(text, theme, time, isShowCloseButton).GetOptions();


			}
		}


	}
}
