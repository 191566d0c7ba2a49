/*
 * Front-end entry point: loads the language table from the folder in the LanguageFolder config
 * entry, then dispatches on the Go query value to the matching page handler.
 */
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual
{
    public static class Main
    {
        /// <summary>
        /// 显示 Raldabex 前台主页。
        /// </summary>
        /// <param name="db">数据库</param>
        public static void Display(MyDatabase db)
        {
            //实例化语言片段
            Language oLanguage = new Language();
            // Loaded on every request, although Page, Feed and Article receive only the database.
            MyLanguageHashtable oLang = oLanguage.GetLanguageList("Common/Language/" + Function.ObjectToString(Core.GetConfig["LanguageFolder"]) + "/Elements.xml");

            switch (Function.GET("Go"))
            {
                case "Page":        Page.Display(db); break;
                case "Fellow":      Fellow.Display(oLang, db); break;
                case "Tag":         Tag.Display(oLang, db); break;
                case "Board":       Board.Display(oLang, db); break;
                case "Photo":       Photo.Display(oLang, db); break;
                case "Feed":        Feed.Display(db); break;
                case "Trackback":   Trackback.Display(oLang, db); break;
                case "Handle":      Handle.Main.Display(oLang, db); break;
                case "CallWizard":  CallWizard.Display(oLang, db); break;
                // Any unrecognized or absent Go value shows articles.
                default:            Article.Display(db); break;
            }
        }
    }
}
