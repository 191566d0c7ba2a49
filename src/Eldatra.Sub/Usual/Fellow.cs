/*
 * Builds the page of approved links as an XML fragment and renders it through the current theme's
 * Fellow_List.xsl. The fragment holds the list and the page title, and it is cached under
 * "This_Fellows". It is rebuilt only when that key is absent. Because the title is cached with the
 * list, it keeps the language of the request that filled the cache until the entry is removed.
 */
using System.Data;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual
{
    /// <summary>
    /// 友情链接页
    /// </summary>
    public static class Fellow
    {
        /// <summary>
        /// 显示已审核的链接（按排序），以及申请链接的表单
        /// </summary>
        /// <param name="lang">语言</param>
        /// <param name="db">数据库</param>
        public static void Display(MyLanguageHashtable lang, MyDatabase db)
        {
            MyHashtable setting = Core.GetSetting(db);
            string xml = MyCache.Get("This_Fellows") as string;
            if (xml == null)
            {
                xml = "<This.Fellows>\n";
                // Only rows with a nonzero flw_Verify are listed, in ascending flw_Sorting order.
                foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Fellow + "] WHERE [flw_Verify] <> 0 ORDER BY [flw_Sorting] ASC", Core.T_Fellow).Tables[Core.T_Fellow].Rows)
                {
                    xml += "<Item>\n";
                    xml += "<Fellow.ID><![CDATA[" + dr["flw_ID"] + "]]></Fellow.ID>\n";
                    xml += "<Fellow.Name><![CDATA[" + dr["flw_Name"] + "]]></Fellow.Name>\n";
                    xml += "<Fellow.URL><![CDATA[" + dr["flw_URL"] + "]]></Fellow.URL>\n";
                    xml += "<Fellow.Explain><![CDATA[" + dr["flw_Explain"] + "]]></Fellow.Explain>\n";
                    xml += "<Fellow.Style><![CDATA[" + dr["flw_Style"] + "]]></Fellow.Style>\n";
                    xml += "</Item>\n";
                }
                xml += "</This.Fellows>\n";
                // The title element follows the list rather than sitting inside it.
                xml += "<This.Title><![CDATA[" + lang["Fellow"].ToString() + "]]></This.Title>\n";
                MyCache.Insert("This_Fellows", xml);
            }
            // The theme folder comes from the Theme setting, and the path has no leading "~/", so
            // it is mapped relative to the current request.
            Template tpl = new Template("Theme/" + Function.ObjectToString(setting["Theme"]) + "/Fellow_List.xsl");
            tpl.Print(Global.GetXML(xml, db), false);
        }
    }
}
