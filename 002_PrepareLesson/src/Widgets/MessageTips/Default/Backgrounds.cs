/*
 * Maps a tip theme to one of two shared static background brushes: LIGHT gives Light, DRAK gives
 * Dark, and any other value falls back to DefaultOptions.DefaultBackground, which is Light.
 */
using System.Windows.Media;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public sealed class Backgrounds
	{
		public static Brush Dark { get; } =
			new SolidColorBrush((Color)ColorConverter.ConvertFromString("#99000000"));

		public static Brush Light { get; } =
			new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));

		public static Brush GetBackground(Theme theme)
		{
			switch (theme)
			{
				case Theme.LIGHT:
					return Light;

				case Theme.DRAK:
					return Dark;

				default:
					return DefaultOptions.DefaultBackground;
			}
		}
	}
}
