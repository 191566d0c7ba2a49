/*
 * A Hashtable that upper-cases string keys on every Add, read and write, so "abc" and "ABC" reach
 * the same entry; other inherited members such as ContainsKey are not overridden and see keys as
 * given.
 */
using System;
using System.Collections;

namespace Eldatra.Basic.Provider
{
    /// <summary>
    /// 不区分大小写的哈希表
    /// </summary>
    public class MyLanguageHashtable : Hashtable
    {
        /// <summary>
        /// 添加项
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public override void Add(object key, object value)
        {
            try
            {
                // A duplicate key makes base.Add throw, including one that differs only by case;
                // the empty catch then leaves the first value in place.
                if (key is string)
                {
                    base.Add(((string)key).ToUpper(), value);
                }
                else
                {
                    base.Add(key, value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取项
        /// </summary>
        public override object this[object key]
        {
            get
            {
                try
                {
                    if (key is string)
                    {
                        return base[((string)key).ToUpper()];
                    }
                    else
                    {
                        return base[key];
                    }
                }
                catch
                {
                    // Reached for a null key, which is not a string and makes the base indexer
                    // throw; a missing key returns null from Hashtable instead.
                    return string.Empty;
                }
            }
            set
            {
                try
                {
                    if (key is string)
                    {
                        base[((string)key).ToUpper()] = value;
                    }
                    else
                    {
                        base[key] = value;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
