namespace Eldatra.Basic.XsltArgument
{
	/// <summary>
	/// 处理URL参数
	/// </summary>
	public class URL
	{
		/// <summary>
		/// 对字符串进行URLEncode编码
		/// </summary>
		/// <param name="str">要编码的字符串</param>
		/// <returns>编码后的字符串</returns>
		public string Encode(string str)
		{
			string urlEncode = string.Empty;
			// Outside an HTTP request Current is null; here and in Decode any exception yields an
			// empty string, indistinguishable from empty input.
			try
			{
				urlEncode = System.Web.HttpContext.Current.Server.UrlEncode(str);
			}
			catch
			{
			}
			return urlEncode;
		}
		/// <summary>
		/// 解码经过URLEncode编码的字符串
		/// </summary>
		/// <param name="str">要解码的字符串</param>
		/// <returns>解码后的字符串</returns>
		public string Decode(string str)
		{
			string urlDecode = string.Empty;
			try
			{
				urlDecode = System.Web.HttpContext.Current.Server.UrlDecode(str);
			}
			catch{}
			return urlDecode;
		}
	}
}
