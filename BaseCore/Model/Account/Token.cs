using Newtonsoft.Json;

namespace BaseCore.Model.Account
{
    /// <summary>
    /// oauth/token 的答复：access token、refresh token 与有效秒数
    /// </summary>
    public class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// 有效期（秒）
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
