/*
 * Resolves two service URLs, first from ValvoroUtil.GetProfileString and, when that is empty, from
 * the appSettings section of the application config file. The generic helper reads one config key,
 * parses a non-empty value, and otherwise returns a caller-supplied default.
 */
using PrepareLesson.Managers;
using System;
using System.Configuration;

namespace PrepareLesson.Core
{
    public class AppSetting
    {

        /// <summary>
        /// The key defaults to the calling member's name through CallerMemberName, and a non-empty
        /// supressKey replaces it. That is why BK_Url reads "BK_API" rather than "BK_Url". Any
        /// exception from the read or the parse is rethrown as a plain Exception with the key and
        /// the original message, without the inner exception.
        /// </summary>
        private static T TryGetValueFromConfig<T>(Func<string, T> parseFunc,
            Func<T> defaultTValueFunc, [System.Runtime.CompilerServices.CallerMemberName] string key = "", string supressKey = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(supressKey))
                {
                    key = supressKey;
                }
                var value = ConfigurationManager.AppSettings[key];
                if (!string.IsNullOrEmpty(value))
                {
                    return parseFunc(value);
                }
                else
                {
                    return defaultTValueFunc();
                }
            }
            catch (Exception e)
            {
                throw new Exception("配置文件错误:[" + key + "] " + e.Message);
            }
        }

        public static string BK_Url
        {
            get
            {
                var url = ValvoroUtil.GetProfileString("BK_API");
                if (!string.IsNullOrEmpty(url))
                {
                    return url;
                }
                else
                {
                    // A missing or empty config entry gives string.Empty here.
                    return TryGetValueFromConfig(parseFunc: str => str,
                        defaultTValueFunc: () => string.Empty, supressKey:"BK_API");
                }
            }
        }

        public static string Lecture_Url
        {
            get
            {
                var url = ValvoroUtil.GetProfileString("Lecture");
                if (!string.IsNullOrEmpty(url))
                {
                    return url;
                }
                else
                {
                    return TryGetValueFromConfig(parseFunc: str => str,
                        defaultTValueFunc: () => string.Empty, supressKey: "Lecture");
                }
            }
        }
    }
}
