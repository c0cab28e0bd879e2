// 课程后端的替身（stand-in）：在本机以 HttpListener 提供 shared/NOTES.md 约定的接口，
// 供 HandleInstallAction、PrepareLesson 与测试使用；它不是真正的后端。
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace LessonApi
{
    /// <summary>
    /// 课程后端替身：按路径分发请求，每个接口由输入计算答复
    /// </summary>
    public class LessonApiServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<HttpListenerRequest, Reply>> routes;
        private readonly Dictionary<string, Tuple<LessonUser, DateTime>> accessTokens = new Dictionary<string, Tuple<LessonUser, DateTime>>();
        private readonly Dictionary<string, LessonUser> refreshTokens = new Dictionary<string, LessonUser>();
        private readonly Random random = new Random();
        private readonly object sync = new object();
        private Thread thread;

        public LessonApiServer(string prefix, LessonApiSettings settings)
        {
            Settings = settings;
            listener.Prefixes.Add(prefix);
            routes = new Dictionary<string, Func<HttpListenerRequest, Reply>>
            {
                { "POST /ibook/useraction/useraction-add", AddUserAction },
                { "POST /ibook/user/validate", Validate },
                { "POST /ibook/oauth/token", IssueToken },
                { "GET /ibook/api/user/current-user", CurrentUser },
                { "POST /ibook/user/captcha", SendCaptcha },
                { "GET /ibook/client/version", ClientVersion }
            };
        }

        public LessonApiSettings Settings { get; }

        /// <summary>
        /// 收到的用户行为，按到达顺序
        /// </summary>
        public List<JObject> Actions { get; } = new List<JObject>();

        /// <summary>
        /// 每个手机号最后一次发出的验证码（替代短信网关）
        /// </summary>
        public Dictionary<string, string> Captchas { get; } = new Dictionary<string, string>();

        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var key = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.TrimEnd('/');
                reply = routes.TryGetValue(key, out var route)
                    ? route(context.Request)
                    : new Reply(404, new JObject { ["message"] = "接口不存在" });
            }
            catch (Exception ex)
            {
                reply = new Reply(400, new JObject { ["message"] = "请求格式错误：" + ex.Message });
            }
            var bytes = Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None));
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        #region 接口

        private Reply AddUserAction(HttpListenerRequest request)
        {
            var action = JToken.Parse(ReadBody(request)) as JObject;
            if (action == null || action["ActionType"] == null)
            {
                return new Reply(400, new JObject { ["message"] = "缺少ActionType" });
            }
            lock (sync)
            {
                Actions.Add(action);
                Console.WriteLine("useraction " + action.ToString(Formatting.None));
            }
            return Success(1);
        }

        private Reply Validate(HttpListenerRequest request)
        {
            var form = ReadForm(request);
            var account = Decrypt(form["account"]);
            var user = FindUser(account, Decrypt(form["password"]));
            if (user == null)
            {
                return Refusal(1001, account.EndsWith(",captcha") ? "验证码错误" : "用户名或密码错误");
            }
            return Success(new JObject { ["userName"] = user.Name, ["userId"] = user.Id, ["userType"] = "teacher" });
        }

        private Reply IssueToken(HttpListenerRequest request)
        {
            var form = ReadForm(request);
            if (form["client_id"] != Settings.ClientId || form["client_secret"] != Settings.ClientSecret)
            {
                return new Reply(401, new JObject { ["message"] = "客户端认证失败" });
            }
            LessonUser user = null;
            if (form["grant_type"] == "password")
            {
                var username = form["username"] ?? string.Empty;
                user = username.EndsWith(",ticket")
                    ? (string.IsNullOrEmpty(form["password"]) ? null : Settings.Users.FirstOrDefault(u => u.Name + ",ticket" == username))
                    : FindUser(Decrypt(username), Decrypt(form["password"]));
            }
            else if (form["grant_type"] == "refresh_token")
            {
                lock (sync)
                {
                    var refreshToken = form["refresh_token"] ?? string.Empty;
                    if (refreshTokens.TryGetValue(refreshToken, out user))
                    {
                        refreshTokens.Remove(refreshToken);
                    }
                }
            }
            if (user == null)
            {
                return new Reply(400, new JObject { ["message"] = "授权失败" });
            }
            var token = new JObject
            {
                ["access_token"] = Guid.NewGuid().ToString("N"),
                ["refresh_token"] = Guid.NewGuid().ToString("N"),
                ["expires_in"] = Settings.TokenLifetimeSeconds
            };
            lock (sync)
            {
                accessTokens[(string)token["access_token"]] = Tuple.Create(user, DateTime.Now.AddSeconds(Settings.TokenLifetimeSeconds));
                refreshTokens[(string)token["refresh_token"]] = user;
            }
            return new Reply(200, token);
        }

        private Reply CurrentUser(HttpListenerRequest request)
        {
            Tuple<LessonUser, DateTime> entry;
            lock (sync)
            {
                accessTokens.TryGetValue(request.QueryString["access_token"] ?? string.Empty, out entry);
            }
            if (entry == null || entry.Item2 < DateTime.Now)
            {
                return new Reply(401, new JObject { ["message"] = "access_token无效或已过期" });
            }
            var user = entry.Item1;
            return Success(new JObject { ["id"] = user.Id, ["username"] = user.Name, ["fullname"] = user.FullName, ["xkwId"] = user.Id, ["face"] = string.Empty });
        }

        private Reply SendCaptcha(HttpListenerRequest request)
        {
            var phone = ReadForm(request)["phone"];
            if (!Settings.Users.Any(u => u.Phone == phone))
            {
                return Refusal(1003, "手机号未注册");
            }
            lock (sync)
            {
                Captchas[phone] = random.Next(0, 1000000).ToString("D6");
                Console.WriteLine("captcha " + phone + " " + Captchas[phone]);
            }
            return Success(true);
        }

        private Reply ClientVersion(HttpListenerRequest request)
        {
            return Success(new JObject { ["version"] = Settings.Version, ["url"] = Settings.Url });
        }

        #endregion

        /// <summary>
        /// 用户名与密码，或 "手机号,captcha" 与该手机号最后一次的验证码
        /// </summary>
        private LessonUser FindUser(string account, string password)
        {
            if (account.EndsWith(",captcha"))
            {
                var phone = account.Substring(0, account.Length - ",captcha".Length);
                lock (sync)
                {
                    return Captchas.TryGetValue(phone, out var code) && code == password
                        ? Settings.Users.FirstOrDefault(u => u.Phone == phone)
                        : null;
                }
            }
            return Settings.Users.FirstOrDefault(u => u.Name == account && u.Password == password);
        }

        private string Decrypt(string base64)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(Settings.RsaPrivateKey);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(base64), false));
            }
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            return HttpUtility.ParseQueryString(ReadBody(request));
        }

        private static Reply Success(JToken body)
        {
            return new Reply(200, new JObject { ["code"] = 0, ["message"] = string.Empty, ["body"] = body, ["success"] = true });
        }

        private static Reply Refusal(int code, string message)
        {
            return new Reply(200, new JObject { ["code"] = code, ["message"] = message, ["body"] = null, ["success"] = false });
        }

        private class Reply
        {
            public Reply(int status, JObject json)
            {
                Status = status;
                Json = json;
            }

            public int Status { get; }

            public JObject Json { get; }
        }
    }
}
