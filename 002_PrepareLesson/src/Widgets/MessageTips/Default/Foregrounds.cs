/*
 * Maps a tip theme to one of two shared static text brushes: LIGHT gives Light, DRAK gives Dark,
 * and any other value falls back to DefaultOptions.DefaultForeground, which is Dark.
 */
using System.Windows.Media;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public sealed class Foregrounds
	{
		public static Brush Dark { get; } =
			new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));

		public static Brush Light { get; } =
			new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));

		public static Brush GetForeground(Theme theme)
		{
			switch (theme)
			{
				case Theme.LIGHT:
					return Light;

				case Theme.DRAK:
					return Dark;

				default:
					return DefaultOptions.DefaultForeground;
			}
		}
	}
}
