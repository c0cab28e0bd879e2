/*
 * Keeps the application's signed-in user state as one shared Account (Inst) and handles signing in
 * and out. LoginAsync drives the sign-in: password logins are checked first by AuthenticateAsync,
 * then OauthLoginAsync exchanges credentials for tokens that it stores in TokenManager, and
 * GetCurrentUserAsync uses that token to fill the user id and username. These steps must run in
 * that order because the user lookup reads AccessToken from the token manager. Logout and cookie
 * cleanup work on the CefSharp global cookie store, so they affect every embedded browser.
 */
using BaseCore.Managers;
using CefSharp;
using PrepareLesson.Core.Exceptions;
using PrepareLesson.Core.Helpers;
using PrepareLesson.Managers;
using PrepareLesson.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace PrepareLesson.Core
{
    /// <summary>
    /// 当前用户
    /// </summary>
    public class Account
    {
        /// <summary>
        /// Initialised with an empty delegate so it can be invoked without a null check even when
        /// nobody has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// 事件。当登陆成功后执行此事件
        /// </summary>
        public Action SuccessLogined = delegate { };

        /// <summary>
        /// Holds the access and refresh tokens. AccessToken reads from it, and OauthLoginAsync and
        /// Clean write to it.
        /// </summary>
        private readonly TokenManager tokenManager = TokenManager.Inst();
        /// <summary>
        /// Used both as the target of the logout request and as the URL whose cookies are read and
        /// deleted during logout.
        /// </summary>
        const string LogoutUrl = "https://sso.lessonportal.example/logout";

        /// <summary>
        /// 当前用户
        /// </summary>
        public static Account Inst { get; private set; } = new Account();

        /// <summary>
        /// 当前 access token
        /// </summary>
        public string AccessToken => tokenManager.GetToken();

        /// <summary>
        /// 当前用户在平台的userId
        /// </summary>
        public string UserMivevoId { get; set; }

        /// <summary>
        /// 登陆用户名
        /// </summary>
        public string MivevoUsername { get; set; }

        /// <summary>
        /// 登陆密码
        /// </summary>
        public string MivevoPassword { get; set; }

        /// <summary>
        /// Sets nothing, so UserMivevoId, MivevoUsername and MivevoPassword stay null until a login
        /// fills them.
        /// </summary>
        public Account() { }

        /// <summary>
        /// 登陆
        /// </summary>
        /// <param name="username">登陆用户名</param>
        /// <param name="password">登陆密码</param>
        /// <param name="loginType">登陆类型</param>
        /// <returns></returns>
        public async Task<bool> LoginAsync(string username, string password, LoginType loginType = LoginType.Password)
        {
            // Only password logins are validated separately first. Any other login type skips
            // straight to the token request.
            if (loginType == LoginType.Password)
            {
                // A false result stops the login before any token is requested.
                var authenticateResult = await AuthenticateAsync(username, password).ConfigureAwait(false);
                if (!authenticateResult)
                    return false;
            }
            else
            {
                // For non-password logins the username is tagged before it is sent, for example
                // "abc" becomes "abc,ticket". The password passes through as given.
                username = username + ",ticket";
            }

            // On success this stores the tokens in tokenManager, which GetCurrentUserAsync needs
            // below.
            var oauthResult = await OauthLoginAsync(username, password, loginType).ConfigureAwait(false);
            if (!oauthResult)
                return false;

            try
            {
                // Throws on any failed or rejected lookup. The catch below turns that into a false
                // result.
                await GetCurrentUserAsync().ConfigureAwait(false);
                // Subscribers run on a thread-pool thread without being awaited, so true is
                // returned without waiting for SuccessLogined handlers to finish.
                Task.Run(() =>
                {
                    SuccessLogined();
                });
                return true;
            }
            catch (Exception ex)
            {
                // A failed user lookup leaves the tokens from OauthLoginAsync in tokenManager. The
                // method still reports false.
                ThreadCache.LogError.Error($"获取用户信息失败，{ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// 验证用户名密码
        /// </summary>
        /// <param name="username">登陆用户名</param>
        /// <param name="password">登陆密码</param>
        /// <returns></returns>
        private async Task<bool> AuthenticateAsync(string username, string password)
        {
            // Both credentials are RSA-encrypted with the default key before being posted as form
            // fields.
            var encryptUsername = RSACryptoBuilder.Default.Encrypt(username);
            var encryptPassword = RSACryptoBuilder.Default.Encrypt(password);

            var postData = new
            {
                account = encryptUsername,
                password = encryptPassword
            };
            var result = string.Empty;
            // The catch filter lets BizException pass through. A rejected login therefore
            // propagates to LoginAsync's caller, which does not catch around this call. Transport
            // or parsing errors are logged and give false.
            try
            {
                var api_url = "ibook/user/validate";
                ResponseResult<LoginVerifyResult> resultObj;
                // The response is posted as form data and deserialised into a ResponseResult
                // wrapper.
                var response = await RestSharpClient.Default.PostAsFormDataAsync<ResponseResult<LoginVerifyResult>>(api_url, postData).ConfigureAwait(false);
                if (!response.IsSuccessful)
                {
                    throw new BizException("验证用户名密码失败");
                }
                resultObj = response.Data;
                // The server must report Success and a Code of 0 or 200. For example, Success true
                // with Code 500 still throws with the server's message.
                if (!resultObj.Success || (resultObj.Code != 0 && resultObj.Code != 200))
                {
                    throw new BizException(resultObj.Message);
                }

                return true;
            }
            catch (Exception ex) when (!(ex is BizException))
            {
                ThreadCache.LogError.Error("验证用户名密码异常，" + ex.Message + "，result：" + result, ex);
                return false;
            }
        }

        /// <summary>
        /// 获取access token
        /// </summary>
        /// <param name="username">登陆用户名</param>
        /// <param name="password">登陆密码</param>
        /// <param name="loginType">登陆类型</param>
        /// <returns></returns>
        private async Task<bool> OauthLoginAsync(string username, string password, LoginType loginType = LoginType.Password)
        {
            ThreadCache.LogInfo.Info("获取Token");
            string encryptUsername;
            string encryptPassword;

            // Only the password branch stores the plain credentials and encrypts them here. Ticket
            // logins send username and password unchanged.
            if (loginType == LoginType.Password)
            {
                // Plain credentials are kept only for password login. MivevoUsername is later
                // overwritten with the server's username by GetCurrentUserAsync.
                MivevoUsername = username;
                MivevoPassword = password;

                //账号加密
                encryptUsername = RSACryptoBuilder.Default.Encrypt(username);
                encryptPassword = RSACryptoBuilder.Default.Encrypt(password);
            }
            else
            {
                encryptUsername = username;
                encryptPassword = password;
            }

            // grant_type is "password" for every login type. The client id and secret come from
            // DatabaseTunnel.
            var postData = new Dictionary<string, string>{
                {"grant_type","password"},
                {"client_id",DatabaseTunnel.client_id },
                {"client_secret",DatabaseTunnel.client_secret },
                {"username",encryptUsername},
                {"password",encryptPassword }
            };

            var url = "ibook/oauth/token";
            try
            {
                var response = await RestSharpClient.Default.PostAsFormDataAsync<BaseCore.Model.Account.Token>(url, postData).ConfigureAwait(false);
                // A non-success HTTP status gives false without logging, unlike the exception path
                // below.
                if (!response.IsSuccessful)
                {
                    return false;
                }
                var jsonObj = response.Data;

                // A successful status with no parseable body is treated as a failed login.
                if (jsonObj != null)
                {
                    // Passes the static RefreshOauthTokenAsync as the callback that exchanges a
                    // refresh token, along with the new tokens and their lifetime.
                    tokenManager.Init(jsonObj.AccessToken, jsonObj.RefreshToken, jsonObj.ExpiresIn, RefreshOauthTokenAsync);
                    ThreadCache.LogInfo.Info("获取Token成功");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the request is logged with the URL and turned into false.
                ThreadCache.LogError.Error($"url:{url} {ex}");
                return false;
            }
        }

        /// <summary>
        /// 用refresh_token刷新获取access_token
        /// </summary>
        /// <param name="refresh_token"></param>
        /// <returns></returns>
        public static Task<string> RefreshOauthTokenAsync(string refresh_token)
        {
            // Builds a refresh_token grant using the same client credentials as the initial login.
            var par = new Dictionary<string, string>();
            par["grant_type"] = "refresh_token";
            par["client_id"] = DatabaseTunnel.client_id;
            par["client_secret"] = DatabaseTunnel.client_secret;
            par["refresh_token"] = refresh_token;
            // The timestamp uses local time, formatted as year-month-day hour:minute:second.
            par["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Unlike the login calls, this posts to an absolute URL built from
            // DatabaseTunnel.Inst.ApiUrl and returns the raw response string.
            return ValvoroUtil.PostToUrlAsync(DatabaseTunnel.Inst.ApiUrl + "/ibook/oauth/token", par);
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <returns></returns>
        private async Task GetCurrentUserAsync()
        {
            // The access token is sent as a query parameter, so this must run after tokenManager
            // has been initialised.
            var queryData = new { access_token = AccessToken };
            var response = await RestSharpClient.Default.GetAsync<ResponseResult<TeacherDetail>>("ibook/api/user/current-user", queryData).ConfigureAwait(false);
            if (!response.IsSuccessful)
            {
                throw new Exception("获取用户信息异常，" + response.ErrorMessage);
            }
            var resultObj = response.Data;
            // A null Body is rejected along with the usual Success and Code checks, so the
            // assignments below never dereference null.
            if (!resultObj.Success || (resultObj.Code != 0 && resultObj.Code != 200) || resultObj.Body == null)
            {
                throw new Exception("获取用户信息异常，" + resultObj.Message);
            }

            // Replaces the username stored during a password login with the one returned by the
            // server.
            UserMivevoId = resultObj.Body.Id;
            MivevoUsername = resultObj.Body.Username;
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clean()
        {
            // Clears only the stored tokens. UserMivevoId and the Mivevo username and password
            // fields keep their values.
            tokenManager.Clean();
        }

        #region 退出账号

        /// <summary>
        /// Collects the logout-scope cookies, sends them with the logout request, and clears the
        /// API cookies in parallel.
        /// </summary>
        public async Task LogoutAsync()
        {
            //获取登陆cookies
            var mivevoLoginCookies = await Cef.GetGlobalCookieManager().VisitUrlCookiesAsync(LogoutUrl, true).ConfigureAwait(false);
            // Turns the visited cookies into a name-to-value map for the logout request.
            var cookies = new Dictionary<string, string>();
            foreach (var item in mivevoLoginCookies)
            {
                // The same name can come from the host and its parent domain; the first one is kept.
                if (!cookies.ContainsKey(item.Name))
                {
                    cookies.Add(item.Name, item.Value);
                }
            }
            //退出登陆
            var logoutTask = RestSharpClient.Default.GetAsync(LogoutUrl, cookies);
            //通过axios请求退出时服务端并未删除cookie，因此在客户端进行删除cookies
            var deleteCookiesTask = DeleteLoginCookiesAsync(DatabaseTunnel.Inst.ApiUrl + "/ibook/");

            // The logout request and the API-cookie deletion started above are both in flight
            // before this await.
            var logoutResult = await logoutTask.ConfigureAwait(false);
            if (!logoutResult.IsSuccessful)
            {
                // If the logout request fails, cookies at the logout URL are deleted locally
                // instead, except the one named "UT1".
                await DeleteLoginCookiesAsync(LogoutUrl, new string[] { "UT1" }).ConfigureAwait(false);
            }
            // Awaited last so logout only completes after the API cookies are gone, whatever the
            // logout request returned.
            await deleteCookiesTask.ConfigureAwait(false);
        }

        /// <summary>
        /// 删除登陆cookies
        /// </summary>
        /// <returns></returns>
        public async Task DeleteLoginCookiesAsync()
        {
            // Keeps "UT1" at the logout URL and removes every other cookie there.
            await DeleteCookiesAsync(LogoutUrl, new string[] { "UT1" }).ConfigureAwait(false);

            // Runs only after the first deletion finishes, then removes every cookie under the
            // API's "/ibook/" path with no exclusions.
            await DeleteCookiesAsync(DatabaseTunnel.Inst.ApiUrl + "/ibook/").ConfigureAwait(false);
        }

        /// <summary>
        /// 删除cookie
        /// </summary>
        /// <param name="url"></param>
        /// <param name="excludeCookieNames">不删除的cookie名称</param>
        /// <returns></returns>
        private async Task DeleteCookiesAsync(string url, string[] excludeCookieNames = null)
        {
            // Each matching cookie is deleted by name with a separate awaited call, one at a time.
            var cookieManager = Cef.GetGlobalCookieManager();
            var cookies = await cookieManager.VisitUrlCookiesAsync(url, true).ConfigureAwait(false);
            foreach (var item in cookies)
            {
                // A null exclusion list deletes everything. Otherwise names are compared exactly,
                // including case.
                if (excludeCookieNames == null || !Array.Exists(excludeCookieNames, (filter) => filter == item.Name))
                {
                    await cookieManager.DeleteCookiesAsync(url, item.Name).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// 删除cookie
        /// </summary>
        /// <param name="url"></param>
        /// <param name="excludeCookieNames">不删除的cookie名称</param>
        /// <returns></returns>
        private async Task DeleteLoginCookiesAsync(string url, string[] excludeCookieNames = null)
        {
            // Deletes cookies for the URL one by one. Names listed in excludeCookieNames are
            // skipped, and a null list deletes all.
            var cookieManager = Cef.GetGlobalCookieManager();
            var cookies = await cookieManager.VisitUrlCookiesAsync(url, true).ConfigureAwait(false);
            foreach (var item in cookies)
            {
                if (excludeCookieNames == null || !Array.Exists(excludeCookieNames, (filter) => filter == item.Name))
                {
                    await cookieManager.DeleteCookiesAsync(url, item.Name).ConfigureAwait(false);
                }
            }
        }

        #endregion
    }
}
