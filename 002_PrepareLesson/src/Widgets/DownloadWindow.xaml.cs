/*
 * Modal window that downloads one URL to a file on a background thread started by its constructor.
 * The worker streams the response in chunks and keeps checking keepRunning, which the close button
 * clears. downOk is set only when the stream ends without cancellation; otherwise the partial file
 * is deleted. All window actions from the worker, error tips and the final Close, are marshalled
 * through the Dispatcher. The final Close is what releases the caller's ShowDialog, after which
 * FilePath returns the path only when downOk is true.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using PrepareLesson.Managers;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media.Animation;
using PrepareLesson.Widgets.MessageTips;
using PrepareLesson.Widgets.MessageTips.Default;

namespace PrepareLesson.Widgets
{
    /// <summary>
    /// DownloadWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadWindow : Window
    {
        Thread thread;
        private string url;
        private string filePath;
        private DispatcherTimer timer;
        private double startClock;
        private bool finished;
        public bool downOk;
        /// <summary>
        /// Read by the worker before each chunk; setting it false from the UI thread stops the loop
        /// at the next iteration.
        /// </summary>
        private bool keepRunning = true;
        private bool _ShowTips = true;
        public string FilePath
        {
            get
            {
                if (downOk)
                {
                    return filePath;
                }
                return null;
            }
        }
        public DownloadWindow(string url, string filePath,bool showTips = true)
        {
            InitializeComponent();
            this.url = url;
            this.filePath = filePath;
            _ShowTips = showTips;
            startClock = ValvoroUtil.gettime();
            thread = new Thread(DownloadFile);
            // Passes the window itself as the thread argument; DownloadFile reads all its state
            // through this reference.
            thread.Start(this);
        }
        private void StartAnime()
        {
            RotateTransform transform = new RotateTransform(0, 28, 28);
            DoubleAnimation animation = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(10));
            animation.RepeatBehavior = RepeatBehavior.Forever;
            transform.BeginAnimation(RotateTransform.AngleProperty, animation);
        }
        private void DownloadFile(object o)
        {
            var screen = o as DownloadWindow;
            FileStream fs = null;
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = WebRequest.Create(screen.url) as HttpWebRequest;
                request.Method = "GET";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko";
                // -1 means no timeout for getting the response.
                request.Timeout = -1;
                response = request.GetResponse() as HttpWebResponse;
                var contentLen = response.ContentLength;
                fs = new FileStream(screen.filePath, FileMode.Create);
                long totalRead = 0;
                using (Stream stream = response.GetResponseStream())
                {
                    byte[] buffer = new byte[8192];
                    // Reads 8192-byte chunks until Read returns 0 at the end of the stream or
                    // cancellation clears keepRunning.
                    while (screen.keepRunning)
                    {
                        int read = stream.Read(buffer, 0, buffer.Length);
                        // ContentLength is -1 when the server sends no length, so a percentage is
                        // worked out only for positive lengths, e.g. 8192 of 16384 bytes gives 50.
                        if (contentLen != 0)
                        {
                            totalRead += read;
                            if (contentLen > 0)
                            {
                                var per = totalRead * 100.0 / contentLen;
                            }
                        }
                        if (read == 0)
                        {
                            break;
                        }
                        fs.Write(buffer, 0, read);
                    }
                }
                // A cancelled download leaves downOk false even when the loop exited normally, so
                // the finally block deletes the partial file.
                if (screen.keepRunning)
                {
                    screen.downOk = true;
                }
            }
            catch (WebException ex)
            {
                ThreadCache.LogError.Error("download file", ex);
                Console.WriteLine("download file >> " + ex?.ToString());
                // The window can only be touched on its own thread; the status code is 0 when the
                // failure had no HTTP response.
                screen.Dispatcher.BeginInvoke(new Action((() =>
                {
                    int statusCode = 0;
                    if (ex.Response != null)
                    {
                        statusCode = (int)(ex.Response as HttpWebResponse).StatusCode;
                    }
                    ShowErrorTips(statusCode);
                })));
            }
            catch (ThreadAbortException ex)
            {
                ThreadCache.LogError.Error("initiative abort this thread");
                Console.WriteLine("initiative abort this thread");
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error("download file", ex);
                Console.WriteLine("download file >> " + ex);
                screen.Dispatcher.BeginInvoke(new Action((() =>
                {
                    ShowErrorTips();
                })));
            }
            finally
            {
                // The file stream is disposed before the delete, since an open handle would block
                // it; a failed delete is ignored.
                fs?.Dispose();
                response?.Close();
                if (!screen.downOk)
                {
                    try
                    {
                        File.Delete(screen.filePath);
                    }
                    catch { }
                }
                screen.finished = true;
                // Closing the window ends the caller's ShowDialog in every outcome.
                screen.Dispatcher.BeginInvoke(new Action((() =>
                {
                    screen.Close();
                })));
            }
        }

        private void ShowErrorTips(int httpStatusCode = 0)
        {
            var message = "网络异常";
            if (_ShowTips)
            {
                // The tip has no owner, so it can appear even though this window closes right
                // after.
                new TipWindow(TipOptions.GetTipOption(TipType.ERROR, message, Theme.LIGHT, DefaultOptions.TIME, false)).Show();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseCurrentThread();
        }
        /// <summary>
        /// keepRunning is cleared first, so the worker stops at its next chunk even if Abort does
        /// not reach it.
        /// </summary>
        private void CloseCurrentThread()
        {
            keepRunning = false;
            try
            {
                Close();
                thread.Abort();
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error(ex);
                Console.WriteLine("abort this thread");
            }
            finally
            {
                Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }
    }
}
