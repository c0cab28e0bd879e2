/*
 * Shared tip sizes; Small is the starting Size of every DefaultOptions instance.
 */
using System.Windows;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public sealed class Sizes
	{
		public Sizes()
		{
		}

		public static TipSize Small { get; } = new TipSize(160, 40);

		public static TipSize Medium { get; } = new TipSize(150, 50);


	}
}
