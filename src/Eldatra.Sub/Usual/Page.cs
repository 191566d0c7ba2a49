/*
 * Shows one published page chosen by the Label or ID query value and renders it with the current
 * theme's Page_View.xsl. The page's XML fragment is built from the database once and then cached,
 * so later requests with the same label and id skip the query.
 */
using System.Data;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual
{
    /// <summary>
    /// 独立页面
    /// </summary>
    public static class Page
    {
        /// <summary>
        /// 按标签或编号显示一个已审核的页面
        /// </summary>
        /// <param name="db">数据库</param>
        public static void Display(MyDatabase db)
        {
            MyHashtable setting = Core.GetSetting(db);
            string label = Function.GET("Label");
            int id = Function.IntParse(Function.GET("ID"));
            // The key holds label and id together, e.g. 'This_Page_about_0' when only a label is
            // given, so the same page asked for by id is cached separately.
            string xml = MyCache.Get("This_Page_" + label + "_" + id) as string;
            if (xml == null)
            {
                string title = string.Empty;
                xml = "<This.Page>\n";
                // A label matches only when the stored label is non-empty, otherwise the id must
                // match; rows with pg_Verify 0 are never shown.
                foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Page + "] WHERE (([pg_Label] <> '' AND [pg_Label] = '" + Function.SQLiteEncode(label) + "') OR [pg_ID] = " + id + ") AND [pg_Verify] <> 0", 0, 1, Core.T_Page).Tables[Core.T_Page].Rows)
                {
                    title = dr["pg_Title"].ToString();
                    xml += "<Page.ID><![CDATA[" + dr["pg_ID"] + "]]></Page.ID>\n";
                    xml += "<Page.Label><![CDATA[" + dr["pg_Label"] + "]]></Page.Label>\n";
                    xml += "<Page.Title><![CDATA[" + dr["pg_Title"] + "]]></Page.Title>\n";
                    xml += "<Page.Content><![CDATA[" + dr["pg_Content"] + "]]></Page.Content>\n";
                }
                // With no matching row the fragment holds an empty This.Page and an empty title,
                // and that result is cached too.
                xml += "</This.Page>\n";
                xml += "<This.Title><![CDATA[" + title + "]]></This.Title>\n";
                MyCache.Insert("This_Page_" + label + "_" + id, xml);
            }
            Template tpl = new Template("Theme/" + Function.ObjectToString(setting["Theme"]) + "/Page_View.xsl");
            tpl.Print(Global.GetXML(xml, db), false);
        }
    }
}
