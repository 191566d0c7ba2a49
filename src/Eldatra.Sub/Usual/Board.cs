/*
 * Shows the message board list for the number in the Page query value, rendered with the current
 * theme's Board_List.xsl.
 */
using System;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual
{
    public static class Board
    {
        public static void Display(MyLanguageHashtable lang, MyDatabase db)
        {
            DisplayList(lang, Function.IntParse(Function.GET("Page")), db);
        }

        private static void DisplayList(MyLanguageHashtable lang, Int32 pageNum, MyDatabase db)
        {
            MyHashtable Setting = Core.GetSetting(db);
            Int32 page = 0;
            try { page = pageNum; }
            catch { page = 1; }
            // Any page number of 0 or below becomes 1.
            if (page < 1) page = 1;

            String oXML = String.Empty;
            oXML += Global.GetBoardList(page, Setting, db);

            //About Title
            oXML += "<This.Title><![CDATA[" + lang["Board"].ToString() + "]]></This.Title>\n";

            // The template is looked up under the folder named by the Theme setting.
            Template Skin = new Template("Theme/" + Function.ObjectToString(Setting["Theme"]) + "/Board_List.xsl");
            Skin.Print(Global.GetXML(oXML, db), false);
        }
    }
}
