using BaseCore.Model.Account;
using log4net;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace BaseCore.Managers
{
    /// <summary>
    /// 保存当前的 access token，过期后用 refresh token 换取新的一对
    /// </summary>
    public class TokenManager
    {
        private static readonly TokenManager inst = new TokenManager();
        private static readonly ILog LogError = LogManager.GetLogger("logerror");
        private readonly object sync = new object();
        private string accessToken;
        private string refreshToken;
        private DateTime expireTime;
        private Func<string, Task<string>> refresh;

        public static TokenManager Inst()
        {
            return inst;
        }

        /// <summary>
        /// 记下令牌、有效秒数与刷新方法（refresh 返回 token 接口的原始 JSON，失败时为 null）
        /// </summary>
        public void Init(string accessToken, string refreshToken, int expiresIn, Func<string, Task<string>> refresh)
        {
            lock (sync)
            {
                Keep(accessToken, refreshToken, expiresIn);
                this.refresh = refresh;
            }
        }

        /// <summary>
        /// 当前 access token；已过期时先刷新，刷新失败则仍是原来的令牌
        /// </summary>
        public string GetToken()
        {
            lock (sync)
            {
                if (accessToken != null && refresh != null && DateTime.Now >= expireTime)
                {
                    try
                    {
                        var json = refresh(refreshToken).ConfigureAwait(false).GetAwaiter().GetResult();
                        var token = json == null ? null : JsonConvert.DeserializeObject<Token>(json);
                        if (token == null || string.IsNullOrEmpty(token.AccessToken))
                        {
                            LogError.Error("刷新Token失败，返回：" + json);
                        }
                        else
                        {
                            Keep(token.AccessToken, token.RefreshToken, token.ExpiresIn);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError.Error("刷新Token异常", ex);
                    }
                }
                return accessToken;
            }
        }

        /// <summary>
        /// 忘记令牌
        /// </summary>
        public void Clean()
        {
            lock (sync)
            {
                accessToken = null;
                refreshToken = null;
                refresh = null;
            }
        }

        private void Keep(string accessToken, string refreshToken, int expiresIn)
        {
            this.accessToken = accessToken;
            this.refreshToken = refreshToken;
            expireTime = DateTime.Now.AddSeconds(expiresIn);
        }
    }
}
