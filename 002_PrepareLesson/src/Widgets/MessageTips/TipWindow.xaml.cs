/*
 * Pop-up tip window. The constructor sizes the window from a rough character-count estimate of the
 * text, inserts line breaks, binds the TipOption as DataContext and mounts the icon. Callers then
 * place it with Show or ShowDialog, either at a position or centred on a container window. A
 * DispatcherTimer closes it after TipOption.Time milliseconds.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace PrepareLesson.Widgets.MessageTips
{
	/// <summary>
	/// TipWindow.xaml 的交互逻辑
	/// </summary>
	public partial class TipWindow : Window
	{
		public TipOption TipOption { get; set; }

		/// <summary>
		/// Runs when the close button is clicked. The default does nothing, so the button closes
		/// nothing until the owner assigns a handler.
		/// </summary>
		public Action CloseTip = () => { };

		private readonly DispatcherTimer _closeDispatcherTimer;

		/// <summary>
		/// 图片区域宽度
		/// </summary>
		private const double ICONBORDERWIDTH = 31;


		private readonly Thickness MARGIN = new Thickness(15, 13, 15, 13);

		/// <summary>
		/// 单行文本最大长度
		/// </summary>
		private const int TEXTLENGTHINONEROW = 15;

		public TipWindow(TipOption option)
		{
			TipOption = option;

			// Measured on the unwrapped text, before WrapText adds newline characters that would
			// count toward the length.
			var textSize = CalculateSize(option.Text, option.FontSize);

			// Example: 20 characters at font size 14 give 210 by 28, so width becomes max(option
			// width, 210+31+15+15=271) and height becomes max(option height, 28+13+13=54).
			var tipWindowWidth = Math.Max(option.Width, textSize.Width + ICONBORDERWIDTH + MARGIN.Left + MARGIN.Right);

			var tipWindowHeight = Math.Max(option.Height, textSize.Height + MARGIN.Top + MARGIN.Bottom);

			//重新赋值
			this.TipOption.Size = new TipSize(tipWindowWidth, tipWindowHeight);

			this.TipOption.Text = WrapText(option.Text);

			DataContext = TipOption;

			this._closeDispatcherTimer = new DispatcherTimer();

			this._closeDispatcherTimer.Tick += CloseDispatcherTimer_Tick;

			// Named elements such as IconBorder and CloseBtn exist only after InitializeComponent,
			// so the steps below must come after it.
			InitializeComponent();

			IconBorder.Child = null;

			IconBorder.Child = TipOption.IconElement;

			//如果设置为空,则隐藏
			if (TipOption.IconElement == null)
			{
				IconBorder.Visibility = Visibility.Collapsed;
			}

			this.CloseBtn.Visibility = option.IsShowCloseButton ? Visibility.Visible : Visibility.Collapsed;

		}

		/// <summary>
		/// Window.Show()
		/// </summary>
		private new void Show()
		{
		}

		/// <summary>
		/// Window.ShowDialog()
		/// </summary>
		private new void ShowDialog()
		{
		}

		/// <summary>
		/// Show
		/// </summary>
		public void Show(Window container)
		{
			// Centres the tip: a container at Top 100 with height 600 and a tip height of 54 gives
			// 100 + (600 - 54) / 2 = 373.
			var top = container.Top + (container.ActualHeight - TipOption.Height) / 2;

			var left = container.Left + (container.ActualWidth - TipOption.Width) / 2;

			Show(top, left);
		}

		/// <summary>
		/// Show
		/// </summary>
		public void Show(double top, double left)
		{
			Show(top, left, false);
		}

		/// <summary>
		/// ShowDialog
		/// </summary>
		public void ShowDialog(Window container)
		{
			var top = container.Top + (container.ActualHeight - TipOption.Height) / 2;

			var left = container.Left + (container.ActualWidth - TipOption.Width) / 2;

			ShowDialog(top, left);
		}

		/// <summary>
		/// ShowDialog
		/// </summary>
		public void ShowDialog(double top, double left)
		{
			Show(top, left, true);
		}

		/// <summary>
		/// Show
		/// </summary>
		/// <param name="top"></param>
		/// <param name="left"></param>
		/// <param name="isModal"></param>
		private void Show(double top, double left, bool isModal)
		{
			Top = top;

			Left = left;

			// A Time of zero or less skips the timer, so the window stays open until it is closed
			// some other way.
			if (TipOption.Time > 0)
			{
				_closeDispatcherTimer.Interval = TimeSpan.FromMilliseconds(TipOption.Time);

				_closeDispatcherTimer.Start();
			}


			if (isModal)
			{
				// ShowDialog runs a nested message loop, so the timer started above can still tick
				// and close the dialog.
				base.ShowDialog();
			}
			else
			{
				base.Show();
			}
		}

		private void CloseDispatcherTimer_Tick(object sender, EventArgs e)
		{
			Close();

			_closeDispatcherTimer.Stop();
		}


		/// <summary>
		/// 计算文本尺寸
		/// </summary>
		/// <param name="text"></param>
		/// <param name="fontSize"></param>
		/// <returns></returns>
		private Size CalculateSize(string text, double fontSize)
		{
			var textLength = Math.Min(text.Length, TEXTLENGTHINONEROW);

			var width = textLength * fontSize;

			var height = Math.Ceiling((text.Length * 1.0) / TEXTLENGTHINONEROW) * fontSize;

			return new Size(width, height);
		}

		/// <summary>
		/// 处理文本换行
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private string WrapText(string text)
		{
			var newLine = "\n";

			// The step is 16 because each insert lengthens the text by one. For 40 characters,
			// breaks go after 15 and 30, leaving rows of 15, 15 and 10.
			for (var i = TEXTLENGTHINONEROW; i < text.Length; i = i + TEXTLENGTHINONEROW + 1)
			{
				text = text.Insert(i, newLine);
			}

			return text;
		}


		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			CloseTip();
		}
	}
}
