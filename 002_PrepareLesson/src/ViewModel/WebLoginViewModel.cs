/*
 * Drives a web login screen through MvvmLight messages. The tokens WebLogin_ShowErrorMessage,
 * WebLogin_Login and WebLogin_Reset route to showing an error, logging in and clearing the error.
 * Login parses a JSON envelope holding a username and ticket and logs in through Account while
 * blocking. It logs out again on an exception or a false result. On success it broadcasts the
 * account's username under LoginWebWindow_LoginSucced.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using PrepareLesson.Core;
using PrepareLesson.Model;
using System;

namespace PrepareLesson.ViewModel
{
    public class WebLoginViewModel : ViewModelBase
    {
        private string errorMessage;
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }

            set
            {
                errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }
        private bool isShowErrorMessage;
        public bool IsShowErrorMessage
        {
            get
            {
                return isShowErrorMessage;
            }

            set
            {
                isShowErrorMessage = value;
                RaisePropertyChanged(nameof(IsShowErrorMessage));
            }
        }

        public WebLoginViewModel()
        {
            Messenger.Default.Register<string>(this, "WebLogin_ShowErrorMessage", ShowErrorMessage);
            Messenger.Default.Register<string>(this, "WebLogin_Login", Login);
            Messenger.Default.Register<string>(this, "WebLogin_Reset", Reset);
        }

        private void ShowErrorMessage(string message)
        {
            ErrorMessage = message;
            IsShowErrorMessage = true;
        }

        private void Login(string loginTicketStr)
        {
            bool result;

            try
            {
                if (string.IsNullOrEmpty(loginTicketStr))
                {
                    ShowErrorMessage("登录失败，请重新尝试");
                    return;
                }

                // The payload must deserialize to an envelope whose Body has Ticket and Username.
                // A failed BizSuccess check (Success false or a non-zero Code) or a missing Body
                // shows the generic failure message.
                ResponseResult<LoginTicket> ret = JsonConvert.DeserializeObject<ResponseResult<LoginTicket>>(loginTicketStr);
                if (!ret.BizSuccess || ret.Body == null)
                {
                    ShowErrorMessage("登录失败，请重新尝试");
                    return;
                }

                // The caller waits synchronously for the async login, so the message sender is
                // blocked until it completes.
                result = Account.Inst.LoginAsync(ret.Body.Username, ret.Body.Ticket, LoginType.Ticket).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON parse error, logs out before the exception text
                // is shown.
                Account.Inst.LogoutAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                ShowErrorMessage(ex.Message);
                return;
            }

            if (!result)
            {
                // A false login result also logs out and shows a shorter generic message.
                Account.Inst.LogoutAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                ShowErrorMessage("登录失败");
                return;
            }

            ThreadCache.LogInfo.Info("发送信息：" + Account.Inst.MivevoUsername);
            // The username is read from Account after the login has completed and is sent as the
            // success message's payload.
            Messenger.Default.Send<string>(Account.Inst.MivevoUsername, "LoginWebWindow_LoginSucced");
        }

        private void Reset(string str)
        {
            ErrorMessage = string.Empty;
            IsShowErrorMessage = false;
        }
    }

    /// <summary>
    /// Receives the Body of the login envelope; its Ticket and Username are passed to Account's
    /// ticket login.
    /// </summary>
    class LoginTicket
    {
        public string Ticket { get; set; }
        public string Username { get; set; }
    }
}
