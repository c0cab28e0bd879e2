using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace LessonApi
{
    /// <summary>
    /// 替身启动时读取的设置（lessonapi.json）；在进程内托管它的测试可以改写
    /// </summary>
    public class LessonApiSettings
    {
        public List<LessonUser> Users { get; set; } = new List<LessonUser>();

        public string Version { get; set; }

        /// <summary>
        /// 安装包地址
        /// </summary>
        public string Url { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public int TokenLifetimeSeconds { get; set; }

        /// <summary>
        /// 与客户端 MivevoRsaPublicKey.xml 配对的私钥（.NET RSAKeyValue XML）
        /// </summary>
        public string RsaPrivateKey { get; set; }

        public static LessonApiSettings Load(string path)
        {
            return JsonConvert.DeserializeObject<LessonApiSettings>(File.ReadAllText(path));
        }
    }

    public class LessonUser
    {
        public string Name { get; set; }

        public string Password { get; set; }

        public string Id { get; set; }

        public string FullName { get; set; }

        public string Phone { get; set; }
    }
}
