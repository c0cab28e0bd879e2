using PrepareLesson.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace PrepareLesson.View
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑：下载新版本安装包并启动安装
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateViewModel viewModel;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.FilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(viewModel.UpgradeUrl).LocalPath));
            viewModel.KeepRunning = true;
            new Thread(DownloadFile) { IsBackground = true }.Start();
        }

        private void DownloadFile()
        {
            try
            {
                var request = WebRequest.Create(viewModel.UpgradeUrl);
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var fs = new FileStream(viewModel.FilePath, FileMode.Create))
                {
                    var contentLen = response.ContentLength;
                    long totalRead = 0;
                    var buffer = new byte[8192];
                    int read;
                    while (viewModel.KeepRunning && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, read);
                        totalRead += read;
                        var per = contentLen > 0 ? totalRead * 100.0 / contentLen : 0;
                        var text = $"已下载 {totalRead / 1024}KB" + (contentLen > 0 ? $"，{per:F0}%" : string.Empty);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            viewModel.ProgValue = per;
                            viewModel.ProgText = text;
                        }));
                    }
                }
                if (!viewModel.KeepRunning)
                {
                    return;
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    viewModel.ProgValue = 100;
                    viewModel.DownOK = true;
                    Process.Start(viewModel.FilePath);
                    Application.Current.Shutdown();
                }));
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error("下载安装包失败", ex);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    viewModel.DownWarnVisibility = Visibility.Visible;
                    viewModel.UpdateProgressBtnText = "关闭";
                }));
            }
        }

        private void BtnProgress_Click(object sender, RoutedEventArgs e)
        {
            viewModel.KeepRunning = false;
            Close();
        }
    }
}
