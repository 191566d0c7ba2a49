/*
 * Upper-cases string keys on Add and in the indexer, so keys differing only in letter case reach
 * one entry; non-string keys pass through unchanged.
 */
using System;
using System.Collections;

namespace Eldatra.Basic.Provider
{
	/// <summary>
	/// 字符串键不区分大小写的哈希表
	/// </summary>
	public class MyHashtable:Hashtable
	{
		public override void Add(object key, object value)
		{
			if(key is string)
			{
				// Adding "id" after "ID" throws, because both are stored as "ID".
				base.Add(((string)key).ToUpper(), value);
			}
			else
			{
				base.Add(key, value);
			}

		}
		public override object this[object key]
		{
			get
			{
				if(key is string)
				{
					return base[((string)key).ToUpper()];
				}
				else
				{
					return base[key];
				}
			}
			set
			{
				if(key is string)
				{
					base[((string)key).ToUpper()] = value;
				}
				else
				{
					base[key] = value;
				}
			}
		}
	}
}
