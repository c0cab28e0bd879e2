/*
 * Builds the icon elements shown in a tip. The Error, Info, Question, Success and Warning getters
 * each create a new tinted SVG image from a packed resource, and GetLoadingIconElement creates an
 * Image that plays an animated GIF. A new element per call matters because a WPF element can have
 * only one visual parent, so two tips cannot share one icon instance.
 */
using BaseCore.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace PrepareLesson.Widgets.MessageTips.Default
{
	public sealed class IconElements
	{
		/// <summary>
		/// Every read returns a new element, so read it once per tip.
		/// </summary>
		public static UIElement Error
		{
			get
			{
				var svgimg = new CustomSVGImage()
				{
					Source = "/PrepareLesson;component/Widgets/MessageTips/icons/error.svg",
					OverrideColor = (Color)ColorConverter.ConvertFromString("#ed4216")
				};

				return svgimg;
			}
		}

		public static UIElement Info
		{
			get
			{
				var svgimg = new CustomSVGImage()
				{
					Source = "/PrepareLesson;component/Widgets/MessageTips/icons/info.svg",
					OverrideColor = (Color)ColorConverter.ConvertFromString("#2b85e4")
				};

				return svgimg;
			}
		}

		public static UIElement GetLoadingIconElement(Theme theme)
		{
			var image = new Image();
			var bitmapimage = new BitmapImage();

			// UriSource has to be set between BeginInit and EndInit, and EndInit applies it.
			bitmapimage.BeginInit();
			bitmapimage.UriSource = new Uri("/Core/Windows/MessageTips/icons/loading.gif", UriKind.Relative);
			bitmapimage.EndInit();

			// WpfAnimatedGif drives the frames; a plain Image Source would show only the first
			// frame of the GIF.
			WpfAnimatedGif.ImageBehavior.SetAnimatedSource(image, bitmapimage);

			return image;

		}

		public static UIElement Question
		{
			get
			{
				var svgimg = new CustomSVGImage()
				{
					Source = "/PrepareLesson;component/Widgets/MessageTips/icons/question.svg",
					OverrideColor = (Color)ColorConverter.ConvertFromString("#ff9901")
				};

				return svgimg;
			}
		}

		public static UIElement Success
		{
			get
			{
				var svgimg = new CustomSVGImage()
				{
					Source = "/PrepareLesson;component/Widgets/MessageTips/icons/success.svg",
					OverrideColor = (Color)ColorConverter.ConvertFromString("#39c0ba")
				};

				return svgimg;
			}
		}

		public static UIElement Warning
		{
			get
			{
				var svgimg = new CustomSVGImage()
				{
					Source = "/PrepareLesson;component/Widgets/MessageTips/icons/warning.svg",
					OverrideColor = (Color)ColorConverter.ConvertFromString("#ffa400")
				};

				return svgimg;
			}
		}
	}
}
