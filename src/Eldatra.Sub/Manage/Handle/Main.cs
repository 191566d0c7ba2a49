/*
 * Entry point for management requests. It checks the Manager_UID and Manager_PWD cookies through
 * Manage.Main.CheckManager, routes on the "Class" query value to the matching handler's Display,
 * and writes the returned string to the HTTP response. Unknown or missing Class values fall back
 * to SystemState. When the cookie check fails, every request, whatever its Class, gets
 * Entry.Login, which both shows the form and processes a posted sign-in.
 */
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Manage.Handle.Class;

namespace Eldatra.Sub.Manage.Handle {
    /// <summary>
    /// Roclog管理处理
    /// </summary>
    public static class Main {
        /// <summary>
        /// 管理处理
        /// </summary>
        public static void Display(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            // Entry.Login also handles Job=Post, so a browser that is not yet signed in submits
            // its credentials through this same path; once the cookies are set, this check passes
            // on later requests.
            if (Manage.Main.CheckManager(db, Function.CookieGet("Manager_UID"), Function.CookieGet("Manager_PWD"))) {
                switch (Function.GET("Class")) {
                    case "Entry":
                        result = Entry.Display(lang, db);
                        break;
                    case "Setting":
                        result = Setting.Display(lang, db);
                        break;
                    case "Theme":
                        result = Theme.Display(lang, db);
                        break;
                    case "Category":
                        result = Category.Display(lang, db);
                        break;
                    case "Tag":
                        result = Tag.Display(lang, db);
                        break;
                    case "Article":
                        result = Article.Display(lang, db);
                        break;
                    case "Comment":
                        result = Comment.Display(lang, db);
                        break;
                    case "Page":
                        result = Page.Display(lang, db);
                        break;
                    case "User":
                        result = User.Display(lang, db);
                        break;
                    case "Fellow":
                        result = Fellow.Display(lang, db);
                        break;
                    case "Attach":
                        result = Attach.Display(lang, db);
                        break;
                    case "Photo":
                        result = Photo.Display(lang, db);
                        break;
                    case "Board":
                        result = Board.Display(lang, db);
                        break;
                    case "Global":
                        // A bare Global would bind to the Eldatra.Sub.Global namespace, so the
                        // handler class is reached through Class.Global.
                        result = Class.Global.Display(lang, db);
                        break; 
                    case "Upload":
                        result = Upload.Display(lang, db);
                        break;
                    default:
                        result = Manage.Main.SystemState(lang);
                        break;
                }
            } else {
                result = Entry.Login(lang, db);
            }
            // Handlers return strings, and the response gets them in this one Write.
            HttpContext.Current.Response.Write(result);
        }
    }
}
