/*
 * Shared helpers for the client: string settings under a fixed HKEY_CURRENT_USER subkey, Unix-time
 * and high-resolution timer conversions, reading native strings, HTTP calls, JSON field access,
 * file-name and URL cleanup, and version comparison. The static constructor runs before any member
 * is used. It caches the performance-counter frequency that gettime divides by, and it gives a
 * single shared HttpClient fixed headers and a 10-second timeout. HttpClientPost and
 * GetFromUrlAsync send every request through that shared client, while HttpClientPostByJson builds
 * its own RestClient on each call. The profile methods open the subkey that CreateProfiles
 * creates, so that subkey must exist before they read or write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrepareLesson.Util;
using RestSharp;

namespace PrepareLesson.Managers
{
    /// <summary>
    ///     通用方法类
    /// </summary>
    public class ValvoroUtil
    {
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        private static extern bool QueryPerformanceCounter(out long performanceCount);

        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        private static extern bool QueryPerformanceFrequency(out long frequency);

        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// One client lives for the whole process; its default headers and timeout apply to every
        /// request sent through it.
        /// </summary>
        private static readonly System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();

        private const int DEFAULT_TIMEOUT = 10000;

        /// <summary>
        /// Counter ticks per second, read once in the static constructor.
        /// </summary>
        private static long cpuFreq;

        /// <summary>
        /// Relative to HKEY_CURRENT_USER; shared by CreateProfiles, OpenDefaultSubKey and the
        /// profile read and write methods.
        /// </summary>
        private static string _SubKey = "Software\\IxroRia\\PrepareLesson\\Set";

        static ValvoroUtil()
        {
            QueryPerformanceFrequency(out cpuFreq);

            httpClient.DefaultRequestHeaders.Add("client-type", "beike");
            httpClient.DefaultRequestHeaders.Add("client-info", "APP_PREPARE_LESSON_PC");
            httpClient.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko");
            httpClient.Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT);
        }

        /// <summary>
        ///     读取配置文件
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static string GetProfileString(string keyName)
        {
            // OpenDefaultSubKey returns null when CreateProfiles has not yet created the subkey,
            // and GetValue then throws.
            using (var key = OpenDefaultSubKey())
            {
                var value = key.GetValue(keyName);
                if (value != null)
                {
                    return value.ToString();
                }
            }
            // A missing value gives "", the same result as a stored empty string.
            return "";
        }

        /// <summary>
        /// 创建注册表
        /// </summary>
        public static void CreateProfiles()
        {
            // If the subkey already exists it is just opened, so repeated calls do no harm.
            Registry.CurrentUser.CreateSubKey(_SubKey);
        }

        /// <summary>
        ///     配置文件路径
        /// </summary>
        public static RegistryKey OpenDefaultSubKey()
        {
            // Opened writable so that SetProfileString can use the same call; the caller must
            // dispose the returned key.
            return Registry.CurrentUser.OpenSubKey(_SubKey, true);
        }

        /// <summary>
        ///     设置配置文件
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="val"></param>
        public static void SetProfileString(string keyName, string val)
        {
            using (var key = OpenDefaultSubKey())
            {
                key.SetValue(keyName, val);
            }
        }

        /// <summary>
        ///     设置注册表
        /// </summary>
        /// <param name="regPath">路径</param>
        /// <param name="strKey">键</param>
        /// <param name="strValue">值</param>
        /// <returns></returns>
        public static bool SetRegStringValue(string regPath, string strKey, string strValue)
        {
            try
            {
                // Opens or creates regPath under HKEY_CURRENT_USER rather than the profile subkey;
                // any failure, such as access being denied, gives false.
                var rk = Registry.CurrentUser.CreateSubKey(regPath);
                rk.SetValue(strKey, strValue, RegistryValueKind.String);
                rk.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///     判断是否在注册表中
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public static string ReadOrSaveByReg(string Key, string DefaultValue)
        {
            // An empty stored value counts as missing, so the default is written back and
            // returned, and later calls read it from the registry.
            var val = GetProfileString(Key);
            if (string.IsNullOrEmpty(val))
            {
                SetProfileString(Key, DefaultValue);
                return DefaultValue;
            }
            return val;
        }

        /// <summary>
        ///     调用本地接口（指针）
        /// </summary>
        /// <param name="pNative"></param>
        /// <param name="utf8"></param>
        /// <returns></returns>
        public static string NativeToManaged(IntPtr pNative, bool utf8 = true)
        {
            // Reads a zero-terminated string from unmanaged memory; a null pointer gives "".
            if (pNative == IntPtr.Zero) return "";
            var bb = new List<byte>();

            if (utf8)
            {
                byte b;
                var i = 0;
                // In UTF-8 mode, single bytes are copied up to the first zero byte, so 0x48 0x69
                // 0x00 gives "Hi".
                while ((b = Marshal.ReadByte(pNative, i)) != 0)
                {
                    bb.Add(b);
                    i++;
                }
                return Encoding.UTF8.GetString(bb.ToArray(), 0, bb.Count);
            }
            var offset = 0;
            short c;
            // Otherwise, 16-bit units are read up to the first zero unit and decoded with
            // Encoding.Unicode, so the terminator must be two zero bytes on a two-byte boundary.
            while ((c = Marshal.ReadInt16(pNative, offset)) != 0)
            {
                bb.AddRange(BitConverter.GetBytes(c));
                offset += 2;
            }
            return Encoding.Unicode.GetString(bb.ToArray(), 0, bb.Count);
        }

        /// <summary>
        ///     秒转时间
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public static DateTime GetTimeFromtimeStamp(long timeStamp)
        {
            // The input is in seconds; the epoch is converted to local time first, so 0 gives that
            // local epoch time and 3600 gives one hour later.
            var dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return dtStart.AddSeconds(timeStamp);
        }

        /// <summary>
        ///     时间转毫秒
        /// </summary>
        /// <returns></returns>
        public static long GetTimeStamp()
        {
            // Milliseconds since the Unix epoch in UTC, unlike the seconds taken by
            // GetTimeFromtimeStamp.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
        }

        /// <summary>
        ///     当前时间
        /// </summary>
        /// <returns></returns>
        public static double gettime()
        {
            long t;
            QueryPerformanceCounter(out t);
            // Ticks become milliseconds: with a frequency of 10,000,000 and a count of 25,000,000
            // the result is 2500.0; only the difference between two calls is meaningful.
            return t * 1000.0 / cpuFreq;
        }

        /// <summary>
        /// 指定Post地址使用Get 方式获取全部字符串
        /// </summary>
        /// <param name="url">请求后台地址</param>
        /// <param name="datas">Post提交数据集合 </param>
        /// <param name="parm">参数传到param里</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public async static Task<string> HttpClientPost(string url, Dictionary<string, string> datas, bool parm = false, bool ensureSuccess = false, int timeout = DEFAULT_TIMEOUT)
        {
            string requestUrl = url;
            // With parm true, the pairs go into the query string and the body stays null; "?" is
            // only added when there is at least one pair.
            if (parm && datas.Any())
            {
                requestUrl = requestUrl + "?" + GetWebStyleFormData(datas);
            }
            System.Net.Http.HttpContent httpContent = null;
            // With parm false, the same encoded pairs are sent as a form body instead.
            if (!parm)
            {
                // GetWebStyleFormData escapes the values, so the body is valid form data.
                httpContent = new System.Net.Http.ByteArrayContent(Encoding.UTF8.GetBytes(GetWebStyleFormData(datas)))
                {
                    Headers = { ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded")},
                };
            }

            try
            {
                // The shared client's default headers and 10-second timeout apply to this request.
                System.Net.Http.HttpResponseMessage response = await httpClient.PostAsync(requestUrl, httpContent).ConfigureAwait(false);
                // Without ensureSuccess, an error status still returns the response body; with it,
                // the status check throws and the caller gets null.
                if (ensureSuccess)
                {
                    response.EnsureSuccessStatusCode();
                }
                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error(url, ex);
                Console.WriteLine(url + " " + ex.Message);
                // Every failure, including timeouts and, when checked, a bad status, returns null
                // instead of throwing.
                return null;
            }
        }

        /// <summary>
        ///     传输json对象
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <param name="ensureSuccess"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async static Task HttpClientPostByJson(string url, object param, bool ensureSuccess = false, int timeout = DEFAULT_TIMEOUT)
        {
            // Serialized before the try so that the catch can log the payload.
            var strContent = JsonConvert.SerializeObject(param);
            try
            {
                var request = new RestRequest(url, Method.POST);
                request.AddJsonBody(strContent);
                
                // A new client is built on each call; it carries only the client-type header and
                // the given timeout, not the shared HttpClient's other headers.
                RestClient client = new RestClient();
                client.AddDefaultHeader("client-type" , "beike");
                
                client.Timeout = timeout;
                var response 
                    = await client.ExecuteAsync(request).ConfigureAwait(false);

                // The response body must be JSON; an empty or non-JSON body throws and is logged
                // as a failure.
                var jaObj = JObject.Parse(JsonConvert.DeserializeObject(response.Content).ToString());
                // Only a "body" field equal to "1" counts as success and is logged; any other
                // reply ends the method without a log entry.
                if (jaObj != null && jaObj.ContainsKey("body") && jaObj["body"].ToString() == "1")
                {
                    ThreadCache.LogInfo.Info($"用户登录埋点添加成功！");         
                    return;
                }
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error($"用户登录埋点添加失败！,参数为："+strContent, ex);
                Console.WriteLine(url + " " + ex.Message);
            }

            
        }

        /// <summary>
        /// Joins pairs as k1=v1&amp;k2=v2 in dictionary enumeration order, each value URL-encoded;
        /// an empty dictionary gives "".
        /// </summary>
        public static string GetWebStyleFormData(Dictionary<string, string> formData)
        {
            StringBuilder sb = new StringBuilder();
            bool fistParam = true;
            // Keys are written unencoded; only the values go through UrlEncode.
            foreach (KeyValuePair<string, string> param in formData)
            {
                if (fistParam)
                {
                    fistParam = false;
                    sb.AppendFormat("{0}={1}", param.Key, System.Web.HttpUtility.UrlEncode(param.Value));
                }
                else
                {
                    sb.AppendFormat("&{0}={1}", param.Key, System.Web.HttpUtility.UrlEncode(param.Value));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 指定Post地址使用Get 方式获取全部字符串
        /// </summary>
        /// <param name="url">请求后台地址</param>
        /// <param name="datas">Post提交数据集合 </param>
        /// <param name="parm">参数传到param里</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public async static Task<string> PostToUrlAsync(string url, Dictionary<string, string> datas, bool parm = false, int timeout = DEFAULT_TIMEOUT)
        {
            // Passes ensureSuccess as true, so a non-success status code yields null.
            return await HttpClientPost(url, datas, parm, true, timeout).ConfigureAwait(false);
        }

        /// <summary>
        /// 指定Get 方式获得字符串
        /// </summary>
        /// <param name="url">请求后台地址</param>
        /// <param name="userAgent">浏览器头</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public static string GetFromUrlAsync(string url, Dictionary<string, string> formData, string userAgent = null, int timeout = DEFAULT_TIMEOUT)
        {
            try
            {
                // A non-null but empty dictionary still appends "?" with nothing after it.
                if (formData != null)
                {
                    url = url + "?" + GetWebStyleFormData(formData);
                }

                // Blocks until the response arrives; errors surface wrapped in an
                // AggregateException, are caught below, and null is returned.
                return httpClient.GetStringAsync(url).Result;
            }
            catch (Exception ex)
            {
                ThreadCache.LogError.Error(url, ex);
                Console.WriteLine($"GetFromUrl，url：{url}，formData：{formData.ConvertToString()}，timeout：{timeout}" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns defVal when jo is null, the key is absent or its value is JSON null; for
        /// example, {"a":null} with key "a" gives defVal.
        /// </summary>
        public static string GetJsonString(JObject jo, string keyName, string defVal = "")
        {
            if (IsJsonContains(jo, keyName))
            {
                var p = jo[keyName].ToObject<string>();
                return p ?? defVal;
            }
            return defVal;
        }

        /// <summary>
        ///     判断 JObject 中是否存在某个字段。
        /// </summary>
        public static bool IsJsonContains(JObject jo, string keyName)
        {
            // A null object, or one without a property of that name, gives false.
            if (jo == null) return false;
            if (jo.Property(keyName) == null || jo.Property(keyName).ToString() == "")
            {
                return false;
            }

            return true;
        }

        //将文件名中的特殊字符转换
        public static string GetFileNameByTitle(string title)
        {
            if (string.IsNullOrEmpty(title)) return title;
            // Each of the nine characters that Windows file names cannot contain becomes a space,
            // so "a/b:c?" gives "a b c "; null or empty input is returned unchanged.
            return title.Replace(@"\", " ")
                .Replace("/", " ")
                .Replace(":", " ")
                .Replace("*", " ")
                .Replace("?", " ")
                .Replace("\"", " ")
                .Replace("<", " ")
                .Replace(">", " ")
                .Replace("|", " ");
        }

        //资源地址
        public static string GetPrepareLessonDir(string name = "")
        {
            // Personal is the user's Documents folder; an empty name returns that folder itself.
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var lessonDir = string.IsNullOrEmpty(name) ? dir : dir + "\\" + name;

            // Created on demand, so callers always get a directory that exists.
            if (!Directory.Exists(lessonDir))
            {
                Directory.CreateDirectory(lessonDir);
            }
            return lessonDir;
        }

        //文件是否存在
        public static bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        ///     UTF8转义编码
        /// </summary>
        /// <returns></returns>
        public static string UrlEncode(string url)
        {
            StringBuilder sb = new StringBuilder();
            // Encoding works per UTF-8 byte, so "é" (bytes 0xC3 0xA9) becomes "%c3%a9".
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(url);
            for (int i = 0; i < byStr.Length; i++)
            {
                if ((byStr[i] >= 48 && byStr[i] <= 57) || //0-9
                        (byStr[i] >= 65 && byStr[i] <= 90) || //A-Z
                        (byStr[i] >= 97 && byStr[i] <= 122) || //a-z
                        //以下字符不转义-_~.:/
                        (byStr[i] == 45 || byStr[i] == 95 || byStr[i] == 126 || byStr[i] == 46 || byStr[i] == 58 || byStr[i] == 47)) //- _ ~ . : /
                {
                    sb.Append((char)byStr[i]);
                }
                else
                {
                    // Hex is lower-case and two digits: a space (32) gives "%20", byte 10 gives "%0a".
                    sb.Append("%" + byStr[i].ToString("x2"));
                }
            }
            return (sb.ToString());
        }

        /// <summary>
        ///     比较版本号
        /// </summary>
        /// <param name="webVer"></param>
        /// <param name="fileVer"></param>
        /// <returns></returns>
        public static bool CompareVersion(string webVer, string fileVer)
        {
            try
            {
                // The result is true only when webVer is strictly newer than fileVer; empty input
                // gives false.
                if (string.IsNullOrEmpty(webVer) || string.IsNullOrEmpty(fileVer))
                {
                    return false;
                }

                // Parts are compared as numbers, so "1.2.10" is newer than "1.2.9"; a string that
                // Version cannot parse, such as "1" or "1.x", throws and gives false.
                Version v1 = new Version(webVer);
                Version v2 = new Version(fileVer);

                if (v1 > v2)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
