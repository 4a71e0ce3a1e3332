/*
 * Extension methods that read typed values from string-keyed dictionaries and convert such
 * dictionaries to and from JSON with Newtonsoft.Json. Every reader returns a default (default
 * value, empty string, 0 or false) for a null dictionary or an absent key instead of throwing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LOCKet
{
    public static class LocketDictionary
    {
        public static TValue GetValueOrDefault<TValue>(this IDictionary<string, TValue> dictionary, string key)
        {
            TValue value = default(TValue);
            if (null == dictionary)
                return value;

            if (dictionary.ContainsKey(key))
            {
                value = dictionary[key];
            }
            return value;
        }

        public static string GetStringValue(this IDictionary<string, object> dic, string key)
        {
            // A key mapped to null also gives an empty string. Other values are converted with
            // ToString and trimmed, so " a " becomes "a".
            if (dic != null && dic.ContainsKey(key) && null != dic[key])
                return dic[key].ToString().Trim();
            else
                return string.Empty;
        }

        public static int GetInt32Value(this IDictionary<string, object> dic, string key)
        {
            if (dic != null && dic.ContainsKey(key))
                return Convert.ToInt32(dic[key]);
            else
                return 0;
        }

        public static Int64 GetInt64Value(this IDictionary<string, object> dic, string key)
        {
            if (dic != null && dic.ContainsKey(key))
                return Convert.ToInt64(dic[key]);
            else
                return 0L;
        }

        public static bool GetBoolValue(this IDictionary<string, object> dic, string key)
        {
            if (dic != null && dic.ContainsKey(key))
                return Convert.ToBoolean(dic[key]);
            else
                return false;
        }

        public static Dictionary<string, T> ConvertFromJson<T>(this IDictionary<string, T> dic, string json)
        {
            Dictionary<string, T> jsonDic = new Dictionary<string, T>();
            // Blank or unparseable JSON yields a new empty dictionary. The receiving dictionary is
            // never read or changed; it only fixes T.
            if (!string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    jsonDic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, T>>(json.Trim());
                }
                catch { }
            }
            return jsonDic;
        }

        public static string MakeJsonString<T>(this IDictionary<string, T> dic)
        {
            string result = string.Empty;
            if (null != dic)
            {
                // A null dictionary gives an empty string, not the text "null".
                result = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
            }
            return result;
        }

        public static string MakeJsonString(this IDictionary<string, object> dic)
        {
            // The type argument is explicit because an unqualified call would bind back to this
            // same overload.
            return MakeJsonString<object>(dic);
        }
    }
}
