using System;

namespace Eldatra.Basic.XsltArgument
{
	/// <summary>
	/// Xslt 的扩展对象类：时间和日期处理
	/// </summary>
	public class Date
	{
		/// <summary>
		/// 服务器时间
		/// </summary>
		/// <returns>服务器时间</returns>
		public string Now()
		{
			return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
		/// <summary>
		/// 格式化时间变量
		/// </summary>
		/// <param name="dateTimeVar">表示时间的字符串</param>
		/// <param name="format">格式化样式</param>
		/// <returns>符合格式的时间</returns>
		public string Format(string dateTimeVar,string format)
		{
			string formatDate = string.Empty;
			try
			{
				// Convert.ToDateTime uses the current culture, and a null string gives
				// DateTime.MinValue.
				formatDate = Convert.ToDateTime(dateTimeVar).ToString(format);
			}
			catch
			{
				// Text that cannot be converted falls back to the current time in the same format.
				formatDate =  System.DateTime.Now.ToString(format);
			}
			return formatDate;
		}
	}
}
