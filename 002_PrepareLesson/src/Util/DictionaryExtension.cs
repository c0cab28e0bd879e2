/*
 * Flattens a dictionary into text as key：value； pairs in enumeration order and returns an empty
 * string for null or empty input. For example, {a:1, b:2} gives "a：1；b：2；".
 */
using System.Collections.Generic;

namespace PrepareLesson.Util
{
    public static class DictionaryExtension
    {
        public static string ConvertToString<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
        {
            string str = "";
            if (dictionary != null)
            {
                foreach (var value in dictionary)
                {
                    str += value.Key + "：" + value.Value + "；";
                }
            }

            return str;
        }
    }
}
