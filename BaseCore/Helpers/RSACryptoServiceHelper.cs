using System;
using System.Security.Cryptography;
using System.Text;

namespace BaseCore.Helpers
{
    /// <summary>
    /// 用 RSA 公钥（.NET RSAKeyValue XML）加密文本
    /// </summary>
    public class RSACryptoServiceHelper
    {
        private readonly string publicKey;

        public RSACryptoServiceHelper(string publicKey)
        {
            this.publicKey = publicKey;
        }

        /// <summary>
        /// UTF-8 文本经 RSA PKCS#1 v1.5 加密后的 Base64
        /// </summary>
        public string Encrypt(string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));
            }
        }
    }
}
