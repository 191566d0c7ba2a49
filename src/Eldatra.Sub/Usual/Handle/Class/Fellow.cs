/*
 * Handles a visitor's request to add a friend link: Display runs Add only when Mode is "Add" and
 * otherwise returns an empty string. Add checks the posted name and URL, inserts a row when they
 * pass, and renders the resulting message through the theme's Fellow_Add XSL template.
 */
using System;
using Eldatra.Basic;

namespace Eldatra.Sub.Usual.Handle.Class
{
	/// <summary>
	/// 友情链接类
	/// </summary>
	public static class Fellow
	{
		/// <summary>
		/// 显示
		/// </summary>
		/// <param name="lang">语言容器</param>
		/// <param name="db">数据库连接</param>
		public static string Display(Eldatra.Basic.Provider.MyLanguageHashtable lang, Basic.Provider.MyDatabase db)
		{
			string sBody = string.Empty;

			// 获取模式
			switch (Eldatra.Basic.Function.GET("Mode")) {
				case "Add" :
					sBody = Add(lang, db);
					break;
			}

			return sBody;
		}

		/// <summary>
		/// 添加
		/// </summary>
		/// <returns>XHTML页面代码段</returns>
		private static string Add(Eldatra.Basic.Provider.MyLanguageHashtable lang, Basic.Provider.MyDatabase db)
		{
			// The Theme setting picks the template folder used at the end.
			Eldatra.Basic.Provider.MyHashtable setting = Eldatra.Basic.Core.GetSetting(db);
			string sBody = string.Empty;

			string sMessage = string.Empty;
			try {
				// 获取数据
				string name = Eldatra.Basic.Function.POST("sysFellowName");
				string url = Eldatra.Basic.Function.POST("sysFellowURL");
				string explain = Eldatra.Basic.Function.POST("sysFellowExplain");

				// 验证数据
				if (url.Length < 1) {
					sMessage = lang["FailureLinkURL"].ToString();
				}
				if (db.ExecuteScalar("SELECT COUNT(*) FROM [" + Eldatra.Basic.Core.T_Fellow + "] WHERE [flw_Name] = '" + Eldatra.Basic.Function.SQLiteEncode(name) + "'").IntParse() > 0) {
					sMessage = lang["FailureLinkNameRepeat"].ToString();
				}
				// Each failing check overwrites sMessage, so the last one wins: an empty or
				// over-30-character name is reported ahead of a repeated name or an empty URL.
				if (name.Length < 1 || name.Length > 30) {
					sMessage = lang["FailureLinkName"].ToString();
				}

				// 添加数据
				if (sMessage == string.Empty) {
					string sql = string.Empty;
					sql = "INSERT INTO [" + Eldatra.Basic.Core.T_Fellow + "] ([flw_Name], [flw_URL], [flw_Explain]) VALUES ('" + Eldatra.Basic.Function.SQLiteEncode(name) + "', '" + Eldatra.Basic.Function.SQLiteEncode(url) + "', '" + Eldatra.Basic.Function.SQLiteEncode(explain) + "');";
					db.ExecuteNonQuery(sql);
					sMessage = lang["SuccessFellowAdd"].ToString();
				}
			}
			catch (Exception ex) {
				// Errors are shown as the message instead of being thrown.
				sMessage = ex.Message;
			}

			// 返回页面代码			
			string sXML = string.Empty;
			// The message sits inside CDATA with empty content; the fragment goes through
			// Global.GetXML with db before the template renders it.
			sXML += "<This.Message><![CDATA[" + sMessage + "]]></This.Message>\n";
			sXML += "<This.Content><![CDATA[]]></This.Content>\n";
			Eldatra.Basic.Provider.Template tpl = new Eldatra.Basic.Provider.Template("Theme/" + Eldatra.Basic.Function.ObjectToString(setting["Theme"]) + "/XML/Fellow_Add.xsl");
			sBody = tpl.GetContent(Global.GetXML(sXML, db), false);

			return sBody;
		}
	}
}
