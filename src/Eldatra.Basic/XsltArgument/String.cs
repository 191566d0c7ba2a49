/*
 * Helpers exposed to XSLT: string length, truncation with a trailing "..", and turning a delimited
 * tag list into HTML links under the configured application path.
 */
using System;
using System.Collections;

namespace Eldatra.Basic.XsltArgument
{
	/// <summary>
	/// Xslt的扩展对象类：字符串处理
	/// </summary>
	public class String
	{
		/// <summary>
		/// 获取响应参数的长度（字符数）
		/// </summary>
		/// <param name="text">任意字符串</param>
		/// <returns>字符串长度</returns>
		public int Length(string text)
		{
			return text.Length;
		}
		/// <summary>
		/// 响应参数指定字符串的长度
		/// </summary>
		/// <param name="contentText">任意字符串</param>
		/// <param name="cutLength">指定长度</param>
		/// <returns>字符串</returns>
		public string Cut(string contentText,int cutLength)
		{
			//返回的字符串
			string newContentText = string.Empty;
			//如果要截取的长度小于0
			if(cutLength < 0)
			{
				// A negative length is treated as 0 before splitting.
				cutLength = 0;
			}
			//获取处理后的字符串数组
			ArrayList list = Basic.Function.GetSeparateSubString(contentText,cutLength);
			// An empty list yields an empty string; with more than one element, only the first is
			// returned, with ".." appended.
			if(list.Count > 0)
			{
				if(list.Count > 1)
				{
					//第一个元素就是截取的字符串
					newContentText = list[0].ToString() + "..";
				}
				else
				{
					newContentText = list[0].ToString();
				}
			}
			return newContentText;
		}
		/// <summary>
		/// 将数据库提取出来的tag字符串转换为html代码，需要cutString作为分隔符
		/// </summary>
		/// <param name="tagsList">Tag字符串</param>
		/// <param name="cutString">分隔符</param>
		/// <param name="newCut">输出时各链接之间的分隔符</param>
		/// <returns>超链接连接组</returns>
		public string TagsSplit(string tagsList,string cutString,string newCut)
		{
			string newString = string.Empty;
			//判断是否正确
			if(tagsList.Length > 0 && cutString.Length > 0)
			{
				//对tag字符串进行分割
				string[] tags = tagsList.Split(new string[] { cutString }, StringSplitOptions.None);
				//总循环，格式化tag的html
				foreach(string t in tags)
				{
					// Each tag becomes a link to AppPath + "Tag/" + the URL-encoded tag + ".aspx",
					// with HTML-encoded text, followed by newCut; this needs a current
					// HttpContext.
					newString += "<a href=\"" + Basic.Function.ObjectToString(Eldatra.Basic.Core.GetConfig["AppPath"]) + "Tag/" + System.Web.HttpContext.Current.Server.UrlEncode(t) + ".aspx\">" + System.Web.HttpContext.Current.Server.HtmlEncode(t) + "</a>" + newCut;
				}
			}
			if(newString.Length > 0 && newCut.Length > 0)
			{
				// Removes the newCut after the last link, e.g. "a,b" split on "," with newCut " |
				// " ends as link a | link b.
				newString = newString.Substring(0,newString.Length - newCut.Length);
			}
			return newString;
		}
	}
}
