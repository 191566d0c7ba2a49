/*
 * Thin wrapper over the application-wide HttpRuntime.Cache, which Core, Template and Fellow use to
 * share computed values by string key. Entries are inserted without expiry or dependencies, so
 * they last until they are removed here or dropped by the runtime. Pattern-based removal lets
 * callers clear a group of related keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace Eldatra.Basic.Provider
{
    /// <summary>
    /// 基于 ASP.NET 缓存的缓存操作
    /// </summary>
    public static class MyCache
    {
        /// <summary>读取</summary>
        public static object Get(string key)
        {
            return HttpRuntime.Cache.Get(key);
        }

        /// <summary>写入（null 不写入）</summary>
        public static void Insert(string key, object value)
        {
            if (value != null)
            {
                // Inserting an existing key replaces its value.
                HttpRuntime.Cache.Insert(key, value);
            }
        }

        /// <summary>移除键名匹配正则表达式的项</summary>
        public static void RemoveByPattern(string pattern)
        {
            // The pattern is not anchored, so "System_" matches any key that contains it anywhere.
            Regex regex = new Regex(pattern);
            // Keys() takes a snapshot first, so removing entries does not change the collection
            // being enumerated.
            foreach (string key in Keys())
            {
                if (regex.IsMatch(key))
                {
                    HttpRuntime.Cache.Remove(key);
                }
            }
        }

        /// <summary>清空</summary>
        public static void Clear()
        {
            foreach (string key in Keys())
            {
                HttpRuntime.Cache.Remove(key);
            }
        }

        /// <summary>
        /// Copies every current cache key into a list.
        /// </summary>
        private static List<string> Keys()
        {
            List<string> keys = new List<string>();
            IDictionaryEnumerator items = HttpRuntime.Cache.GetEnumerator();
            while (items.MoveNext())
            {
                keys.Add(items.Key.ToString());
            }
            return keys;
        }
    }
}
