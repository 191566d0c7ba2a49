/*
 * Writes a JavaScript snippet straight to the response that, when run, emits an HTML list of
 * article links through document.writeln. CategoryID limits the list to one category only when it
 * is above 0. Rows caps the number of articles and Length the title length, and both are raised to
 * at least 1.
 */
using System.Data;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual
{
    /// <summary>
    /// Raldabex 4 用户前端页调用组件静态类
    /// </summary>
    public static class CallWizard
    {
        /// <summary>
        /// 输出单列表
        /// </summary>
        /// <param name="lang">语言包对象</param>
        /// <param name="db">数据库操作对象</param>
        public static void Display(MyLanguageHashtable lang, MyDatabase db)
        {
            MyHashtable setting = Core.GetSetting(db);
            //Get
            int categoryID = Function.IntParse(Function.GET("CategoryID"));
            int rows = Function.IntParse(Function.GET("Rows"));
            if (rows < 1)
            {
                rows = 1;
            }
            int length = Function.IntParse(Function.GET("Length"));
            if (length < 1)
            {
                length = 1;
            }
            string resultString = string.Empty;
            resultString += "document.writeln(\"<ul>\");\n";
            // Ordered by art_Put descending, then by art_Publish descending; GetDS fetches only
            // the first Rows rows.
            foreach (DataRow row in db.GetDS("SELECT * FROM [" + Core.T_Article + "]" + (categoryID > 0 ? " WHERE [art_CategoryID] = " + categoryID : string.Empty) +
                " ORDER BY [art_Put] DESC, [art_Publish] DESC", 0, rows, Core.T_Article).Tables[Core.T_Article].Rows)
            {
                // The link uses art_Label when it is non-empty, else art_ID. Text is HTML-encoded
                // first and then JavaScript-string-encoded, so quotes cannot end the writeln
                // string literal.
                resultString += "document.writeln(\"<li><a href='" + HttpUtility.JavaScriptStringEncode(Function.HTMLEncode(Function.ObjectToString(setting["URL"]) + "/Article/"
                    + (row["art_Label"].ToString() != string.Empty ? row["art_Label"].ToString() : row["art_ID"].ToString()) + ".aspx")) + "'>"
                    + HttpUtility.JavaScriptStringEncode(Function.HTMLEncode(Function.StringCut(row["art_Title"].ToString(), length, true))) + "</a></li>\");\n";
            }
            resultString += "document.writeln(\"</ul>\");\n";
            HttpContext.Current.Response.Write(resultString);
        }
    }
}
