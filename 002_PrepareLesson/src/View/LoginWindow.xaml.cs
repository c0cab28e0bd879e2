/*
 * Runs the account login window, with password and SMS-code modes selected by `loginType` (1 and
 * 2). The constructor restores the saved user name and "remember password" state, decrypts any
 * stored password, runs the upgrade check, and may start an automatic login. `LoginImpl` validates
 * the fields and calls `DatabaseTunnel.Inst.UserLogin`. On success it hides this window, saves
 * credentials if asked, and opens the main window modally. The QR option hides this window while
 * `LoginWebWindow` runs. The SMS button sends a code on a pool thread and runs a 59-second
 * countdown on the button.
 */
using BaseCore.Controls;
using HandleInstallAction;
using GalaSoft.MvvmLight.Messaging;
using PrepareLesson.Managers;
using PrepareLesson.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PrepareLesson.View
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Mirrors the "remember password" checkbox. It is loaded from the "loginSave" setting and
        /// written back on every click of the checkbox.
        /// </summary>
        private bool _RecodPassword;
        private string _UserName = string.Empty;
        private string _Password = string.Empty;
        /// <summary>
        /// 1 means password login and 2 means SMS verification-code login. It changes only in
        /// `ChangeLoginType_Click`.
        /// </summary>
        private int loginType = 1;
        #region 构造函数
        public LoginWindow()
        {
            InitializeComponent();
            // If the stored text does not parse as a bool, `TryParse` leaves `_RecodPassword`
            // false.
            bool.TryParse(ValvoroUtil.ReadOrSaveByReg("loginSave", "false"), out _RecodPassword);
            this.RecodPassword.IsChecked = _RecodPassword;
            this.UserNameTextBox.Text = ValvoroUtil.GetProfileString("userName");
            loginType = 1;
            this.BtnVerificationCode.IsEnabled = true;
            this.PassWordTypeButtom.IsDefault = true;
            this.PassWordStackPanel.Visibility = Visibility.Visible;
            this.DynamicCodeStackPanel.Visibility = Visibility.Hidden;
            
            if (_RecodPassword)
            {
                // `UnprotectPassword` returns values that are not base64 or fail to decrypt
                // unchanged, so a stored value it cannot decrypt is placed in the box as-is.
                this.PasswordTextBox.Password = UnprotectPassword(ValvoroUtil.GetProfileString("password"));
            }

            
            var vm = new UpdateViewModel();
            // If a new version exists and PowerPoint or Word processes are running, the user must
            // confirm before the update window opens, and Cancel shuts the application down.
            // Without those processes the update window opens without asking.
            if (vm.CheckSoftUpgrade())
            {
                // 有新版本的时候
                var pptProcess = Process.GetProcessesByName("POWERPNT");
                var wordProcess = Process.GetProcessesByName("WINWORD");
                var isPPTRunning = pptProcess.Length > 0;
                var isWordRunning = wordProcess.Length > 0;
                if (isPPTRunning || isWordRunning)
                {
                    if (MessageBox.Show($"发现新版本，更新前会关闭所有的ppt/word文件，请确保文件已保存，避免数据丢失！确定要更新版本吗？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    {
                        var win = new UpdateWindow
                        {
                            viewModel = vm,
                            DataContext = vm
                        };
                        win.ShowDialog();
                    }
                    else
                    {
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    var win = new UpdateWindow
                    {
                        viewModel = vm,
                        DataContext = vm
                    };
                    win.ShowDialog();
                }
            }

            // Auto-login needs "remember password" on and a numeric timestamp no more than 7 days
            // old. For example, a timestamp that converts to a time 6 days ago gives +7 days,
            // which is later than now, so login starts. One that converts to 8 days ago does not.
            if (_RecodPassword) 
            {
                var lastLoginTime = ValvoroUtil.ReadOrSaveByReg("lastLoginTime", "");
                if (!string.IsNullOrEmpty(lastLoginTime) && long.TryParse(lastLoginTime, out var timeStamp))
                {
                    // `LoginImpl` is async void, so the constructor does not wait for it. The form
                    // fields restored above supply the credentials, and `true` keeps the saved
                    // timestamp from being refreshed.
                    if (DateTimeHelper.ToDateTime(timeStamp).AddDays(7) >= DateTime.Now)
                    {
                        //自动登录
                        LoginImpl(true);
                    }
                }
            }
        }
		#endregion 构造函数
		#region 页面按钮事件
		private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                WindowState = WindowState.Minimized;
            }

            return;
        }

        /// <summary>
        /// Shuts down the whole application rather than only closing this window.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }
        #endregion 页面按钮事件

		private void LoginWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();

            return;
        }
        /// <summary>
        /// 页面登录事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginImpl();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo((sender as Hyperlink).NavigateUri.AbsoluteUri));
        }

        /// <summary>
        /// 扫码登录：隐藏本窗口，网页登录窗口关闭且未登录时再显示
        /// </summary>
        private void WebLogin_Click(object sender, RoutedEventArgs e)
        {
            // After the modal web window returns, an empty `TeacherName` means no login succeeded
            // there, so this window comes back. Otherwise it stays hidden.
            this.Hide();
            var loginWebWindow = new LoginWebWindow();
            loginWebWindow.ShowDialog();
            if (string.IsNullOrEmpty(loginWebWindow.TeacherName))
            {
                this.Show();
            }
        }

        /// <summary>
        /// Reads the fields for the current mode, checks for empty input, and disables the button
        /// while awaiting the server. Failures are reported in `ErrorMessageBox`. On success the
        /// window is hidden and the main window is shown modally from here.
        /// </summary>
        private async void LoginImpl(bool isAutoLogin = false)
        {
			_UserName = UserNameTextBox.Text;
			_Password = PasswordTextBox.Password;
			if (this.loginType == 2)
			{
				_UserName = this.PhoneTextBox.Text;
				_Password = this.VerificationCode.Text;
			}

			if (string.IsNullOrEmpty(_UserName))
            {
                var tips = loginType == 2 ? "请填写手机号" : "请填写手机号/邮箱/用户名";
                ShowErrorMessage(tips);
                return;
            }

            if (string.IsNullOrEmpty(_Password))
            {

                // Only types 1 and 2 exist, so the final "不能为空" branch is reached only if
                // `loginType` holds another value.
                var tips = loginType == 1 ? "请输入密码" : (loginType == 2 ? "请输入验证码" : "不能为空");
                ShowErrorMessage(tips);
                return;
            }

            if (loginType == 2)
            {
                // The server tells an SMS login apart by this suffix. For example, a phone value
                // "p" is sent as "p,captcha" with the code as the password.
                _UserName += ",captcha";
            }

            // The original caption is kept so the finally block can restore it on both the success
            // and the failure path.
            var buttonText = BtnLogin.Text;
            BtnLogin.Text = "登录中...";
            BtnLogin.IsEnabled = false;
            ClearErrorMessage();

            string errorMsg = string.Empty;
            Tuple<bool, string> result;
            try
            {
                result = await DatabaseTunnel.Inst.UserLogin(_UserName, _Password, this.loginType);
			}
			catch(Exception ex)
            {
                ShowErrorMessage("登录失败");
                Console.WriteLine(ex.Message);
                ThreadCache.LogError.Error(ex);
                return;
            }
            finally
            {
                // Runs even on the exception path's return, so the button is usable again. The
                // code field is cleared after every attempt.
                this.VerificationCode.Text = "";
				this.BtnLogin.IsEnabled = true;
				BtnLogin.Text = buttonText;
			}

            // `Item1` is the success flag and `Item2` the server's message. An empty message falls
            // back to a text chosen by mode.
            if (result.Item1 == false)
            {
                errorMsg = result.Item2;
                if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = loginType == 1 ? "用户名或密码错误" : (loginType == 2 ? "手机号或验证码错误" : "登录失败");
                }
                ShowErrorMessage(errorMsg);
                return;
            }
            this.Hide();
            // Credentials are saved only for password logins. With "remember password" off, the
            // password box is emptied instead.
            if (this.loginType == 1)
			{
				if (_RecodPassword)
				{
					ValvoroUtil.SetProfileString("userName", _UserName);
					ValvoroUtil.SetProfileString("password", ProtectPassword(_Password));
					// An automatic login keeps the stored timestamp, so the 7-day window is
					// counted from the last manual login.
					if (!isAutoLogin)
					{
						ValvoroUtil.SetProfileString("lastLoginTime", DateTimeHelper.GetTimeStamp());
					}
				}
				else
				{
					PasswordTextBox.Password = string.Empty;
				}
			}
			// `ShowDialog` blocks here until the main window closes. This window is its Owner and
			// stays hidden meanwhile.
			var mainWindow = new PrepareLessonWindow { Owner = this };
			mainWindow.ShowDialog();

            return;
        }

        /// <summary>
        /// Encrypts with Windows DPAPI for the current user and returns base64 text for the profile
        /// store. Only the same Windows user can decrypt it.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Reverses `ProtectPassword`. Null or empty input is returned unchanged, and so is any
        /// value that is not valid base64 or fails to decrypt.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return stored;
            }

            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        private void ShowErrorMessage(string msg)
        {
            this.ErrorMessageBox.Text = msg;
        }

        private void ClearErrorMessage()
        {
            this.ErrorMessageBox.Text = "";
        }

        private void RecodPassword_Click(object sender, RoutedEventArgs e)
        {
            if (RecodPassword.IsChecked.GetValueOrDefault())
            {
                _RecodPassword = true;
            }
            else
            {
                _RecodPassword = false;
            }

            // The setting is written on every click, so it applies on the next start even if no
            // login follows.
            ValvoroUtil.SetProfileString("loginSave", _RecodPassword.ToString());
        }
        /// <summary>
        /// 切换登录方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeLoginType_Click(object sender, MouseButtonEventArgs e)
        {
            // The sender is the Border inside a Button's template, and the Button's Tag
            // ("PassWord" or "DynamicCode") picks the mode. Clicking the mode that is already
            // active does nothing beyond clearing the error text.
            var button = (sender as Border).TemplatedParent as Button;
            ClearErrorMessage();
            if (button.Tag.ToString().Trim() == "PassWord")
            {
                if (loginType == 1)
                {
                    return;
                }
                loginType = 1;
                this.PassWordTypeButtom.IsDefault = true;
                this.DynamicCodeTypeButtom.IsDefault = false;
                this.PassWordStackPanel.Visibility = Visibility.Visible;
                this.DynamicCodeStackPanel.Visibility = Visibility.Hidden;

                return;
            }
            if (button.Tag.ToString().Trim() == "DynamicCode")
            {
                if (loginType == 2)
                {
                    return;
                }
                loginType = 2;
                this.PassWordTypeButtom.IsDefault = false;
                this.DynamicCodeTypeButtom.IsDefault = true;
                this.PassWordStackPanel.Visibility = Visibility.Hidden;
                this.DynamicCodeStackPanel.Visibility = Visibility.Visible;

                return;
            }
        }

        /// <summary>
        /// Puts the SMS button into its disabled countdown look. `VerificationCodeEnd` restores the
        /// enabled look.
        /// </summary>
        private void VerificationCodeState()
        {
            this.BtnVerificationCode.IsEnabled = false;
            this.BtnVerificationCode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D4D8DC"));
            this.BtnVerificationCode.Background = Brushes.Transparent;
            this.BtnVerificationCode.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
        }

        /// <summary>
        /// Runs on a thread-pool thread, so `.Result` blocks that thread and not the UI. The
        /// failure message is marshalled back with `Dispatcher.Invoke`.
        /// </summary>
        private void SendVerificationCode(string phone)
        {
            var result = DatabaseTunnel.Inst.SendVerificationCode(phone).Result;
            if (result == false)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowErrorMessage("发送短信验证码失败!");
                }));
            }
        }

        /// <summary>
        /// Called when the countdown ends. It makes the button usable again and restores its
        /// caption.
        /// </summary>
        private void VerificationCodeEnd()
        {
            this.BtnVerificationCode.IsEnabled = true;
            this.BtnVerificationCode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2695FF"));
            this.BtnVerificationCode.Background = Brushes.Transparent;
            this.BtnVerificationCode.Foreground = Brushes.White;
            this.BtnVerificationCode.Content = "获取验证码";
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnVerificationCode_Click(object sender, MouseButtonEventArgs e)
        {
            ClearErrorMessage();
            var phone = this.PhoneTextBox.Text;
            if (string.IsNullOrEmpty(phone))
            {
                this.ErrorMessageBox.Text = "手机号码不能为空";
                return;
            }
            // Accepts exactly 11 digits starting with 1. A 10-digit string, or one starting with
            // 2, is rejected before anything is sent.
            var regex = new Regex("^1[0-9]{10}$");
            var match = regex.Match(phone);
            if(match.Success == false)
            {
                this.ErrorMessageBox.Text = "请输入正确的手机号码";
                return;
            }
            VerificationCodeState();
            bool isSend = true;
            // Counts i from 59 down to 1, one second per step, so the button stays disabled for
            // about 59 seconds. The code is queued only on the first pass, and the button is
            // re-enabled even if sending fails.
            for (var i = 59; i > 0; i--)
            {
                if (isSend)
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        SendVerificationCode(phone);
                    });
                    isSend = false;
                }

                this.BtnVerificationCode.Content = string.Format("{0}s后再次尝试", i);
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
            VerificationCodeEnd();
        }
    }
}
