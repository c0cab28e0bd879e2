/*
 * Computes MD5 or SHA1 digests of files and of UTF-8 strings, returning them as uppercase hex with
 * no separators. Public methods choose an algorithm from the HashAlgorithms enum. Private helpers
 * then create the algorithm instance, hash a stream or a byte array, and format the bytes as hex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrepareLesson.Core.Helpers
{
    /// <summary>
    /// Hash 计算类，Hash 即杂凑，也称为散列，相关内容参见 
    /// http://zh.wikipedia.org/wiki/%E6%95%A3%E5%88%97%E5%87%BD%E6%95%B8
    /// </summary>
    public sealed class HashHelper
    {
        #region public method
        /// <summary>
        /// 计算指定文件的 MD5 值
        /// </summary>
        public static string MD5File(string fileName)
        {
            return HashFile(fileName, HashAlgorithms.MD5);
        }

        /// <summary>
        /// 计算指定字符串的 MD5 值
        /// </summary>
        public static string MD5String(string str)
        {
            // The string is encoded as UTF-8 before hashing, so the digest depends on that
            // encoding, not only on the characters.
            return ByteArrayToHexString(HashData(Encoding.UTF8.GetBytes(str), HashAlgorithms.MD5));
        }

        /// <summary>
        /// 计算指定文件的 SH1 值
        /// </summary>
        public static string SHA1File(string fileName)
        {
            return HashFile(fileName, HashAlgorithms.SHA1);
        }

        /// <summary>
        /// hash 算法类型
        /// </summary>
        public enum HashAlgorithms
        {
            MD5,
            SHA1
        }
        #endregion

        #region private method
        /// <summary>
        /// 通过指定哈希算法计算文件的哈希值
        /// </summary>
        /// <param name="fileName">指定文件</param>
        /// <param name="algName">哈希散列算法类型字符串</param>
        /// <returns>成功返回哈希值，否则返回空字符串</returns>
        private static string HashFile(string fileName, HashAlgorithms algName)
        {
            // A missing file returns an empty string instead of throwing. Opening the file can
            // still throw, for example when access is denied.
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }

            // The file is opened read-only, and the using block disposes the stream even if
            // hashing throws.
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var hashByte = HashData(stream, algName);
                stream.Close();
                return ByteArrayToHexString(hashByte);
            }
        }

        /// <summary>
        /// 计算流的哈希值
        /// </summary>
        private static byte[] HashData(Stream stream, HashAlgorithms algName)
        {
            // A new algorithm instance is created on every call, so calls never share hashing
            // state.
            return CreateHashAlgorithm(algName).ComputeHash(stream);
        }

        /// <summary>
        /// 通过指定算法杂凑指定的哈希值
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="algName"></param>
        /// <returns></returns>
        private static byte[] HashData(byte[] buffer, HashAlgorithms algName)
        {
            return CreateHashAlgorithm(algName).ComputeHash(buffer);
        }

        /// <summary>
        /// 通过指定哈希散列算法获得 HashAlgorithm 算法类
        /// </summary>
        /// <param name="algName">哈希散列算法类型字符串</param>
        /// <returns>成功返回 HashAlgorithm 实例化对象，否则抛出异常</returns>
        private static HashAlgorithm CreateHashAlgorithm(HashAlgorithms algName)
        {
            HashAlgorithm objHashAlg;
            switch (algName)
            {
                case HashAlgorithms.MD5:
                    objHashAlg = MD5.Create();
                    break;
                case HashAlgorithms.SHA1:
                    objHashAlg = SHA1.Create();
                    break;
                default:
                    // Reached only for enum values other than MD5 and SHA1, such as an integer
                    // cast to HashAlgorithms.
                    throw new Exception("algName 只能使用 sha1 或 md5");
            }
            return objHashAlg;
        }


        /// <summary>
        /// 将字符数值转换成 16 进制字符串表示
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        private static string ByteArrayToHexString(byte[] buf)
        {
            // BitConverter yields uppercase pairs such as "0A-1B-FF", and removing the dashes
            // gives "0A1BFF". An MD5 digest becomes 32 characters and a SHA1 digest becomes 40.
            return BitConverter.ToString(buf).Replace("-", "");
        }

        #endregion
    }
}
