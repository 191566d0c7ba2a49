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
            String action = Function.GET("Action");
            DisplayList(lang, Function.IntParse(Function.GET("Page")), db);
        }

        private static void DisplayList(MyLanguageHashtable lang, Int32 pageNum, MyDatabase db)
        {
            MyHashtable Config = Core.GetConfig;
            MyHashtable Setting = Core.GetSetting(db);
            String path = Function.ObjectToString(Config["AppPath"]);
            Int32 page = 0, num = Function.IntParse(Setting["PlusBoardNum"]);
            try { page = pageNum; }
            catch { page = 1; }
            if (page < 1) page = 1;
            if (num < 1) num = 1;
            Int32 start = (page - 1) * num;

            String oXML = String.Empty;
            oXML += Global.GetBoardList(page, Setting, db);

            //About Title
            oXML += "<This.Title><![CDATA[" + lang["Board"].ToString() + "]]></This.Title>\n";

            Template Skin = new Template("Theme/" + Function.ObjectToString(Setting["Theme"]) + "/Board_List.xsl");
            Skin.Print(Global.GetXML(oXML, db), false);
        }
    }
}
