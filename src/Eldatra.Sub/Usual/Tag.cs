/*
 * Renders the tag cloud page. It builds an XML fragment listing every tag with its article count,
 * caches it, and hands it with the active theme's Tag_List.xsl to Template.Print.
 */
using System;
using System.Data;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual {
	/// <summary>
	/// Tag
	/// </summary>
	public static class Tag {

		/// <summary>
		/// Always shows the list; there is no other mode.
		/// </summary>
		public static void Display(MyLanguageHashtable lang, MyDatabase db) {
			DisplayList(lang, db);
		}

		/// <summary>
		/// T=Tag & M=List
		/// </summary>
		/// <param name="lang">MyLanguageHashtable</param>
		private static void DisplayList(MyLanguageHashtable lang, MyDatabase db) {
			// Cache
			MyHashtable setting = Core.GetSetting(db);
			// The fragment is cached under This_Tags and built only on a miss, so tag changes
			// appear once that key leaves the cache. The theme setting is still read on every
			// call, for the template path.
			string strXml = (string)MyCache.Get("This_Tags");
			if (strXml == null) {
				strXml = string.Empty;
				strXml += "<This.Tags>" + "\n";
				// Rows come sorted by name, and each value is wrapped in CDATA.
				foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Tag + "] ORDER BY [tag_Name] ASC", Core.T_Tag).Tables[Core.T_Tag].Rows) {
					strXml += "<Item>" + "\n";
					strXml += "<Tag.Name><![CDATA[" + dr["tag_Name"].ToString() + "]]></Tag.Name>" + "\n";
					strXml += "<Tag.ArticleCount><![CDATA[" + dr["tag_ArticleCount"].ToString() + "]]></Tag.ArticleCount>" + "\n";
					strXml += "</Item>" + "\n";
				}
				strXml += "</This.Tags>" + "\n";
				strXml += "<This.Title>" + "<![CDATA[" + lang["TagsCloud"].ToString() + "]]>" + "</This.Title>" + "\n";
				MyCache.Insert("This_Tags", strXml);
			}
			// Main
			Template tpl = new Template("Theme/" + Function.ObjectToString(setting["Theme"]) + "/Tag_List.xsl");
			tpl.Print(Global.GetXML(strXml, db), false);
		}

	}
}
