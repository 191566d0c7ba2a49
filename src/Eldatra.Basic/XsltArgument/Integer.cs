namespace Eldatra.Basic.XsltArgument
{
	/// <summary>
	/// Xslt的扩展对象类：整形数据处理
	/// </summary>
	public class Integer
	{
		/// <summary>
		/// 格式化一个任意参数为整形，如果超出整形范围，则返回0
		/// </summary>
		/// <param name="value">要格式化的任意参数</param>
		/// <returns>整形字符串</returns>
		public string Parse(object value)
		{
			int s = 0;
			// Null, non-numeric or out-of-range input leaves s at 0, so "3000000000" yields "0".
			try
			{
				s = int.Parse(value.ToString());
			}
			catch{}
			return s.ToString();
		}
	}
}
